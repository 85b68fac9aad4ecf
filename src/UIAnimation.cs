// The game's show/hide animation for UI panels: scales the object in from 0, or out to 0 and then deactivates it.
using DG.Tweening;
using UnityEngine;

public class UIAnimation : MonoBehaviour
{
    public enum State
    {
        IsShow,
        IsHide,
        IsAnimation
    }

    public float duration = 0.25f;
    public State state = State.IsHide;

    private bool isShowing;

    // immediately: no animation, the object is shown at full size at once.
    public void Show(bool immediately = false)
    {
        gameObject.SetActive(true);
        if (state == State.IsShow || (state == State.IsAnimation && isShowing && !immediately))
        {
            return;
        }
        isShowing = true;
        transform.DOKill();
        if (immediately)
        {
            transform.localScale = Vector3.one;
            state = State.IsShow;
            return;
        }
        if (state == State.IsHide)
        {
            transform.localScale = Vector3.zero;
        }
        state = State.IsAnimation;
        transform.DOScale(1f, duration).SetEase(Ease.OutQuad).OnComplete(() => state = State.IsShow);
    }

    // onHidden runs once the object is deactivated; a hidden object calls it at once.
    public void Hide(TweenCallback onHidden = null)
    {
        isShowing = false;
        transform.DOKill();
        if (!gameObject.activeInHierarchy)
        {
            Hidden(onHidden);
            return;
        }
        state = State.IsAnimation;
        transform.DOScale(0f, duration).SetEase(Ease.InCubic).OnComplete(() => Hidden(onHidden));
    }

    private void Hidden(TweenCallback onHidden)
    {
        state = State.IsHide;
        gameObject.SetActive(false);
        transform.localScale = Vector3.one;
        if (onHidden != null)
        {
            onHidden();
        }
    }
}
