using System;
using UnityEngine;

namespace RenraVo.SimpleUi.Controls
{
    /// <summary>
    /// Calls onSizeChange whenever the size of this object's rect changes.
    /// </summary>
    public class RectSizeListener : MonoBehaviour
    {
        public Action onSizeChange;
        private Vector2 lastSize;

        void LateUpdate()
        {
            var size = ((RectTransform) transform).rect.size;
            if (size != lastSize)
            {
                lastSize = size;
                if (onSizeChange != null)
                {
                    onSizeChange();
                }
            }
        }
    }
}
