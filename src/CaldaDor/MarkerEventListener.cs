/*
 * Registers one slide's marker with the OdometryTracker singleton and builds the chain of
 * listeners that receives marker pose updates. setup stores the slide and the first-found
 * callback, then loadMarker picks a tracker call by the slide's markerType string. It passes that
 * call a pose callback from getMarkerFoundCallback and onMarkerAdded, which records the ID the
 * tracker reports. markerId acts as the registration flag: OnDisable resets it to -1 and OnEnable
 * registers the stored slide again, which only happens once setup has set slide.
 */
using System;
using BrisaLio;
using BrisaLio.MarkerListeners;
using UnityEngine;

namespace CaldaDor
{
    public class MarkerEventListener : MonoBehaviour
    {
        private Slide slide;
        /// <summary>
        /// -1 means no marker ID has been recorded; loadMarker refuses to register while any other
        /// value is held.
        /// </summary>
        private int markerId = -1;
        private Action markerFoundFirstTimeCallback;
        /// <summary>
        /// Selects the wrapper in getMarkerFoundCallback: 0 uses the waiting listener directly, 1
        /// wraps it in AvgMarkerListener, 2 (the default) in MedianMarkerListener. Any other value
        /// logs an error and yields a null callback.
        /// </summary>
        public int bufferingMode = 2;

        public MarkerEventListener setup(Slide slide, Action markerFoundFirstTimeCallback)
        {
            this.slide = slide;
            this.markerFoundFirstTimeCallback = markerFoundFirstTimeCallback;
            loadMarker(slide);
            return this;
        }

        public Action<Vector3, Quaternion, float> getMarkerFoundCallback()
        {
            SmoothMarkerListenerMono smoothMarkerListener = gameObject.GetOrAddComponent<SmoothMarkerListenerMono>();
            WaitingForMarkerFoundListenerMono blockingMarkerFoundListenerMono = gameObject.GetOrAddComponent<WaitingForMarkerFoundListenerMono>();
            // The waiting listener forwards to the smooth listener through redirectChild. Every
            // buffering mode ends at this same pair of components on this GameObject.
            blockingMarkerFoundListenerMono.redirectChild = smoothMarkerListener;
            blockingMarkerFoundListenerMono.markerFoundFirstTimeCallback = markerFoundFirstTimeCallback;
            switch (bufferingMode)
            {
                case 0:
                    return blockingMarkerFoundListenerMono.onMarkerFound;
                case 1:
                    var avgListener = new AvgMarkerListener(blockingMarkerFoundListenerMono);
                    return avgListener.onMarkerFound;
                case 2:
                    MedianMarkerListener medianMarkerListener = new MedianMarkerListener(blockingMarkerFoundListenerMono);
                    return medianMarkerListener.onMarkerFound;
                default:
                    UnityEngine.Debug.LogError("bufferingMode was not set correclty, bufferingMode=" + bufferingMode);
                    break;
            }
            return null;
        }

        public void onMarkerAdded(int markerId)
        {
            this.markerId = markerId;
            UnityEngine.Debug.Log("Marker added with ID: " + markerId);
        }

        public void OnEnable()
        {
            if (slide != null)
            {
                loadMarker(slide);
            }
        }

        /// <summary>
        /// Returns false without calling the tracker when an ID is already recorded, or when
        /// markerType is neither "TYPE_2D" nor "TYPE_3D". Otherwise it returns the tracker call's
        /// result.
        /// </summary>
        private bool loadMarker(Slide slide)
        {
            if (markerId != -1)
            {
                UnityEngine.Debug.LogError("Marker for slide " + slide + " already set:");
                UnityEngine.Debug.LogError("this.slide: " + this.slide);
                UnityEngine.Debug.LogError("markerId: " + markerId);
                return false;
            }
            this.slide = slide;
            OdometryTracker tracker = OdometryTracker.instance();
            switch (slide.markerType)
            {
                case "TYPE_2D":
                    return tracker.set2dMarker(slide.markerPathAbsolute, slide.markerWidth, slide.markerHeight, getMarkerFoundCallback(), onMarkerAdded);
                case "TYPE_3D":
                    return tracker.setCloudMarker(slide.markerPathAbsolute, getMarkerFoundCallback(), onMarkerAdded);
                default:
                    UnityEngine.Debug.LogError("unknown slide.markerType: " + slide.markerType);
                    return false;
            }
        }

        /// <summary>
        /// Clearing the ID lets the next OnEnable pass the check in loadMarker and register the
        /// slide again.
        /// </summary>
        public void OnDisable()
        {
            markerId = -1;
        }

    }
}
