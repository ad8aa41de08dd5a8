// Stand-in for the Unity engine: meshes, mesh filters and renderers (data only, nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        List<int[]> subs = new List<int[]> { new int[0] };
        List<MeshTopology> topo = new List<MeshTopology> { MeshTopology.Triangles };
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Color[] colors { get; set; } = new Color[0];
        public Bounds bounds { get; set; }

        /// <summary>
        /// Any number of vertices is accepted in this stub, unlike Unity, where the default 16-bit
        /// index format caps how many vertices a mesh can have.
        /// </summary>
        public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = (Vector3[])(value ?? new Vector3[0]).Clone(); RecalculateBounds(); } }
        public int vertexCount { get { return verts.Length; } }
        public int[] triangles
        {
            get { var l = new List<int>(); for (int i = 0; i < subs.Count; i++) if (topo[i] == MeshTopology.Triangles) l.AddRange(subs[i]); return l.ToArray(); }
            set { subMeshCount = 1; SetTriangles(value, 0); }
        }
        public int subMeshCount
        {
            get { return subs.Count; }
            set { while (subs.Count < value) { subs.Add(new int[0]); topo.Add(MeshTopology.Triangles); } if (value >= 1 && subs.Count > value) { subs.RemoveRange(value, subs.Count - value); topo.RemoveRange(value, topo.Count - value); } }
        }

        public void SetTriangles(int[] t, int submesh) { SetIndices(t, MeshTopology.Triangles, submesh); }
        public int[] GetTriangles(int submesh) { return topo[submesh] == MeshTopology.Triangles ? (int[])subs[submesh].Clone() : new int[0]; }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            foreach (var i in indices) if (i < 0 || i >= verts.Length) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return; }
            if (submesh >= subs.Count) subMeshCount = submesh + 1;
            subs[submesh] = (int[])indices.Clone(); topo[submesh] = topology;
        }
        public int[] GetIndices(int submesh) { return (int[])subs[submesh].Clone(); }
        public MeshTopology GetTopology(int submesh) { return topo[submesh]; }

        public void Clear() { Clear(false); }
        public void Clear(bool keepVertexLayout)
        {
            verts = new Vector3[0]; uv = new Vector2[0]; normals = new Vector3[0]; colors = new Color[0];
            subs = new List<int[]> { new int[0] }; topo = new List<MeshTopology> { MeshTopology.Triangles }; bounds = new Bounds();
        }
        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(verts[0], Vector3.zero);
            for (int i = 1; i < verts.Length; i++) b.Encapsulate(verts[i]);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            var t = triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                var f = Vector3.Cross(verts[t[i + 1]] - verts[t[i]], verts[t[i + 2]] - verts[t[i]]);
                n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }
    }

    public class MeshFilter : Component
    {
        Mesh m;
        // Reading .mesh gives the filter its own copy of a shared mesh, as Unity does.
        bool own;
        public Mesh sharedMesh { get { return m; } set { m = value; own = false; } }
        public Mesh mesh
        {
            get
            {
                if (m == null) { m = new Mesh(); own = true; }
                else if (!own) { var c = new Mesh { name = m.name + " Instance" }; Copy(m, c); m = c; own = true; }
                return m;
            }
            set { m = value; own = true; }
        }
        static void Copy(Mesh a, Mesh b)
        {
            b.vertices = a.vertices; b.uv = a.uv; b.normals = a.normals; b.colors = a.colors;
            b.subMeshCount = a.subMeshCount;
            for (int i = 0; i < a.subMeshCount; i++) b.SetIndices(a.GetIndices(i), a.GetTopology(i), i);
            b.bounds = a.bounds;
        }
    }


    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        bool[] instanced = new bool[0];
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public bool receiveShadows { get; set; } = true;
        public bool useLightProbes { get; set; } = true;
        public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; } = Rendering.ReflectionProbeUsage.BlendProbes;

        public Material sharedMaterial { get { return shared.Length > 0 ? shared[0] : null; } set { sharedMaterials = new[] { value }; } }
        public Material[] sharedMaterials { get { return (Material[])shared.Clone(); } set { shared = (Material[])(value ?? new Material[0]).Clone(); instanced = new bool[shared.Length]; } }
        public Material material
        {
            get { if (shared.Length == 0) sharedMaterials = new[] { new Material(Shader.Find("Standard")) }; return Instance(0); }
            set { sharedMaterial = value; if (instanced.Length > 0) instanced[0] = true; }
        }
        public Material[] materials
        {
            get { var r = new Material[shared.Length]; for (int i = 0; i < r.Length; i++) r[i] = Instance(i); return r; }
            set { sharedMaterials = value; for (int i = 0; i < instanced.Length; i++) instanced[i] = true; }
        }
        Material Instance(int i)
        {
            if (!instanced[i] && shared[i] != null) { shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" }; }
            instanced[i] = true;
            return shared[i];
        }

        internal virtual Bounds LocalBounds(out bool has)
        {
            var f = GetComponent<MeshFilter>();
            has = f != null && f.sharedMesh != null;
            return has ? f.sharedMesh.bounds : new Bounds();
        }
        public Bounds bounds
        {
            get
            {
                bool has; var lb = LocalBounds(out has);
                if (!has) return new Bounds(transform.position, Vector3.zero);
                return Physics.ToWorld(transform, lb);
            }
        }
    }

    public class MeshRenderer : Renderer { }


    public class LineRenderer : Renderer
    {
        Vector3[] pts = new Vector3[0];
        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public int positionCount { get { return pts.Length; } set { Array.Resize(ref pts, Math.Max(0, value)); } }
        public void SetVertexCount(int count) { positionCount = count; }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetPosition(int index, Vector3 position) { pts[index] = position; }
    }

    public class Flare : Object { }

    public class LensFlare : Behaviour
    {
        public Flare flare { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
}
