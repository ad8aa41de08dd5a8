// Stand-in for the Unity engine: cameras with real projection math from the transform, fieldOfView and the screen size.
using System;
using System.Collections.Generic;

namespace UnityEngine
{

    public class Camera : Behaviour
    {
        static readonly List<Camera> all = new List<Camera>();
        public Camera() { lock (all) all.Add(this); }

        static List<Camera> Live()
        {
            var r = new List<Camera>();
            lock (all)
            {
                all.RemoveAll(c => c == null);
                foreach (var c in all) if (c.isActiveAndEnabled) r.Add(c);
            }
            r.Sort((a, b) => a.depth.CompareTo(b.depth));
            return r;
        }
        public static Camera main { get { foreach (var c in Live()) if (c.gameObject.tag == "MainCamera") return c; return null; } }
        public static Camera current { get; internal set; }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture { get; set; }

        float? aspectSet;
        public float aspect { get { return aspectSet ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); } set { aspectSet = value; } }

        float TargetW { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        float TargetH { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public Rect pixelRect
        {
            get { var r = rect; return new Rect(r.x * TargetW, r.y * TargetH, r.width * TargetW, r.height * TargetH); }
            set { rect = new Rect(value.x / TargetW, value.y / TargetH, value.width / TargetW, value.height / TargetH); }
        }
        public int pixelWidth { get { return (int)Math.Round(pixelRect.width); } }
        public int pixelHeight { get { return (int)Math.Round(pixelRect.height); } }

        // Half-extent of the view at distance 1 (perspective) or the half-size (orthographic), y and x.
        float HalfY { get { return orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * Math.PI / 360.0); } }
        float HalfX { get { return HalfY * aspect; } }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float sx, sy;
            if (orthographic) { sx = l.x / HalfX; sy = l.y / HalfY; }
            else { float z = l.z == 0f ? 1e-6f : l.z; sx = l.x / (z * HalfX); sy = l.y / (z * HalfY); }
            return new Vector3((sx + 1f) / 2f, (sy + 1f) / 2f, l.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float sx = v.x * 2f - 1f, sy = v.y * 2f - 1f;
            Vector3 l = orthographic ? new Vector3(sx * HalfX, sy * HalfY, v.z) : new Vector3(sx * HalfX * v.z, sy * HalfY * v.z, v.z);
            return transform.position + transform.rotation * l;
        }
        public Vector3 ScreenToViewportPoint(Vector3 s) { var r = pixelRect; return new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z); }
        public Vector3 ViewportToScreenPoint(Vector3 v) { var r = pixelRect; return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z); }
        public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
        public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }
        public Ray ViewportPointToRay(Vector3 v)
        {
            var o = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            var d = orthographic ? transform.rotation * Vector3.forward : (o - transform.position);
            return new Ray(o, d.normalized);
        }
        public Ray ScreenPointToRay(Vector3 s) { return ViewportPointToRay(ScreenToViewportPoint(s)); }

        public void CopyFrom(Camera o)
        {
            fieldOfView = o.fieldOfView; nearClipPlane = o.nearClipPlane; farClipPlane = o.farClipPlane; orthographic = o.orthographic; orthographicSize = o.orthographicSize;
            depth = o.depth; rect = o.rect; targetTexture = o.targetTexture; aspectSet = o.aspectSet;
            // Unity's CopyFrom also copies settings such as clear flags and culling mask, and the
            // other camera's layer; this stub copies only the fields listed here and the pose.
            transform.position = o.transform.position; transform.rotation = o.transform.rotation;
        }
        /// <summary>
        /// Render does nothing in this stub, unlike Unity, which renders the camera's view into its
        /// target.
        /// </summary>
        public void Render() { }
    }
}
