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
            // Sets localRotation but world position, so the two agree only when the object has no
            // rotated parent.
            transform.localRotation = markerWorldRot;
            Vector3 localScale = transform.localScale;
            localScale.x = markerWorldScale;
            localScale.y = markerWorldScale;
            localScale.z = markerWorldScale;
            transform.localScale = localScale;
        }
            
    }
}
