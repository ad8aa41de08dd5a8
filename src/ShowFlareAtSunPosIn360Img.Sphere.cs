using UnityEngine;

public partial class ShowFlareAtSunPosIn360Img {
    // World point on this photosphere for a texture coordinate (v from the bottom), in SphereGenerator's uv layout.
    private Vector3 get3dPosOf2dCoord(Vector2 uv) {
        float phi = uv.x * Mathf.PI * 2, theta = (1 - uv.y) * Mathf.PI;
        var dir = new Vector3(-Mathf.Cos(phi) * Mathf.Sin(theta), Mathf.Cos(theta), Mathf.Sin(phi) * Mathf.Sin(theta));
        var mf = GetComponent<MeshFilter>();
        float radius = mf != null && mf.sharedMesh != null ? mf.sharedMesh.bounds.extents.y : 1f;
        return transform.TransformPoint(dir * radius);
    }
}
