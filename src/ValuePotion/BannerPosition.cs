/*
 * Pairs a banner alignment with padding; the constructors differ only in how the padding is
 * supplied.
 */
using System;
namespace ValuePotion
{
    [Serializable]
    public class BannerPosition
    {
        public BannerAlign align;
        public BannerPadding padding;

        public BannerPosition(BannerAlign align)
        {
            this.align = align;
            // With no padding given, all four sides default to zero.
            this.padding = new BannerPadding(0);
        }

        /// <summary>
        /// The passed padding object itself is stored, so later changes to it show through this
        /// position.
        /// </summary>
        public BannerPosition(BannerAlign align, BannerPadding padding)
        {
            this.align = align;
            this.padding = padding;
        }

        public BannerPosition(BannerAlign align, int padding)
        {
            this.align = align;
            this.padding = new BannerPadding(padding);
        }

        public BannerPosition(BannerAlign align, int leftPadding, int topPadding, int rightPadding, int bottomPadding)
        {
            this.align = align;
            this.padding = new BannerPadding(leftPadding, topPadding, rightPadding, bottomPadding);
        }

    }

}
