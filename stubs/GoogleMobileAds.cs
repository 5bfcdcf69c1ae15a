// Stand-in for the Google Mobile Ads plug-in (namespace GoogleMobileAds.Api): banners and interstitials that
// always load; each call prints one "[ad] ..." line of what a player would see instead of showing an ad.
// It is a small replacement written for this project, not Google's code.

using System;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize("320x50");
        public static readonly AdSize Leaderboard = new AdSize("728x90");

        internal readonly string size;

        AdSize(string size) => this.size = size;
    }

    public enum AdPosition
    {
        Top,
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
    }

    /// <summary>A banner; loading always succeeds, so OnAdFailedToLoad is never raised.</summary>
    public class BannerView
    {
        readonly string where;
        bool destroyed;

#pragma warning disable CS0067
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
#pragma warning restore CS0067

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            where = adSize.size + " at the " + position.ToString().ToLowerInvariant();
        }

        public void LoadAd(AdRequest request) => Print("loaded");
        public void Show() => Print("shown");
        public void Hide() => Print("hidden");

        public void Destroy()
        {
            Print("destroyed");
            destroyed = true;
        }

        void Print(string what)
        {
            if (!destroyed)
                Console.WriteLine("[ad] banner " + what + " (" + where + ")");
        }
    }

    /// <summary>A full-screen ad; the player dismisses it right after it is shown (OnAdClosed).</summary>
    public class InterstitialAd
    {
        bool loaded;
        bool destroyed;

        public event EventHandler<EventArgs> OnAdClosed;

        public InterstitialAd(string adUnitId)
        {
        }

        public void LoadAd(AdRequest request)
        {
            if (destroyed)
                return;
            loaded = true;
            Console.WriteLine("[ad] interstitial loaded");
        }

        public bool IsLoaded() => loaded && !destroyed;

        public void Show()
        {
            if (!IsLoaded())
                return;
            loaded = false;
            Console.WriteLine("[ad] interstitial shown");
            Console.WriteLine("[ad] interstitial closed");
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }

        public void Destroy()
        {
            if (destroyed)
                return;
            destroyed = true;
            Console.WriteLine("[ad] interstitial destroyed");
        }
    }
}
