using System;
using UnityEngine;

namespace ObteTia
{
  /// <summary>
  /// Also raises pinch and spread events, which getCurrentPinchDelta does not.
  /// </summary>
  [Obsolete("Use TouchHelper.getCurrentPinchDelta() instead")]
  public class TwoFingerPinchSpreadGesture : MonoBehaviour
  {
    [Tooltip("Minimal position distance to be classified as pinch or spread gesture")]
    public float minPinchSpreadLength = 5.0f;

    // Event callback declared, can bind to the other scripts as well
    public UnityEventFloat OnPinchSpread;
    public UnityEventFloat OnSpread;
    public UnityEventFloat OnPinch;

    private Vector2 touchLastPos;
    private Vector2 touchCurrentPos;
    private float touchPosDelta;

    public static TwoFingerPinchSpreadGesture instance(bool createIfNull) {
      return Singleton.instance<TwoFingerPinchSpreadGesture>(createIfNull);
    }

    void OnEnable()
    {
      // Inspector-assigned events are kept; code-created instances only prevent null calls.
      if (OnPinchSpread == null) OnPinchSpread = new UnityEventFloat();
      if (OnSpread == null) OnSpread = new UnityEventFloat();
      if (OnPinch == null) OnPinch = new UnityEventFloat();
    }

    void Update()
    {
      // Detect two fingers on touch screen, recognize pinch or spread gesture
      if (Input.touchCount == 2)
      {
        // Only exactly two touches are looked at; a third finger pauses detection.
        detectTwoFingerPinchSpreadGesture(Input.GetTouch(0), Input.GetTouch(1));
      }
    }

    public void detectTwoFingerPinchSpreadGesture(Touch t1, Touch t2)
    {
      // If the touches are not both moving, return
      if(t1.phase != TouchPhase.Moved || t2.phase != TouchPhase.Moved) {
        return;
      }
      // Touch positions combination on both axis
      touchCurrentPos = t1.position - t2.position;
      // Finger separation in the previous frame, rebuilt from each touch's delta.
      touchLastPos = (t1.position - t1.deltaPosition) - (t2.position - t2.deltaPosition);

      // Get the length distance between the touches in last and current frame
      // Get the difference between the above calculated
      touchPosDelta = touchCurrentPos.magnitude - touchLastPos.magnitude;

      // Classify the detected gesture as pinch or spread and trigger callbacks
      if (Mathf.Abs(touchPosDelta) > minPinchSpreadLength)
      {
        if (OnPinchSpread != null) OnPinchSpread.Invoke(touchPosDelta);

        if (touchPosDelta > 0)
          OnSpread.InvokeIfNotNull(touchPosDelta);
        else
          OnPinch.Invoke(touchPosDelta);
      }

    }

  }
}
