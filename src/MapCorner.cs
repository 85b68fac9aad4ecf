/*
 * Stretches a corner by putting bottom at local y 0 and top at local y size.
 */
using UnityEngine;

public class MapCorner : MonoBehaviour
{
    public Transform bottom;
    public Transform top;

    public void SetSize(float size)
    {
        this.bottom.SetLocalY(0);
        this.top.SetLocalY(size);
    }
}
