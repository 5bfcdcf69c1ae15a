using UnityEngine;
using System;
using GoogleMobileAds.Api;
using UnityEngine.Advertisements;

public class AdManager : MonoBehaviour {

    private BannerView bannerView;
    private InterstitialAd interstitial;

    // Singleton.
    public static AdManager instance = null;
    
    void Awake () {
        // Singleton. 
        if (instance == null) {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this) {
            Destroy(gameObject);
            return;
        }
    }

	// Use this for initialization
	void Start () {
        // Request a new interstitial before the game starts.
        if(GameManager.instance.showAds)
            this.RequestInterstitial();
        
        Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID");
    }
    
    // Returns an ad request.
    private AdRequest CreateAdRequest()
    {
        AdRequest request = new AdRequest.Builder().Build();
        return request;
    }

    // Sends a request for a banner ad.
    public void RequestBanner()
    {

        #if UNITY_EDITOR
            string adUnitId = "unused";
        #elif UNITY_ANDROID
            string adUnitId = "YOUR_ADMOB_BANNER_AD_UNIT_ID";
        #elif UNITY_IPHONE
            string adUnitId = "unused";
        #else
            string adUnitId = "unexpected_platform";
        #endif

        // Destroy bannerView if it exists.
        if (this.bannerView != null)
        {
            this.bannerView.Destroy();
        }

        // If we are on tablet we use different banner size due to resolution.
        if (GameController.instance.deviceType == "tablet")
            bannerView = new BannerView(adUnitId, AdSize.Leaderboard, AdPosition.Top);
        else
            bannerView = new BannerView(adUnitId, AdSize.Banner, AdPosition.Top);

        // Add Handler to HandleAdFailedToLoad event.
        this.bannerView.OnAdFailedToLoad += this.HandleAdFailedToLoad;

        // Load the banner.
        this.bannerView.LoadAd(this.CreateAdRequest());
    }

    // Shows the preloaded banner.
    public void ShowBanner()
    {
        if (bannerView != null)
            bannerView.Show();
    }

    // Hides the visible banner.
    public void HideBanner()
    {
        if (bannerView != null)
            bannerView.Hide();
    }

    // Destroys the banner.
    public void DestroyBanner()
    {
        if (this.bannerView != null)
            this.bannerView.Destroy();
        this.bannerView = null;
    }

    // Sends a request for interstitial.
    public void RequestInterstitial()
    {
        #if UNITY_EDITOR
            string adUnitId = "unused";
        #elif UNITY_ANDROID
            string adUnitId = "YOUR_ADMOB_INTERSTITIAL_AD_UNIT_ID";
        #elif UNITY_IPHONE
            string adUnitId = "unused";
        #else
            string adUnitId = "unexpected_platform";
        #endif
        
        interstitial = new InterstitialAd(adUnitId);

        // Load the interstitial unit on creation.
        interstitial.LoadAd(CreateAdRequest());

        // Add Handler to HandleInterstitialClosed event.
        interstitial.OnAdClosed += HandleInterstitialClosed;
    }

    // After the interstitial is closed, a new one is loaded.
    public void HandleInterstitialClosed(object sender, EventArgs args)
    {
        interstitial.Destroy();
        this.RequestInterstitial();
    }


    // Shows the interstitial.
    public void ShowInterstitial()
    {
        if (this.interstitial.IsLoaded())
            interstitial.Show();
    }
    
    // Removes banner and interstitial.
    public void RemoveAds()
    {
        if (!GameController.instance.firstGame)
        {
            if (GameManager.instance.showAds)
            {
                // Destroy the banner view.
                if (bannerView != null)
                    bannerView.Destroy();
                bannerView = null;

                // Destroy the interstitial.
                if (interstitial != null)
                    interstitial.Destroy();
            }
        }
    }
    
    // Shows the rewarded video.
    public void ShowRewardedAd()
    {
        if (Advertisement.IsReady("rewardedVideo"))
        {
            var options = new ShowOptions {
                resultCallback = RewardedAdCallbackHandler
            };
            Advertisement.Show("rewardedVideo", options);
        }
    }

    void RewardedAdCallbackHandler (ShowResult result) {
        switch (result)
        {
            // If skipped.
            case ShowResult.Skipped:
                break;
            // If finished.
            case ShowResult.Finished:
                GameManager.instance.DoubleCoins();
                break;
            // If failed.
            case ShowResult.Failed:
                break;
        }
        MenuController.instance.DoubleCoinsNo();
    }
    
    // Removes the ads when this object is destroyed.
    void OnDestroy()
    {
        this.RemoveAds();
    }

    public void HandleAdLoaded(object sender, EventArgs args) {

    }

    public void HandleAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        DestroyBanner();
    }

    public void HandleAdOpening(object sender, EventArgs args) {

    }

    public void HandleAdClosed(object sender, EventArgs args) {

    }

    public void HandleAdLeavingApplication(object sender, EventArgs args) {

    }
}
