// The game's settings slider: the bar holds whole units (e.g. ms), the game reads and writes them scaled (e.g. s).
using UnityEngine;
using UnityEngine.UI;

public class UISlider : MonoBehaviour
{
    public Slider slider;
    public float scale = 0.001f;

    Slider Target
    {
        get
        {
            if (slider == null)
                slider = GetComponent<Slider>();
            return slider;
        }
    }

    public float GetValueScaled()
    {
        return Target.value * scale;
    }

    public void SetValueScaled(float value)
    {
        Target.value = value / scale;
    }
}
