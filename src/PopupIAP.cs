/*
 * Fills the purchase popup's title and free-lives offer from GameUIManager values, then plays its
 * show animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupIAP : MonoBehaviour
{
    
    public Text titleText;
    public Text watchAdLifeTitle;
    public Text watchAdLifePrice;
    public GameObject buttonRemoveAds;
    public UIAnimation anim;
    
    public void Show(string title = "")
    {
        if (!string.IsNullOrEmpty(title))
            titleText.text = title;
        else
            titleText.text = "Thank you for playing our game!";

        watchAdLifeTitle.text = "Get " + GameUIManager.GetBonusLifeEachAds() + " lifes";
        watchAdLifePrice.text = "Free - Watch a video";

        // Remove Ads appears only while ads are still active and the game config allows the
        // button.
        buttonRemoveAds.SetActive(!GameUIManager.userData.removedAds && GameUIManager.userData.gameConfig.showRemoveAdsButton);
        
        anim.Show();
    }

}
