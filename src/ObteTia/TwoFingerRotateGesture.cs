/*
 * While exactly two touches are both moving, compares the vector between them in the previous and
 * current frame. If the unsigned angle exceeds minRotateAngle, it raises OnRotate with that angle
 * and then one of the two direction events. OnEnable creates any event left unassigned, so the
 * Invoke calls always have a target.
 */
using UnityEngine;

namespace ObteTia
{
  public class TwoFingerRotateGesture : MonoBehaviour
  {

    [Range(0.01f, 179.99f)]
    [Tooltip("Minimal angle to be classified as rotate gesture")]
    public float minRotateAngle = 0.05f;

    // Event callback declared, can bind to the other scripts as well
    public UnityEventFloat OnRotate;
    public UnityEventFloat OnRotateClockwise;
    public UnityEventFloat OnRotateCounterClockwise;

    private Vector2 touchLastPos;
    private Vector2 touchCurrentPos;

    private float angle;


    public static TwoFingerRotateGesture instance(bool createIfNull) {
      return Singleton.instance<TwoFingerRotateGesture>(createIfNull);
    }

    void OnEnable()
    {
      if (OnRotate == null) OnRotate = new UnityEventFloat();
      if (OnRotateClockwise == null) OnRotateClockwise = new UnityEventFloat();
      if (OnRotateCounterClockwise == null) OnRotateCounterClockwise = new UnityEventFloat();
    }

    void Update()
    {
      // Detect two fingers on touch screen, recognize rotate gesture
      if (Input.touchCount == 2)
      {
        detectTwoFingerRotateGesture(Input.GetTouch(0), Input.GetTouch(1));
      }
    }
    public void detectTwoFingerRotateGesture(Touch t1, Touch t2)
    {
      // If the touches are not both moving, return
      if(t1.phase != TouchPhase.Moved || t2.phase != TouchPhase.Moved) {
        return;
      }

      // Touch positions combination on both axis
      touchCurrentPos = t1.position - t2.position;
      touchLastPos = (t1.position - t1.deltaPosition) - (t2.position - t2.deltaPosition);

      // Vector2.Angle is unsigned, from 0 to 180 degrees, so the direction is taken separately
      // from the cross product.
      angle = Vector2.Angle(touchLastPos, touchCurrentPos);
      if (angle > minRotateAngle)
      {
        Debug.Log("Rotate");

        if (OnRotate != null) OnRotate.Invoke(angle);

        // The Vector2 values widen to Vector3 with z set to 0, so the z of the cross product is
        // the 2D cross of current and last. A positive value selects the clockwise event.
        if (Vector3.Cross(touchCurrentPos, touchLastPos).z > 0)
        {
          Debug.Log("Clockwise");
          if (OnRotateClockwise != null) OnRotateClockwise.Invoke(angle);
        } else
        {
          Debug.Log("Counter clockwise");
          if (OnRotateCounterClockwise != null) OnRotateCounterClockwise.Invoke(angle);
        }

      }
        
    }
  }
}
