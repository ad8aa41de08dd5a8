using UnityEngine;
using UnityEngine.Assertions;

namespace Tests
{
    /// <summary>
    /// Logs Awake and OnEnable. Awake flips a static flag shared by all instances and an instance
    /// flag that each component has its own copy of.
    /// </summary>
    [ExecuteInEditMode]
    public class StaticFieldTests : MonoBehaviour {

        private static bool static_a = false;
        private bool b;

        public void Awake()
        {
            Log.e("Awake");
            static_a = !static_a;
            b = !b;
        }

        public void OnEnable()
        {
            Log.e("OnEnable");
        }
    }
}
