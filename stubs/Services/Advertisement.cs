// Stand-in for Unity Ads: every zone is ready unless Ready is off; an ad "plays" for a short unscaled time, then reports Finished.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        // Stand-in setting: how long an ad plays, in unscaled seconds.
        public static float ShowSeconds { get; set; } = 1f;

        // Stand-in setting: false makes every zone not ready (no fill).
        public static bool Ready { get; set; } = true;

        public static bool isInitialized
        {
            get { return true; }
        }

        public static bool isSupported
        {
            get { return true; }
        }

        public static bool isShowing { get; private set; }

        public static bool IsReady(string placementId)
        {
            return Ready;
        }

        // Plays over the next frames; the callback then runs on the main thread inside a frame.
        public static void Show(string placementId, ShowOptions showOptions)
        {
            Debug.Log("[Ads] Show " + placementId);
            isShowing = true;
            float left = ShowSeconds;
            MainThread.Add(() =>
            {
                if ((left -= Time.unscaledDeltaTime) > 0)
                    return false;
                isShowing = false;
                Debug.Log("[Ads] Finished " + placementId);
                if (showOptions != null && showOptions.resultCallback != null)
                    showOptions.resultCallback(ShowResult.Finished);
                return true;
            });
        }
    }
}
