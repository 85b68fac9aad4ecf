/*
 * Bundles a placement name, an ad dimension and a callback for one banner request, and tags it
 * with a random GUID string at construction. Only getters read these values back, so they stay
 * fixed for each request.
 */
using System;

namespace ValuePotion
{
    public class AdRequest
    {
        public enum Code
        {
            /// <summary>
            /// Fill and NoFill take the values 0 and 1, while Unknown is pinned to 99.
            /// </summary>
            Fill, NoFill, Unknown = 99
        };
        private event RequestBannerAdCallback requestAdCallback;
        private string uuid;

        private string placement;
        private AdDimension dimension;

        public AdRequest(string placement, AdDimension dimension, RequestBannerAdCallback callback)
        {
            this.placement = placement;
            this.dimension = dimension;
            requestAdCallback = callback;
            var id = Guid.NewGuid();
            uuid = id.ToString();
        }

        public string GetUUID()
        {
            return uuid;
        }

        public string GetPlacement()
        {
            return this.placement;
        }

        public AdDimension GetAdDimension()
        {
            return this.dimension;
        }

        public RequestBannerAdCallback GetCallback()
        {
            return this.requestAdCallback;
        }
    }

}
