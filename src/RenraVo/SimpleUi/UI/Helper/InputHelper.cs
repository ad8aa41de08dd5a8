using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RenraVo.SimpleUi.Util
{
    // Finds and clicks UI and scene objects at a screen position through the EventSystem.
    public class InputHelper
    {
        // Returns the EventSystem, creating one with a standalone input module if the scene has
        // none; without it no pointer input reaches the UI.
        public static EventSystem getOrAddEventSystem()
        {
            var es = EventSystem.current;
            if (es == null)
            {
                es = Object.FindObjectOfType<EventSystem>();
            }
            if (es == null)
            {
                var go = new GameObject("EventSystem");
                Object.DontDestroyOnLoad(go);
                es = go.AddComponent<EventSystem>();
                go.AddComponent<StandaloneInputModule>();
            }
            return es;
        }

        // The topmost object at screenPos that reacts to clicks, or null.
        public GameObject getClickableObjectAt(Vector2 screenPos)
        {
            foreach (var hit in raycast(screenPos))
            {
                var clickable = findHandler<IPointerClickHandler>(hit.gameObject);
                if (clickable != null)
                {
                    return clickable;
                }
            }
            return null;
        }

        // Sends pointer down, up and click to the topmost clickable object at screenPos.
        public bool simulateClick(Vector2 screenPos)
        {
            foreach (var hit in raycast(screenPos))
            {
                var target = findHandler<IPointerClickHandler>(hit.gameObject);
                if (target == null)
                {
                    continue;
                }
                var ped = new PointerEventData(getOrAddEventSystem()) { position = screenPos, pointerEnter = target };
                foreach (var h in target.GetComponents<IPointerDownHandler>()) h.OnPointerDown(ped);
                foreach (var h in target.GetComponents<IPointerUpHandler>()) h.OnPointerUp(ped);
                foreach (var h in target.GetComponents<IPointerClickHandler>()) h.OnPointerClick(ped);
                return true;
            }
            return false;
        }

        private static List<RaycastResult> raycast(Vector2 screenPos)
        {
            var results = new List<RaycastResult>();
            var es = getOrAddEventSystem();
            es.RaycastAll(new PointerEventData(es) { position = screenPos }, results);
            return results;
        }

        private static GameObject findHandler<T>(GameObject go) where T : class
        {
            for (var t = go.transform; t != null; t = t.parent)
            {
                if (t.GetComponent<T>() != null)
                {
                    return t.gameObject;
                }
            }
            return null;
        }
    }
}
