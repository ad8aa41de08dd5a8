// Stand-in for the Unity engine: LayerMask over the built-in layer names.
namespace UnityEngine
{
    public struct LayerMask
    {
        /// <summary>
        /// Only the six built-in layers are known here; unlike Unity, names set in the project's
        /// tag and layer settings never resolve, so NameToLayer gives -1 for them and GetMask
        /// leaves them out.
        /// </summary>
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask m) => m.m_Mask;
        public static implicit operator LayerMask(int i) => new LayerMask { m_Mask = i };
        public static string LayerToName(int layer) => layer >= 0 && layer < names.Length ? names[layer] ?? "" : "";
        public static int NameToLayer(string name)
        {
            for (int i = 0; i < names.Length; i++) if (names[i] != null && names[i] == name) return i;
            return -1;
        }
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }
}
