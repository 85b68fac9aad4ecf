/*
 * Static extension helpers that read or overwrite parts of Unity colors, positions, scales and
 * rotations on Text, SpriteRenderer, Material, TextMesh and Transform. Most setters copy the
 * current struct, change only the named fields and assign it back, so untouched channels or axes
 * keep their values. Transform setters use world position and rotation unless a Space.Self
 * argument or a Local-named method selects local values. All scale helpers use localScale. The 2D
 * rotation helpers treat rotation as a single angle about the z axis.
 */
using UnityEngine;
using UnityEngine.UI;

public static class CanvasExtensions
{
    public static void SetAlpha(this Text text, float a)
    {
        // Color is a struct, so text.color returns a copy; editing only the copy would change
        // nothing, which is why it is written back.
        Color color = text.color;
        color.a = a;
        text.color = color;
    }
}
public static class SpriteExtensions
{
    public static Color GetColor(this SpriteRenderer sprite)
    {
        return sprite.color;
    }

    public static void SetColor(this SpriteRenderer sprite, Color color)
    {
        sprite.color = color;
    }

    /// <summary>
    /// Keeps the current alpha and replaces only r, g and b, each on Unity's 0 to 1 scale.
    /// </summary>
    public static void SetColor(this SpriteRenderer sprite, float r, float g, float b)
    {
        Color color = sprite.color;
        color.r = r;
        color.g = g;
        color.b = b;
        sprite.color = color;
    }

    /// <summary>
    /// Byte-style channels are divided by 255f, so (255, 128, 0) becomes (1, about 0.502, 0);
    /// dividing by a float keeps the fraction that integer division would drop. Alpha is kept.
    /// </summary>
    public static void SetColor(this SpriteRenderer sprite, int r, int g, int b)
    {
        Color color = sprite.color;
        color.r = r / 255f;
        color.g = g / 255f;
        color.b = b / 255f;
        sprite.color = color;
    }

    public static void SetAlpha(this SpriteRenderer sprite, float a)
    {
        Color color = sprite.color;
        color.a = a;
        sprite.color = color;
    }

    public static void SetAlpha(this Material mat, float a)
    {
        Color color = mat.color;
        color.a = a;
        mat.color = color;
    }

    public static void SetColor(this TextMesh text, Color color)
    {
        text.color = color;
    }

    public static void SetAlpha(this TextMesh text, float a)
    {
        Color color = text.color;
        color.a = a;
        text.color = color;
    }
}
public static class TransformExtensions
{
    public static Vector3 GetPosition(this Transform tf)
    {
        return tf.position;
    }

    public static float GetPosX(this Transform tf)
    {
        return tf.position.x;
    }

    public static float GetPosY(this Transform tf)
    {
        return tf.position.y;
    }

    public static float GetLocalPosY(this Transform tf)
    {
        return tf.localPosition.y;
    }

    public static void SetPosition(this Transform tf, Vector3 pos, Space space = Space.World)
    {
        if (space == Space.World)
        {
            tf.position = pos;
        }
        else
        {
            tf.localPosition = pos;
        }
    }

    /// <summary>
    /// Sets all three world axes; leaving out z writes 0 rather than keeping the current z.
    /// </summary>
    public static void SetPosition(this Transform tf, float x, float y, float z = 0f)
    {
        Vector3 position = tf.position;
        position.x = x;
        position.y = y;
        position.z = z;
        tf.position = position;
    }

    public static void SetX(this Transform tf, float x)
    {
        Vector3 position = tf.position;
        position.x = x;
        tf.position = position;
    }

    public static void SetY(this Transform tf, float y)
    {
        Vector3 position = tf.position;
        position.y = y;
        tf.position = position;
    }

    public static void SetLocalPosition(this Transform tf, Vector3 pos)
    {
        tf.localPosition = pos;
    }

    public static void SetLocalY(this Transform tf, float y)
    {
        Vector3 localPosition = tf.localPosition;
        localPosition.y = y;
        tf.localPosition = localPosition;
    }

    public static void SetLocalZ(this Transform tf, float z)
    {
        Vector3 localPosition = tf.localPosition;
        localPosition.z = z;
        tf.localPosition = localPosition;
    }

    public static Vector3 GetScale(this Transform tf)
    {
        return tf.localScale;
    }

    public static float GetScaleX(this Transform tf)
    {
        return tf.localScale.x;
    }

    public static float GetScaleY(this Transform tf)
    {
        return tf.localScale.y;
    }

    /// <summary>
    /// Uniform scale on all three axes, so 2 gives (2, 2, 2).
    /// </summary>
    public static void SetScale(this Transform tf, float scale)
    {
        tf.localScale = Vector3.one * scale;
    }

    public static void SetScale(this Transform tf, Vector3 scale)
    {
        tf.localScale = scale;
    }

    public static void SetScaleX(this Transform tf, float x)
    {
        Vector3 localScale = tf.localScale;
        localScale.x = x;
        tf.localScale = localScale;
    }

    public static void SetScaleY(this Transform tf, float y)
    {
        Vector3 localScale = tf.localScale;
        localScale.y = y;
        tf.localScale = localScale;
    }

    /// <summary>
    /// Sets x and y and forces z to 1 rather than keeping the current z.
    /// </summary>
    public static void SetScale(this Transform tf, float x, float y)
    {
        tf.localScale = new Vector3(x, y, 1f);
    }

    public static Vector3 GetRotation(this Transform tf)
    {
        return tf.rotation.eulerAngles;
    }

    public static void SetRotation(this Transform tf, Vector3 rot, Space space = Space.World)
    {
        if (space == Space.World)
        {
            tf.rotation = Quaternion.Euler(rot);
        }
        else
        {
            tf.localRotation = Quaternion.Euler(rot);
        }
    }

    /// <summary>
    /// Shifts the z Euler angle from the 0 to 360 range into -180 up to 180: 270 becomes -90, 350
    /// becomes -10, 180 becomes -180, and 90 stays 90.
    /// </summary>
    public static float GetRotation2D(this Transform tf, Space space = Space.World)
    {
        float rotation = (space != Space.World) ? tf.localRotation.eulerAngles.z : tf.rotation.eulerAngles.z;
        if (rotation >= 180f)
        {
            rotation -= 360f;
        }
        return rotation;
    }

    /// <summary>
    /// Builds the rotation from the z angle alone, so any x or y rotation on the transform is
    /// discarded.
    /// </summary>
    public static void SetRotation2D(this Transform tf, float rot, Space space = Space.World)
    {
        if (space == Space.World)
        {
            tf.rotation = Quaternion.Euler(Vector3.forward * rot);
        }
        else
        {
            tf.localRotation = Quaternion.Euler(Vector3.forward * rot);
        }
    }
}
