using System;
using UnityEngine;

namespace ValuePotion
{
    [Serializable]
    public class AdContainer
    {
        public string containerId;
        public int[] itemIds;

        /// <summary>Class being used to store a banner container which can hold multiple Dynamic Prices Banners</summary>
        /// <value name="containerId">The ID of adverte.</value>
        /// <value name="itemIds">IDs of banners inside the Container.</value>
        public AdContainer(string containerId, int[] itemIds)
        {
            this.containerId = containerId;
            this.itemIds = itemIds;
        }

        public bool isAdEmpty()
        {
            return itemIds.Length == 0;
        }

        public AdItem PopAd()
        {
            if (itemIds.Length == 0) return null;

            var ts = new int[itemIds.Length - 1];
            for (var i = 0; i < ts.Length; i++) { ts[i] = itemIds[i + 1]; }
            var ad = new AdItem(containerId, itemIds[0]);
            itemIds = ts;
            return ad;
        }
    }

    [Serializable]
    public class AdItem
    {
        internal AdItem(string containerId, int itemId)
        {
            this.containerId = containerId;
            this.itemId = itemId;
        }

        /// <summary>The container ID being served.</summary>
        public string containerId;

        /// <summary>Ad ID being served.</summary>
        public int itemId;
    }
}
