/*
 * Shows short text toasts on the gameplay canvas and keeps the live ones in a static list. The
 * static Show rewrites the text of toasts that are still sliding in, and it spawns a new toast
 * only when none is animating. A new toast either slides down and fades in, or, when a finished
 * toast already rests at the centre, appears in place with a scale pulse. In both cases
 * HideAnimation waits timeAutoHide seconds, fades the toast out and recycles it.
 */
using static UIAnimation;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;


public class ToastPerfect : MonoBehaviour
{

    public static ToastPerfect instance { get; set; }

    public float timeAutoHide = 3;
    private float defaultAutoHide;
    public float timeToIn = 0.5f;
    public float timeToOut = 0.2f;

    public Text message;

    private State state;
    private RectTransform rectTransform;
    private RectTransform rootCanvasTransform;

    private Vector3 from;
    private Vector3 to;

    /// <summary>
    /// Shared by all toasts; each static Show call drops the entries whose state is IsHide.
    /// </summary>
    static List<ToastPerfect> allToast = new List<ToastPerfect>();

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        defaultAutoHide = timeAutoHide;
        rootCanvasTransform = GameUIManager.instance.gamePlayCanvas.GetComponent<RectTransform>();
    }

    public static void Show(ToastPerfect prefab, string value, float autoHide = 0) 	
    { 
        if (string.IsNullOrEmpty(value))
        {
            return;
        }
        var hasPrevious = false;
        var isInAnimation = false;
        {
            allToast = allToast.Where(x => x.state != State.IsHide).ToList();
            for (var i = 0; i < allToast.Count; i++)
            {
                if (!isInAnimation)
                {
                    // Text is rewritten on each toast up to and including the first one still
                    // sliding in, so that toast shows the new value and no new toast is spawned.
                    isInAnimation = allToast[i].state == State.IsAnimation;
                    allToast[i].message.text = value;
                }

                if (!hasPrevious)
                {
                    // A toast counts as resting when it is fully opaque, at anchored position zero
                    // and has text; the new toast then skips the slide-in.
                    hasPrevious = allToast[i].message.color.a == 1 && allToast[i].rectTransform.anchoredPosition == Vector2.zero && !string.IsNullOrEmpty(allToast[i].message.text);
                }

                // Visible toasts that are waiting to hide lose their text, so the new toast
                // replaces them on screen.
                if (allToast[i].state == State.IsShow)
                    allToast[i].message.text = string.Empty;

            }
        }
        {
            if (!isInAnimation)
            {
                var toast = prefab.Spawn();
                toast.Show(value, autoHide, hasPrevious);
                allToast.Add(toast);
            }
        }
    }

    void Show(string value, float autoHide, bool hasPrevious)
    {
        message.text = value;
        // Zero means the inspector value captured in Awake is used.
        timeAutoHide = autoHide != 0 ? autoHide : defaultAutoHide;
        transform.SetParent(GameUIManager.instance.gamePlayCanvas.transform.GetChild(0), false);
        ShowAnimation(hasPrevious);
    }

    // hide toast
    public void HideAnimation()
    {
        state = State.IsShow;
        message.DOKill();
        // The state turns to IsHide only when the fade starts after the delay, so a later Show
        // prunes this toast from then on.
        message.DOFade(0, timeToOut).OnStart(() => state = State.IsHide).OnComplete(() => gameObject.Recycle()).SetDelay(timeAutoHide);
    }

    // show toast
    private void ShowAnimation(bool hasPrevious)
    {
        state = State.IsAnimation;

        var x = 0;
        // For a 1920-high canvas and a 100-high toast with pivot y 0.5, y is 960 + 50 = 1010, so
        // the slide starts at 505.
        var y = rootCanvasTransform.rect.height / 2 + rectTransform.rect.height * rectTransform.pivot.y;
        from = new Vector3(x, y * .5f);
        to = new Vector3(x, 0);

        rectTransform.offsetMin = Vector2.zero;
        rectTransform.offsetMax = Vector2.zero;
        rectTransform.DOKill();
        message.DOKill();

        if (hasPrevious)
        {
            rectTransform.anchoredPosition = to;
            HideAnimation();
            message.SetAlpha(1);
            message.gameObject.transform.DOScale(1.1f, 0.15f).SetEase(Ease.OutQuad);
            message.gameObject.transform.DOScale(1, 0.25f).SetDelay(0.25f).SetEase(Ease.InOutQuad);
        }
        else
        {
            rectTransform.anchoredPosition = from;
            rectTransform.DOAnchorPos(to, timeToIn).OnComplete(() => HideAnimation());
            message.SetAlpha(0);
            message.DOFade(1, timeToIn * .5f);
        }
    }

}
