/*
 * Tells a click from a long press using pointer down and up events plus a per-frame check. Down
 * records the position and time. Update fires onLongPressStart once after the press lasts longer
 * than minLongPressDurationInS while the pointer stays within maxClickPosDelta (in dp). Up fires
 * onLongPressEnd if a long press began, or onClick if released within that distance. A press that
 * moves too far produces neither.
 */
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class PointerEventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public float minLongPressDurationInS = 1f;

    public UnityEvent onLongPressStart = new UnityEvent();
    public UnityEvent onLongPressEnd = new UnityEvent();
    public UnityEvent onClick = new UnityEvent();

    public float maxClickPosDelta = 3f;

    private bool isPointerDown;
    private bool longPressTriggered;

    private float timePressStarted;

    private Vector2 pointerDownPos;

    void Update()
    {
        if (isPointerDown && !longPressTriggered)
        {
            // During the press, position is read from Input.mousePosition, while down and up use
            // the event positions. For example, with the default 1 s, a press at t=2.0 that is
            // still held at t=3.05 within 3 dp fires the long press.
            float distance = Vector2.Distance(pointerDownPos, Input.mousePosition);

            if (Time.time - timePressStarted > minLongPressDurationInS
                && distance.PixelToDp() < maxClickPosDelta)
            {
                longPressTriggered = true;
                onLongPressStart.Invoke();
            }
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        pointerDownPos = eventData.position;

        timePressStarted = Time.time;

        isPointerDown = true;
        // Reset on every press so each press can fire at most one long press.
        longPressTriggered = false;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!longPressTriggered)
        {
            float distance = Vector2.Distance(pointerDownPos, eventData.position);

            if (distance.PixelToDp() < maxClickPosDelta)
            {
                onClick.Invoke();
            }
        } else {
            onLongPressEnd.Invoke();
        }

        isPointerDown = false;
    }
}
