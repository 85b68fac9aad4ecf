/*
 * Serializable width and height pair for ad placements. Each preset getter builds a new instance,
 * so changing one result leaves the other presets untouched.
 */
using System;
using UnityEngine;

namespace ValuePotion
{

    [Serializable]
    public class AdDimension
    {

        public int placementWidth;
        public int placementHeight;

        public AdDimension(int width, int height)
        {
            placementWidth = width;
            placementHeight = height;
        }

        public static AdDimension Banner { get { return new AdDimension(320, 50); } }
        public static AdDimension LargeBanner { get { return new AdDimension(320, 100); } }
        public static AdDimension MediumRectAngle { get { return new AdDimension(300, 250); } }
    }

}
