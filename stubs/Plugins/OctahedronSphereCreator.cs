// Stand-in for the octahedron-sphere tutorial script: a sphere mesh from a subdivided octahedron, equirectangular UVs, outward normals.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class OctahedronSphereCreator
{
    // subdivisions 0..6: each octant face is split into (2^subdivisions)^2 triangles.
    public static Mesh Create(int subdivisions, float radius)
    {
        int res = 1 << Math.Max(0, Math.Min(6, subdivisions));
        var verts = new List<Vector3>();
        var normals = new List<Vector3>();
        var uv = new List<Vector2>();
        var tris = new List<int>();
        for (int o = 0; o < 8; o++)
        {
            float sx = (o & 1) == 0 ? 1 : -1, sy = (o & 2) == 0 ? 1 : -1, sz = (o & 4) == 0 ? 1 : -1;
            var a = new Vector3(sx, 0, 0);
            var b = new Vector3(0, sy, 0);
            var c = new Vector3(0, 0, sz);
            bool flip = Vector3.Dot(Vector3.Cross(b - a, c - a), a + b + c) < 0;
            int start = verts.Count;
            var index = new int[res + 1, res + 1];
            for (int i = 0; i <= res; i++)
                for (int j = 0; i + j <= res; j++)
                {
                    var n = ((a * (res - i - j) + b * i + c * j) / res).normalized;
                    index[i, j] = verts.Count;
                    verts.Add(n * radius);
                    normals.Add(n);
                    bool pole = Math.Abs(n.x) < 1e-6f && Math.Abs(n.z) < 1e-6f;
                    double lon = pole ? Math.Atan2(sx, sz) : Math.Abs(n.x) < 1e-6f && n.z < 0 ? sx * Math.PI : Math.Atan2(n.x, n.z);
                    uv.Add(new Vector2((float)(0.5 + lon / (2 * Math.PI)), (float)(0.5 + Math.Asin(Math.Max(-1f, Math.Min(1f, n.y))) / Math.PI)));
                }
            for (int i = 0; i < res; i++)
                for (int j = 0; i + j < res; j++)
                {
                    Tri(tris, flip, index[i, j], index[i + 1, j], index[i, j + 1]);
                    if (i + j < res - 1) Tri(tris, flip, index[i + 1, j], index[i + 1, j + 1], index[i, j + 1]);
                }
        }
        var mesh = new Mesh { name = "OctahedronSphere" };
        mesh.vertices = verts.ToArray();
        mesh.normals = normals.ToArray();
        mesh.uv = uv.ToArray();
        mesh.triangles = tris.ToArray();
        return mesh;
    }

    static void Tri(List<int> t, bool flip, int p, int q, int r)
    {
        t.Add(p);
        t.Add(flip ? r : q);
        t.Add(flip ? q : r);
    }
}
