using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.Controls {
    // A ScrollRect that tells the app when the user starts and stops dragging it, so other drag
    // gestures can pause meanwhile.
    public class ScrollRectV2 : ScrollRect {
        public const string EVENT_SCROLL_START = "ScrollRectV2 scroll start";
        public const string EVENT_SCROLL_END = "ScrollRectV2 scroll end";

        public override void OnBeginDrag(PointerEventData eventData) {
            base.OnBeginDrag(eventData);
            EventBus.Broadcast(EVENT_SCROLL_START);
        }

        public override void OnEndDrag(PointerEventData eventData) {
            base.OnEndDrag(eventData);
            EventBus.Broadcast(EVENT_SCROLL_END);
        }
    }
}
