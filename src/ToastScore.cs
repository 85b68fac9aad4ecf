/*
 * Keeps the last awakened score toast in a static field and shows text through its UIAnimation,
 * skipping Show if it is already shown.
 */
using static UIAnimation;
using UnityEngine;
using UnityEngine.UI;

public class ToastScore : MonoBehaviour
{
    public static ToastScore instance;

    public Text message;
    public UIAnimation anim;

    void Awake()
    {
        instance = this;
    }

    public void Show(string value)
    {
        message.text = value;
        if (anim.state == State.IsShow)
        {
            return;
        }
        anim.Show();
    }
}
