/*
 * Turns a long press into z dragging. When the long-press command reports a press, it turns the
 * one-finger z dragger on and the xy dragger off and vibrates the device; when the press ends, it
 * switches both back. RequireComponent makes all three components exist on the object, so the
 * GetComponent calls inside the listeners find them.
 */
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Commands;
using UnityEngine;

namespace ObteTia.TouchGestures
{
    [RequireComponent(typeof(OnLongPressCommand))]
    [RequireComponent(typeof(OneFingerDragOnZ))]
    [RequireComponent(typeof(DragableObjectNewEventSystem))]
    class LongPressOnFingerSwitcher:MonoBehaviour
    {
        public void OnEnable()
        {
            GetComponent<OnLongPressCommand>().longPressEvents.AddListener(
            () =>
            {
                Debug.LogError("Long press started");
                GetComponent<OneFingerDragOnZ>().enabled = true;
                GetComponent<DragableObjectNewEventSystem>().enabled = false;
                CommandDeviceVibrate.vibrateOnce();
            }
                );

            GetComponent<OnLongPressCommand>().longPressEndedEvents.AddListener(
                () =>
                {
                    Debug.LogError("Long press ended");
                    GetComponent<OneFingerDragOnZ>().enabled = false;
                    GetComponent<DragableObjectNewEventSystem>().enabled = true;
                }
                );
        }
    }
}
