// Answer to an AdRequest: whether a banner was filled, and the container holding its ads.
namespace ValuePotion
{
    public delegate void RequestBannerAdCallback(AdRequest.Code code, AdContainer container);
}
