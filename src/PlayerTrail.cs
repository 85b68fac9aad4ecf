/*
 * Trail piece that can be released once per activation. Kill detaches it from its parent and calls
 * Recycle, either at once after stopping tweens and clearing the trail, or after a five-second
 * scale tween used as a delay.
 */
using DG.Tweening;
using UnityEngine;

public class PlayerTrail : MonoBehaviour
{
    private bool isKilled;

    public TrailRenderer trail;

    public SpriteRenderer sprite;

    public void Kill(bool immediately = false)
    {
        if (!isKilled)
        {
            isKilled = true;
            base.transform.parent = null;
            if (immediately)
            {
                base.transform.DOKill();
                if (trail)
                {
                    trail.Clear();
                }
                base.gameObject.Recycle();
            }
            else
            {
                base.transform.DOScale(1f, 5f).OnComplete(delegate
                {
                    if (trail)
                    {
                        trail.Clear();
                    }
                    base.gameObject.Recycle();
                });
            }
        }
    }

    private void OnEnable()
    {
        isKilled = false;
    }

    /// <summary>
    /// Index 0 colors the sprite and the trail start, and index 1 the trail end.
    /// </summary>
    public void SetColor(Color[] col)
    {
        sprite.color = col[0];
        trail.startColor = col[0];
        trail.endColor = col[1];
    }
}
