/*
 * Cycles a background sprite and a 2D light's material through paired color lists with DOTween.
 * Each step starts after a delay and schedules the next step when its tween completes. The static
 * instance exposes the current pair of colors.
 */
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class BGColorHelper : MonoBehaviour
{
    public static BGColorHelper instance;

    public Color[] bgColors;

    public Color[] lightColors;

    public float waitTime;

    public float animateTime;

    public bool stopped;

    [HideInInspector]
    public DynamicLight2D.DynamicLight targetLight;

    private SpriteRenderer target;

    private int nextIndexColor;

    private void Awake()
    {
        instance = this;
        target = GetComponent<SpriteRenderer>();
    }

    private void Start()
    {
        nextIndexColor = 0;
        target.color = bgColors[0];
        MapRegenaration.instance.player.CheckLightSupport();
        GoToNextColor();
    }

    /// <summary>
    /// Without a light the cycle never starts. Setting stopped halts it after the running step: the
    /// flag is cleared and the index reset to -1, so a later call begins again at color 0.
    /// </summary>
    private void GoToNextColor()
    {
        if (!targetLight)
        {
            return;
        }
        if (stopped)
        {
            stopped = false;
            nextIndexColor = -1;
            return;
        }
        nextIndexColor++;
        float delay = waitTime + animateTime;
        target.DOColor(bgColors[nextIndexColor % bgColors.Length], animateTime).SetDelay(delay).OnComplete(delegate
        {
            GoToNextColor();
        });
        Color lightColor = lightColors[nextIndexColor % bgColors.Length];
        lightColor.a = 0.13725491f;
        targetLight.LightMaterial.DOColor(lightColor, animateTime).SetDelay(delay);
    }

    public static Color[] GetColor()
    {
        return new Color[2]
        {
            instance.target.color,
            instance.targetLight.LightMaterial.color
        };
    }
}
