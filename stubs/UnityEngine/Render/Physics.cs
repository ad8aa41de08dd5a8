// Stand-in for the Unity engine: colliders with real ray tests, Physics raycasts over all active colliders, primitives.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Collider : Component
    {
        static readonly List<Collider> all = new List<Collider>();
        public Collider() { lock (all) all.Add(this); }
        internal static List<Collider> Live()
        {
            var r = new List<Collider>();
            lock (all) { all.RemoveAll(c => c == null); foreach (var c in all) if (c.enabled && c.gameObject.activeInHierarchy) r.Add(c); }
            return r;
        }

        public bool enabled { get; set; } = true;

        // Unity fits a new collider to the renderer already on the object.
        internal bool RendererBounds(out Bounds b)
        {
            bool has = false; b = new Bounds();
            var r = gameObject != null ? gameObject.GetComponent<Renderer>() : null;
            if (r != null) b = r.LocalBounds(out has);
            return has;
        }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        // Ray test in world space; distance is along the (normalized) ray.
        internal virtual bool Hit(Ray ray, float max, out Vector3 point, out Vector3 normal, out float dist) { point = normal = Vector3.zero; dist = 0f; return false; }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            if (!enabled) return false;
            Vector3 p, n; float d;
            if (!Hit(new Ray(ray.origin, ray.direction.normalized), maxDistance, out p, out n, out d)) return false;
            hitInfo = Physics.MakeHit(this, p, n, d);
            return true;
        }

        // Slab test against a local box, done in the collider's local space and measured back in world space.
        internal bool HitLocalBox(Ray ray, float max, Vector3 c, Vector3 size, out Vector3 point, out Vector3 normal, out float dist)
        {
            point = normal = Vector3.zero; dist = 0f;
            var t = transform;
            Vector3 o = t.InverseTransformPoint(ray.origin), d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; int axis = 0; float sign = 1f;
            for (int i = 0; i < 3; i++)
            {
                float lo = c[i] - size[i] / 2f, hi = c[i] + size[i] / 2f;
                if (Math.Abs(d[i]) < 1e-9f) { if (o[i] < lo || o[i] > hi) return false; continue; }
                float t1 = (lo - o[i]) / d[i], t2 = (hi - o[i]) / d[i]; float s = -1f;
                if (t1 > t2) { var x = t1; t1 = t2; t2 = x; s = 1f; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (tmax < 0f) return false;
            if (tmin < 0f) return false; // origin inside: Unity reports no hit
            point = ray.origin + ray.direction * tmin;
            dist = tmin;
            if (dist > max) return false;
            var ln = Vector3.zero; ln[axis] = sign;
            normal = t.TransformDirection(ln).normalized;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        // A flat sprite gets a box 0.2 deep, as in Unity.
        public BoxCollider() { Bounds b; if (RendererBounds(out b)) { center = b.center; size = b.size.z == 0f && gameObject.GetComponent<SpriteRenderer>() != null ? new Vector3(b.size.x, b.size.y, 0.2f) : b.size; } }
        public override Bounds bounds { get { return Physics.ToWorld(transform, new Bounds(center, size)); } }
        internal override bool Hit(Ray ray, float max, out Vector3 point, out Vector3 normal, out float dist) { return HitLocalBox(ray, max, center, size, out point, out normal, out dist); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public SphereCollider() { Bounds b; if (RendererBounds(out b)) { var e = b.extents; center = b.center; radius = Math.Max(e.x, Math.Max(e.y, e.z)); } }
        float WorldRadius { get { var s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
        public override Bounds bounds { get { float r = WorldRadius * 2f; return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r)); } }
        internal override bool Hit(Ray ray, float max, out Vector3 point, out Vector3 normal, out float dist)
        {
            point = normal = Vector3.zero; dist = 0f;
            Vector3 c = transform.TransformPoint(center), oc = ray.origin - c;
            float r = WorldRadius, b = Vector3.Dot(oc, ray.direction), q = Vector3.Dot(oc, oc) - r * r;
            if (q < 0f) return false; // origin inside
            float disc = b * b - q;
            if (disc < 0f) return false;
            float t = -b - (float)Math.Sqrt(disc);
            if (t < 0f || t > max) return false;
            dist = t; point = ray.origin + ray.direction * t; normal = (point - c).normalized;
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public MeshCollider() { var f = gameObject != null ? gameObject.GetComponent<MeshFilter>() : null; if (f != null) sharedMesh = f.sharedMesh; }
        public override Bounds bounds { get { return sharedMesh == null ? base.bounds : Physics.ToWorld(transform, sharedMesh.bounds); } }
        internal override bool Hit(Ray ray, float max, out Vector3 point, out Vector3 normal, out float dist)
        {
            point = normal = Vector3.zero; dist = float.MaxValue;
            if (sharedMesh == null) return false;
            var v = sharedMesh.vertices; var tr = sharedMesh.triangles; var t = transform;
            var w = new Vector3[v.Length];
            for (int i = 0; i < v.Length; i++) w[i] = t.TransformPoint(v[i]);
            bool found = false;
            var sc = t.lossyScale; float side = sc.x * sc.y * sc.z < 0f ? -1f : 1f; // a mirroring scale keeps each face's side, as in Unity
            for (int i = 0; i + 2 < tr.Length; i += 3)
            {
                Vector3 a = w[tr[i]], e1 = w[tr[i + 1]] - a, e2 = w[tr[i + 2]] - a;
                var n = Vector3.Cross(e1, e2) * side;
                if (Vector3.Dot(n, ray.direction) >= 0f) continue; // back faces are not hit
                var p = Vector3.Cross(ray.direction, e2); float det = Vector3.Dot(e1, p);
                if (Math.Abs(det) < 1e-12f) continue;
                var s = ray.origin - a; float u = Vector3.Dot(s, p) / det;
                if (u < 0f || u > 1f) continue;
                var qv = Vector3.Cross(s, e1); float vv = Vector3.Dot(ray.direction, qv) / det;
                if (vv < 0f || u + vv > 1f) continue;
                float d = Vector3.Dot(e2, qv) / det;
                if (d < 0f || d > max || d >= dist) continue;
                dist = d; normal = n.normalized; found = true;
            }
            if (!found) { dist = 0f; return false; }
            point = ray.origin + ray.direction * dist;
            return true;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        internal static Bounds ToWorld(Transform t, Bounds local)
        {
            Vector3 mn = local.min, mx = local.max;
            var b = new Bounds(t.TransformPoint(mn), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? mx.x : mn.x, (i & 2) != 0 ? mx.y : mn.y, (i & 4) != 0 ? mx.z : mn.z)));
            return b;
        }
        internal static RaycastHit MakeHit(Collider c, Vector3 p, Vector3 n, float d)
        {
            var h = new RaycastHit(); h.point = p; h.normal = n; h.distance = d; h.collider = c; return h;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var r = new List<RaycastHit>();
            var nr = new Ray(ray.origin, ray.direction.normalized);
            foreach (var c in Collider.Live())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Vector3 p, n; float d;
                if (c.Hit(nr, maxDistance, out p, out n, out d)) r.Add(MakeHit(c, p, n, d));
            }
            return r.ToArray();
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit(); bool any = false;
            foreach (var h in RaycastAll(ray, maxDistance, layerMask)) if (!any || h.distance < hitInfo.distance) { hitInfo = h; any = true; }
            return any;
        }
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { RaycastHit h; return Raycast(ray, out h, maxDistance, layerMask); }
    }
}

namespace UnityStub
{
    using UnityEngine;

    // GameObject.CreatePrimitive's work: mesh, renderer and the matching collider.
    public static class Primitives
    {
        public static void Create(PrimitiveType type, GameObject go)
        {
            var mesh = MakeMesh(type);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Capsule: case PrimitiveType.Cylinder: go.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f); break;
                default: go.AddComponent<MeshCollider>().sharedMesh = mesh; break;
            }
        }

        static Mesh MakeMesh(PrimitiveType type)
        {
            var v = new List<Vector3>(); var uv = new List<Vector2>(); var tri = new List<int>();
            Action<Vector3, Vector3, Vector3> face = (c, a, b) =>
            {
                // quad centred at c spanned by a and b; its front faces along b × a (clockwise, as Unity)
                int s = v.Count;
                v.Add(c - a - b); v.Add(c - a + b); v.Add(c + a + b); v.Add(c + a - b);
                uv.Add(new Vector2(0, 0)); uv.Add(new Vector2(0, 1)); uv.Add(new Vector2(1, 1)); uv.Add(new Vector2(1, 0));
                tri.AddRange(new[] { s, s + 1, s + 2, s, s + 2, s + 3 });
            };
            float h = 0.5f;
            string name = type.ToString();
            switch (type)
            {
                case PrimitiveType.Quad: face(Vector3.zero, new Vector3(h, 0, 0), new Vector3(0, h, 0)); break;
                case PrimitiveType.Plane: face(Vector3.zero, new Vector3(5f, 0, 0), new Vector3(0, 0, 5f)); break;
                case PrimitiveType.Sphere:
                    {
                        int lat = 16, lon = 24;
                        for (int i = 0; i <= lat; i++)
                            for (int j = 0; j <= lon; j++)
                            {
                                double th = Math.PI * i / lat, ph = 2 * Math.PI * j / lon;
                                v.Add(new Vector3((float)(Math.Sin(th) * Math.Cos(ph)) * h, (float)Math.Cos(th) * h, (float)(Math.Sin(th) * Math.Sin(ph)) * h));
                                uv.Add(new Vector2((float)j / lon, 1f - (float)i / lat));
                            }
                        for (int i = 0; i < lat; i++)
                            for (int j = 0; j < lon; j++)
                            {
                                int a = i * (lon + 1) + j, b = a + lon + 1;
                                tri.AddRange(new[] { a, a + 1, b, a + 1, b + 1, b });
                            }
                        break;
                    }
                default:
                    {
                        float y = type == PrimitiveType.Cube ? h : 1f;
                        face(new Vector3(0, 0, -h), new Vector3(h, 0, 0), new Vector3(0, y, 0));
                        face(new Vector3(0, 0, h), new Vector3(-h, 0, 0), new Vector3(0, y, 0));
                        face(new Vector3(-h, 0, 0), new Vector3(0, 0, -h), new Vector3(0, y, 0));
                        face(new Vector3(h, 0, 0), new Vector3(0, 0, h), new Vector3(0, y, 0));
                        face(new Vector3(0, y, 0), new Vector3(h, 0, 0), new Vector3(0, 0, h));
                        face(new Vector3(0, -y, 0), new Vector3(h, 0, 0), new Vector3(0, 0, -h));
                        break;
                    }
            }
            var m = new Mesh { name = name };
            m.vertices = v.ToArray(); m.uv = uv.ToArray(); m.triangles = tri.ToArray();
            m.RecalculateNormals();
            return m;
        }
    }
}
