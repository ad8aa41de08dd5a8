using UnityEngine;

namespace GalroLia {
    // Keeps the device location service running while it is enabled.
    public class GpsLocationListener : MonoBehaviour {
        public static GpsLocationListener instance(bool createIfNull = true) {
            return Singleton.instance<GpsLocationListener>(createIfNull);
        }

        void OnEnable() {
            Input.location.Start();
        }

        void OnDisable() {
            Input.location.Stop();
        }
    }
}
