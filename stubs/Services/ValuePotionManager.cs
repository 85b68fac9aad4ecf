// Stand-in for the ValuePotion ad SDK's manager: keeps the attached banner views, shows nothing.
using System.Collections.Generic;
using UnityEngine;

namespace ValuePotion
{
    public static class ValuePotionManager
    {
        public static readonly List<MonoBehaviour> AttachedBannerViews = new List<MonoBehaviour>();

        public static void AttachBannerView(MonoBehaviour bannerView)
        {
            if (!AttachedBannerViews.Contains(bannerView))
                AttachedBannerViews.Add(bannerView);
        }

        public static void DetachBannerView(MonoBehaviour bannerView, bool destroy)
        {
            AttachedBannerViews.Remove(bannerView);
        }
    }
}
