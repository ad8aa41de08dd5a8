/*
 * lastSize starts at zero, so the first frame with a non-zero rect counts as a change, while a
 * rect that stays at zero size never calls back. The component must sit on an object with a
 * RectTransform.
 */
using System;
using UnityEngine;

namespace RenraVo.SimpleUi.Controls
{
    // Calls onSizeChange whenever the size of this object's rect changes.
    public class RectSizeListener : MonoBehaviour
    {
        public Action onSizeChange;
        private Vector2 lastSize;

        void LateUpdate()
        {
            var size = ((RectTransform) transform).rect.size;
            if (size != lastSize)
            {
                // Updated even with no listener set, so a listener added later is not told about
                // earlier changes.
                lastSize = size;
                if (onSizeChange != null)
                {
                    onSizeChange();
                }
            }
        }
    }
}
