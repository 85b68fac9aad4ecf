/*
 * Sets a jump border's length by moving its child to local y size.
 */
using UnityEngine;

public class MapJumpBorder : MonoBehaviour
{
    public Transform child;

    public void SetSize(float size)
    {
        this.child.SetLocalY(size);
    }
}
