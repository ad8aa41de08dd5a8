// Stand-in for MaterialUI 0.2.61 components that src adds: plain settings holders, no ripple drawing.
using UnityEngine;

namespace MaterialUI
{
    public class RippleConfig : MonoBehaviour
    {
        public bool toggleMask = true;
    }

    public class InputFieldConfig : MonoBehaviour { }
}
