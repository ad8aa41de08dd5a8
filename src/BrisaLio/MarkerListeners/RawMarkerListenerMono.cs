using UnityEngine;

namespace BrisaLio.MarkerListeners
{
    /// <summary>
    /// Applies the pose directly with no smoothing. The scale is made uniform on all three axes.
    /// </summary>
    public class RawMarkerListenerMono : MonoBehaviour, BrisaLio.MarkerListener
    {

        public void onMarkerFound(Vector3 markerWorldPos, Quaternion markerWorldRot, float markerWorldScale)
        {

            transform.position = markerWorldPos;
            // Sets world rotation and world position, so the two agree even when the object has a
            // rotated parent.
            transform.rotation = markerWorldRot;
            Vector3 localScale = transform.localScale;
            localScale.x = markerWorldScale;
            localScale.y = markerWorldScale;
            localScale.z = markerWorldScale;
            transform.localScale = localScale;
        }
            
    }
}
