/*
 * Moves the object along z while exactly two fingers touch, by TouchHelper's pinch delta for the
 * frame times zMoveSpeed; with 0.01, a pinch delta of 50 moves z by 0.5.
 */
using RenraVo.SimpleUi;
using UnityEngine;

namespace ObteTia.TouchGestures
{
    public class MoveOnZViaPinch : MonoBehaviour
    {
        public float zMoveSpeed = 0.01f;

        public void Update()
        {
            if (Input.touchCount == 2)
            {
                var delta = TouchHelper.getCurrentPinchDelta();
                var pos = transform.position;
                pos.z += delta * zMoveSpeed;
                transform.position = pos;
            }
        }
    }
}
