// Where a ValuePotion banner sits on the screen.
namespace ValuePotion
{
    public enum BannerAlign
    {
        Top,
        Bottom
    }
}
