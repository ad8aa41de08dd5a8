/*
 * A serializable four-float value with component-wise addition and subtraction, exact equality,
 * conversion to a Unity Vector3 that drops t, and a separate tolerance check for two single
 * floats.
 */
using RenraVo.SimpleUi.Util;
using UnityEngine;

[System.Serializable]
public class Float4 : System.IEquatable<Float4>
{
    public float x;
    public float y;
    public float z;
    public float t;

    public Float4()
    {

    }

    public Float4(float x, float y, float z, float t)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.t = t;
    }

    /// <summary>
    /// If either operand is null, the operator logs an error and returns null instead of throwing,
    /// so chained sums must handle null.
    /// </summary>
    public static Float4 operator +(Float4 a, Float4 b)
    {
        if (a == null || b == null)
        {
            Debug.LogError(a + " + " + b + " invalid");
            return null;
        }

        return new Float4(b.x + a.x, b.y + a.y, b.z + a.z, b.t + a.t);
    }

    public static Float4 operator -(Float4 a, Float4 b)
    {
        if (a == null || b == null)
        {
            Debug.LogError(a + " - " + b + " invalid");
            return null;
        }

        return new Float4(-b.x + a.x, -b.y + a.y, -b.z + a.z, -b.t + a.t);
    }

    public Vector3 toVector3()
    {
        return new Vector3(x, y, z);
    }

    public override string ToString()
    {
        return "(" + x + ", " + y + ", " + z + ", " + t + ")";
    }

    public bool Equals(Float4 other)
    {
        return
            other != null &&
            x == other.x &&
            y == other.y &&
            z == other.z &&
            t == other.t;
    }

    /// <summary>
    /// True when the values differ by at most 0.0001: 1.00005 against 1.0 passes, while 1.0002
    /// against 1.0 fails. Equals does not use this margin.
    /// </summary>
    public static bool isWithinMargin(float x, float y)
    {
        return System.Math.Abs(x - y) <= 0.0001;
    }
}
