using UnityEngine;

public class ProcessSliderHelper : MonoBehaviour
{
    public UnityEngine.UI.Slider slider;
    public Transform sliderHandle;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SetValue(float val)
    {
        slider.value = val;
    }
}
