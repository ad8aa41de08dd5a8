// Receives the world pose of a tracked marker.
using UnityEngine;

namespace BrisaLio {
    public interface MarkerListener {
        void onMarkerFound(Vector3 markerWorldPos, Quaternion markerWorldRot, float markerWorldScale);
    }
}
