/*
 * One-shot effect: placed at pos, it grows from startSize to endSize over totalTime and then calls
 * Recycle, while the optional sprite fades out during the second half.
 */
using DG.Tweening;
using UnityEngine;

public class CircleEfx : MonoBehaviour
{
    public SpriteRenderer sprite;

    public float startSize = 1f;

    public float endSize = 2.5f;

    public float totalTime = 1f;

    public void Run(Vector3 pos)
    {
        base.transform.position = pos;
        base.transform.SetScale(startSize);
        base.transform.DOScale(endSize, totalTime).OnComplete(delegate
        {
            base.gameObject.Recycle();
        });
        if (sprite)
        {
            sprite.SetAlpha(1f);
            sprite.DOFade(0f, totalTime * 0.5f).SetDelay(totalTime * 0.5f);
        }
    }
}
