/*
 * Holds one step of the route (direction type, jump and star flags, target point and cue time) and
 * turns a direction type into a unit vector.
 */
using UnityEngine;

[System.Serializable]
public class PlayerState
{
    public MapType mapType;
    public bool isJump;
    public Vector3 point;

    public float atTime;
    public bool isStar;
    public bool isSmall;

    public PlayerState()
    {
        this.mapType = MapType.NORMAL;
        this.isJump = false;
        this.isStar = false;
        this.isSmall = false;
        this.atTime = 0;
    }

    public Vector3 GetVelocity()
    {
        return GetVelocity((int)this.mapType);
    }

    /// <summary>
    /// Maps the type to an angle and returns (-cos, sin): LEFT at 0 gives (-1, 0), RIGHT at 180
    /// gives (1, 0), UP gives (0, 1); any other type gives a zero vector.
    /// </summary>
    public static Vector3 GetVelocity(int map)
    {
        float dir = 0;
        float hor = 0;
        float ver = 0;

        switch ((MapType)map)
        {
            case MapType.UP: dir = 90; break;
            case MapType.RIGHT: dir = 180; break;
            case MapType.LEFT: dir = 0; break;
            case MapType.DOWN: dir = -90; break;
            case MapType.LEFTUP: dir = 45; break;
            case MapType.RIGHTUP: dir = 135; break;
            default: dir = -1; break;
        }

        if (dir != -1)
        {
            hor = -Mathf.Cos(dir * Mathf.Deg2Rad);
            ver = Mathf.Sin(dir * Mathf.Deg2Rad);
        }

        return new Vector3(hor, ver);
    }
}
