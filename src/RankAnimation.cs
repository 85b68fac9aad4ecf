/*
 * Shows a star rating pop-up. Show sets all four star objects for the rank, fires the animator's
 * Show trigger after a short delay and, if asked, its Hide trigger two seconds later; Hide fires
 * that trigger at once. The static instance is set in Awake, so the last copy to wake wins.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class RankAnimation : MonoBehaviour
{
    public Animator anim;
    public GameObject star_0;
    public GameObject star_1;
    public GameObject star_2;
    public GameObject star_3;

    /// <summary>
    /// This stays null until some copy has run Awake, so callers must not use it earlier.
    /// </summary>
    public static RankAnimation instance;

    void Awake()
    {
        instance = this;
    }

    public void Show(int rank, bool autoHide)
    {
        switch (rank)
        {
            case 1:
                star_0.SetActive(false);
                star_1.SetActive(true);
                star_2.SetActive(false);
                star_3.SetActive(false);
                break;
            case 2:
                star_0.SetActive(false);
                star_1.SetActive(false);
                star_2.SetActive(true);
                star_3.SetActive(true);
                break;
            case 3:
                star_0.SetActive(false);
                star_1.SetActive(true);
                star_2.SetActive(true);
                star_3.SetActive(true);
                break;
            // Any rank outside 1 to 3, including 0 or a negative value, shows star_0 alone.
            default:
                star_0.SetActive(true);
                star_1.SetActive(false);
                star_2.SetActive(false);
                star_3.SetActive(false);
                break;
        }

        DOVirtual.DelayedCall(0.1f, delegate ()
        {
            anim.SetTrigger("Show");
        });
        // The delayed calls are never cancelled, so each Show queues its own triggers.
        if(autoHide)
        {
            DOVirtual.DelayedCall(2.0f, delegate ()
            {
                anim.SetTrigger("Hide");
            });
        }
    }

    public void Hide()
    {
        anim.SetTrigger("Hide");
    }
}
