/*
 * MonoBehaviour that holds one ad item and its position and is added to a scene's GameObject
 * through CreateOn. Attach and Detach hand it to ValuePotionManager, and OnDestroy detaches it
 * with the flag set to true.
 */
using UnityEngine;

namespace ValuePotion
{
    public class BannerView : MonoBehaviour
    {
        private AdItem adItem;
        private BannerPosition position;

        /// <summary>
        /// The private constructor keeps code from using new; instances come from AddComponent in
        /// CreateOn.
        /// </summary>
        private BannerView() { }

        public static BannerView CreateOn(MonoBehaviour scene, AdItem adItem, BannerPosition position)
        {
            // The component sits on the scene's GameObject, so it is destroyed along with it,
            // which runs OnDestroy.
            var bannerView = scene.gameObject.AddComponent<BannerView>();
            bannerView.adItem = adItem;
            bannerView.position = position;
            return bannerView;
        }

        public AdItem GetAdItem()
        {
            return adItem;
        }

        public BannerPosition GetBannerPosition()
        {
            return position;
        }

        public void Attach()
        {
            ValuePotionManager.AttachBannerView(this);
        }

        public void Detach()
        {
            ValuePotionManager.DetachBannerView(this, false);
        }

        /// <summary>Method to detach the current banner from the screen and cache.</summary>
        public void OnDestroy()
        {
            ValuePotionManager.DetachBannerView(this, true);
        }
    }
}
