using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Math helpers on engine and number types, global so that every file reaches them.
public static class MathExtensions {
    // Clockwise angle in degrees (-180..180) that turns from's direction into to's.
    public static float AngleTo(this Vector2 from, Vector2 to) { return -Vector2.SignedAngle(from, to); }

    public static Vector2 RotateClockwise(this Vector2 v, float degrees) {
        var r = -degrees * Mathf.Deg2Rad;
        float c = Mathf.Cos(r), s = Mathf.Sin(r);
        return new Vector2(c * v.x - s * v.y, s * v.x + c * v.y);
    }

    // The rotation seen with the axes scaled by xF, yF, zF (e.g. -1 mirrors that axis): S * R * S.
    public static Matrix4x4 toMatrixR(this Quaternion q, float xF, float yF, float zF) {
        var s = Matrix4x4.Scale(new Vector3(xF, yF, zF));
        return s * Matrix4x4.Rotate(q) * s;
    }

    public static Quaternion toQuaternion(this Matrix4x4 m) { return m.rotation; }

    // The two middle values of the sorted list (the same for an odd count); 0 for an empty list.
    public static void getMedian(this IEnumerable<float> values, out float lower, out float upper) {
        var sorted = values.OrderBy(x => x).ToList();
        if (sorted.Count == 0) { lower = upper = 0; return; }
        lower = sorted[(sorted.Count - 1) / 2];
        upper = sorted[sorted.Count / 2];
    }

    public static float getMedian(this IEnumerable<float> values) {
        float lower, upper;
        values.getMedian(out lower, out upper);
        return (lower + upper) / 2f;
    }
}
