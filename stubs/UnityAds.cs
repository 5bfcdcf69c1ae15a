// Stand-in for Unity Ads (namespace UnityEngine.Advertisements): a video placement is ready once the service
// is initialized, and showing it prints what the player sees and reports that it was watched to the end.
// It is a small replacement written for this project, not Unity's code.

using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished,
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        static bool initialized;

        public static void Initialize(string gameId)
        {
            initialized = true;
        }

        /// <summary>True once initialized.</summary>
        public static bool IsReady(string placementId) => initialized;

        /// <summary>Shows the video (printed) and calls resultCallback with Finished; Failed if not initialized.</summary>
        public static void Show(string placementId, ShowOptions options)
        {
            if (initialized)
            {
                Console.WriteLine("[ad] rewarded video shown (" + placementId + ")");
                Console.WriteLine("[ad] rewarded video finished (" + placementId + ")");
            }
            options?.resultCallback?.Invoke(initialized ? ShowResult.Finished : ShowResult.Failed);
        }
    }
}
