using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.UI.ListUi
{
    // A vertical scroll view that keeps rows only for the items in and around the visible area and
    // fills pooled rows with other items as the user scrolls. A spacer above the rows stands in for
    // the items scrolled past.
    public class PooledScrollRectV2 : ScrollRect
    {
        // (index, pooled row or null) to the filled row; null when there is no item at index.
        public Func<int, GameObject, GameObject> getListItemCallback;
        // Number of items; when null, rows are filled until the callback returns null.
        public Func<int> getItemCount;
        public Action onNowScrollingDown;
        public Action onNowScrollingUp;
        // Rows kept when the view has no size yet.
        public int rowsWhenSizeUnknown = 20;

        private readonly List<GameObject> rows = new List<GameObject>();
        private LayoutElement spacer;
        private float rowSize;
        private int firstIndex = -1;
        private int shownCount = -1;
        private bool dirty = true;
        private float lastContentY;
        private int lastDirection;

        // Refills all rows after the items changed. oldToNewIndex maps old positions to new ones
        // (-1 for removed items); pos 0 scrolls back to the start.
        public void refreshListUi(Dictionary<int, int> oldToNewIndex, int pos)
        {
            if (pos == 0 && content != null)
            {
                var p = content.anchoredPosition;
                p.y = 0;
                content.anchoredPosition = p;
            }
            dirty = true;
            // Rows of a list behind another screen are filled when it shows again (LateUpdate).
            if (isActiveAndEnabled) updateRows();
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
            if (content == null)
            {
                return;
            }
            float y = content.anchoredPosition.y;
            int dir = y > lastContentY + 0.5f ? 1 : y < lastContentY - 0.5f ? -1 : 0;
            lastContentY = y;
            if (dir != 0 && dir != lastDirection)
            {
                lastDirection = dir;
                var listener = dir > 0 ? onNowScrollingDown : onNowScrollingUp;
                if (listener != null)
                {
                    listener();
                }
            }
            updateRows();
        }

        private void updateRows()
        {
            if (getListItemCallback == null || content == null)
            {
                return;
            }
            int count = getItemCount != null ? getItemCount() : int.MaxValue;
            var layout = content.GetComponent<VerticalLayoutGroup>();
            float stride = (rowSize > 0 ? rowSize : 48) + (layout != null ? layout.spacing : 0);
            float viewHeight = viewRect.rect.height;
            int wanted = viewHeight > 1 ? Mathf.CeilToInt(viewHeight * 1.5f / stride) + 1 : rowsWhenSizeUnknown;
            wanted = Mathf.Min(wanted, count);
            int first = Mathf.Clamp(Mathf.FloorToInt(content.anchoredPosition.y / stride), 0, Mathf.Max(0, count - wanted));
            if (!dirty && first == firstIndex && wanted == shownCount)
            {
                return;
            }
            dirty = false;
            firstIndex = first;
            shownCount = wanted;

            if (spacer == null)
            {
                var spacerGo = new GameObject("Spacer");
                spacerGo.AddComponent<RectTransform>();
                spacer = spacerGo.AddComponent<LayoutElement>();
                spacerGo.transform.SetParent(content, false);
            }
            spacer.transform.SetSiblingIndex(0);
            spacer.minHeight = spacer.preferredHeight = first * stride;

            int shown = 0;
            for (int i = 0; i < Mathf.Max(wanted, rows.Count); i++)
            {
                GameObject pooled = i < rows.Count ? rows[i] : null;
                GameObject row = i < wanted ? getListItemCallback(first + i, pooled) : null;
                if (row == null)
                {
                    if (pooled != null)
                    {
                        pooled.SetActive(false);
                    }
                    continue;
                }
                if (i < rows.Count)
                {
                    rows[i] = row;
                }
                else
                {
                    rows.Add(row);
                }
                if (row.transform.parent != content)
                {
                    row.transform.SetParent(content, false);
                }
                row.SetActive(true);
                row.transform.SetSiblingIndex(i + 1);
                shown++;
                if (rowSize <= 0)
                {
                    measureRow(row);
                }
            }
            // Without a count, the list ends at the first missing item.
            if (count == int.MaxValue)
            {
                count = first + shown;
            }
            var size = content.sizeDelta;
            size.y = count * stride;
            content.sizeDelta = size;
        }

        private void measureRow(GameObject row)
        {
            var le = row.GetComponent<LayoutElement>();
            float h = le != null && le.preferredHeight > 0 ? le.preferredHeight : ((RectTransform) row.transform).rect.height;
            if (h > 1)
            {
                rowSize = h;
                dirty = true;
            }
        }
    }
}
