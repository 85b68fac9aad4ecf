/*
 * Serializable padding for four sides. The one-argument constructor copies the same value to all
 * of them, and the other constructor sets each side separately.
 */
using System;
namespace ValuePotion
{
    [Serializable]
    public class BannerPadding
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public BannerPadding(int padding)
        {
            left = padding;
            top = padding;
            right = padding;
            bottom = padding;
        }

        public BannerPadding(int left, int top, int right, int bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }
    }

}
