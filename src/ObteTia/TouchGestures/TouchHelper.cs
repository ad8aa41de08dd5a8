/*
 * Static helpers that read Unity touch data and reduce it to single numbers. They give the pinch
 * change between two touches, a per-touch magnitude change, and a +1/-1 sign for whether a finger
 * moves toward a given point. The index-based overloads are marked obsolete and forward to the
 * Touch-based ones.
 */
using System;
using UnityEngine;

namespace ObteTia.TouchGestures {
  public static class TouchHelper {
    public static float getCurrentPinchDelta() {
      /* https://unity3d.com/de/learn/tutorials/topics/mobile-touch/pinch-zoom */
      // Store both touches.
      Touch touchZero = Input.GetTouch(0);
      // Callers must make sure touchCount is at least 2 before calling.
      Touch touchOne = Input.GetTouch(1);

      // Find the position in the previous frame of each touch.
      Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
      Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

      // Find the magnitude of the vector (the distance) between the touches in each frame.
      float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
      float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

      // Find the difference in the distances between each frame.
      float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;
      // Positive when the fingers moved together, negative when they moved apart. A previous
      // distance of 100 and a current one of 80 gives 20.
      return deltaMagnitudeDiff;
    }

    [Obsolete("Use getCurrentDragDelta(Touch touch) instead")]
    public static float getCurrentDragDelta(int fingerIndex = 0) {
      return getCurrentDragDelta(Input.GetTouch(fingerIndex));
    }

    public static float getCurrentDragDelta(Touch touch) {
      // Difference of the distances from the screen origin, previous minus current. A touch now at
      // (110,0) that moved by (10,0) gives 100 - 110 = -10.
      return (touch.position - touch.deltaPosition).magnitude - touch.position.magnitude;
    }

    [Obsolete("Use getFingerIsMovingTowardsCenterDirection(Vector2 centerPos, Touch finger) instead")]
    public static int getFingerIsMovingTowardsCenterDirection(Vector2 centerPos, int fingerId) {
      Touch finger = Input.GetTouch(fingerId);
      return getFingerIsMovingTowardsCenterDirection(centerPos, finger);
    }

    public static int getFingerIsMovingTowardsCenterDirection(Vector2 centerPos, Touch finger) {
      return getFingerIsMovingTowardsCenterDirection(centerPos, finger.position, finger.deltaPosition);
    }

    private static int getFingerIsMovingTowardsCenterDirection(Vector2 centerPos, Vector2 fingerPos2d, Vector2 movementDelta) {
      var towardsFingerDir = centerPos - fingerPos2d;
      var angle = towardsFingerDir.AngleTo(movementDelta);
      // Negative angles are shifted up by 360, so one range test covers both sides.
      if (angle < 0) {
        angle += 360;
      }
      // Only angles strictly inside ±90° of the centre direction count as toward it. Boundary
      // values such as exactly 0 or 90 give -1.
      var rotatingTowardsCenter = (0 < angle && angle < 90) || (270 < angle && angle < 360);
      var moveTowardsCenterDirection = rotatingTowardsCenter ? 1 : -1;
      return moveTowardsCenterDirection;
    }
  }
}
