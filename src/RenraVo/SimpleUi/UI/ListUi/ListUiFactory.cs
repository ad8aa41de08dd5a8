/*
 * Builds a recycling scroll list. createListUi wraps the item type V in a template and hands it,
 * with the data list and scroll rect, to PooledScrollRectLogic. It also gives the OnEnable and
 * OnDisable callbacks to a LifecycleListener on the scroll rect, and turns list refresh requests
 * into full rebuilds. On each scroll change the logic sets the content length to item size times
 * item count. A spacer stands in for the rows above the first live item, and only enough item
 * objects are kept for one and a half viewports plus one. A one-row shift recycles the object at
 * one end to the other end; any other change rebuilds every object.
 */
using System;
using System.Collections.Generic;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.UI.ListUi
{

    [Obsolete("Use ListUiFactoryV2 instead", true)]
    public class ListUiFactory
    {

        /// <summary>
        /// The wrapper built here is only a factory for fresh wrappers through newInstance. The
        /// three arguments of a refresh request are ignored, and every request forces a full
        /// rebuild.
        /// </summary>
        public static void createListUi<T, V>(SimpleUiScreen ui, SimpleUiFactory f, ScrollRect scrollRect, FilterableList<T> items) where V : ListUiItem<T>
        {
            UiItemWrapper<V, T> template = new UiItemWrapper<V, T>(ui, f);
            PooledScrollRectLogic<T, UiItemWrapper<V, T>> pool = new PooledScrollRectLogic<T, UiItemWrapper<V, T>>(scrollRect, items, template);

            items.addRefreshRequestListener((a, b, c) => pool.forceListRefresh(true));

            scrollRect.gameObject.aEx_GetOrAddComponent<LifecycleListener>().setup(
                () => pool.OnEnable(),
                () => pool.OnDisable());
        }

        /// <summary>
        /// The pool uses this contract. loadUiFor builds or rebinds the GameObject for a model, and
        /// getGameObject returns the object last built. DestroyGo drops that object, and
        /// newInstance returns an empty wrapper with the same screen and factory.
        /// </summary>
        private interface UiTemplate<T>
        {
            GameObject loadUiFor(T item);

            bool DestroyGo();

            UiTemplate<T> newInstance();

            GameObject getGameObject();
        }

        /// <summary>
        /// Holds one V instance and the GameObject it produced. V is created on the first load and
        /// kept across rebinds and destroys.
        /// </summary>
        private class UiItemWrapper<V, T> : UiTemplate<T> where V : ListUiItem<T>
        {
            internal SimpleUiFactory f;
            internal SimpleUiScreen ui;
            private GameObject gameObject;
            private V uiItem;

            public UiItemWrapper(SimpleUiScreen ui, SimpleUiFactory f)
            {
                this.ui = ui;
                this.f = f;
            }

            public GameObject getGameObject()
            {
                return this.gameObject;
            }

            public UiTemplate<T> newInstance()
            {
                return new UiItemWrapper<V, T>(this.ui, this.f);
            }

            public bool DestroyGo()
            {
                // The field is cleared so the next loadUiFor passes null to setupUi rather than
                // the destroyed object.
                bool b = this.gameObject.aEx_destroy();
                this.gameObject = null;
                return b;
            }

            public GameObject loadUiFor(T model)
            {
                if (this.uiItem == null)
                {
                    this.uiItem = newListUiItemInstance();
                }
                // setupUi receives the current object (null at first) and its return value
                // replaces it, so a reused wrapper rebinds its own object.
                this.gameObject = this.uiItem.setupUi(this.gameObject, this.ui, this.f, model);
                return this.gameObject;
            }

            private static V newListUiItemInstance()
            {
                // V needs a public parameterless constructor, or CreateInstance throws on the
                // first load.
                return (V) Activator.CreateInstance(typeof (V));
            }
        }

        // ReSharper disable once UnusedTypeParameter
        [Obsolete("Use PooledScrollRectV2 instead")]
        private class PooledScrollRectLogic<T, Y> where Y : UiTemplate<T>
        {
            private enum ScrollDirection
            {
                none,
                scrollingDown,
                scrollingUp
            }

            /// <summary>
            /// Starts at 9999 and only shrinks to the smallest measured item size. For example,
            /// with a 400-pixel viewport the first pass gets 600 / 9999 &lt; 1, so the fallback of
            /// 10 elements is used.
            /// </summary>
            private float elemSizeInPixels = 9999f;

            private readonly List<UiTemplate<T>> _activeElements = new List<UiTemplate<T>>();
            /// <summary>
            /// -1 means no pass has run yet, so the first pass always counts as a change.
            /// </summary>
            private int _lastCulledAbove = -1;
            private FilterableList<T> fullDataModelList;
            private LayoutElement _spacer;

            private UiTemplate<T> uiItemTemplate;
            private ScrollRect _scrollRect;
            private ScrollDirection lastScrollDirection;
            /// <summary>
            /// Gates ScrollMoved, so callbacks and deferred refreshes do nothing while disabled.
            /// </summary>
            private bool enabled;

            public PooledScrollRectLogic(ScrollRect _scrollRect, FilterableList<T> dataModelList, UiTemplate<T> uiItemTemplate)
            {
                this._scrollRect = _scrollRect;
                fullDataModelList = dataModelList;
                this.uiItemTemplate = uiItemTemplate;
            }

            /// <summary>
            /// The spacer is created once and survives disable and enable. The first refresh runs
            /// on the next update, not immediately.
            /// </summary>
            public void OnEnable()
            {
                if (_spacer == null)
                {
                    _spacer = SpawnSpacer();
                }

                _scrollRect.onValueChanged.AddListener(ScrollMoved);

                _scrollRect.gameObject.execOnNextUpdate(() => forceListRefresh());

                EventBus.AddEventListener(_scrollRect, ListUiFactoryV2.LIST_UI_FORCE_REFRESH, forceListRefresh);
                enabled = true;
            }

            public void OnDisable()
            {
                _scrollRect.onValueChanged.RemoveListener(ScrollMoved);
                // This removes every EventBus listener registered on the scroll rect, not only the
                // refresh listener added in OnEnable.
                EventBus.RemoveAllEventListeners(_scrollRect);
                enabled = false;
            }

            private void forceListRefresh()
            {
                forceListRefresh(false);
            }

            public void forceListRefresh(bool enforceFullRefresh)
            {
                // A refresh is a scroll pass with zero delta.
                ScrollMoved(Vector2.zero, enforceFullRefresh);
            }

            private void ScrollMoved(Vector2 delta)
            {
                ScrollMoved(delta, false);
            }

            private void ScrollMoved(Vector2 delta, bool enforceFullRefresh)
            {
                if (!enabled)
                {
                    return;
                }

                int dataCount = fullDataModelList.Count;
                float heightOfComplModelList = elemSizeInPixels*dataCount;
                AdjustContentSize(heightOfComplModelList);

                // "Height" here is the viewport length along the scroll axis: width for horizontal
                // lists.
                float viewportHeight = _scrollRect.vertical ? ((RectTransform) _scrollRect.transform).rect.height : ((RectTransform) _scrollRect.transform).rect.width;
                float viewportHeightWithOver = viewportHeight * 1.5f;
                float numElementsFittingInList = viewportHeightWithOver/ elemSizeInPixels;
                if (numElementsFittingInList < 1)
                {
                    numElementsFittingInList = 10;
                }

                int numElementsRequired = Mathf.CeilToInt(numElementsFittingInList);
                // The first visible index is the scroll fraction times the rows that can scroll
                // out, clamped to [0, dataCount - required - 1]. Example: 100 items, a 400-pixel
                // viewport and 90-pixel items give 600 / 90 = 6.67, so 7 rows are required. At
                // fraction 0.5 this gives floor(0.5 * 93) = 46, within [0, 92]. The spacer is then
                // 46 * 90 = 4140.
                int numElementsCulledAbove = Mathf.Clamp(Mathf.FloorToInt(GetScrollRectNormalizedPosition()*(dataCount - numElementsRequired)), 0, (int) Mathf.Clamp(dataCount - (numElementsRequired + 1), 0, (Mathf.Infinity)));

                AdjustSpacer(numElementsCulledAbove*elemSizeInPixels);

                // if we are in edit mode and the script does not run yet, so first time calc showed zero elements
                if (numElementsRequired == 0 && SystemHelper.isExecutingScriptInEditMode(true))
                {
                    numElementsRequired = 10;
                }

                // One row beyond the rounded-up count, never more than the data holds. An empty
                // list needs 0.
                int requiredElementsInList = Mathf.Min(numElementsRequired + 1, dataCount);

                // Nothing moved if the live count and the first index both match the previous
                // pass.
                bool indexHasChanged = !(_activeElements.Count == requiredElementsInList && _lastCulledAbove == numElementsCulledAbove);
                // chect if currently amount is different than required
                if (indexHasChanged || enforceFullRefresh)
                {
                    // completely recall it
                    if (_activeElements.Count != requiredElementsInList || enforceFullRefresh || Math.Abs(numElementsCulledAbove - _lastCulledAbove) > 1)
                    {
                        // A rebuild happens when the count changes, when it is forced, or when the
                        // index jumps by more than one. For example, 10 → 12 rebuilds, while 10 →
                        // 11 recycles a single object.
                        InitializeElements(requiredElementsInList, numElementsCulledAbove);
                    }
                    else
                    {
                        // Reached only when the first index moved by exactly one, and that
                        // one-step change gives the direction.
                        ScrollDirection scrollDirection = numElementsCulledAbove > _lastCulledAbove ? ScrollDirection.scrollingDown : ScrollDirection.scrollingUp;
                        onScrollEvent(scrollDirection, delta);
                        reuseUi(scrollDirection, numElementsCulledAbove);
                    }
                }
                else if (_scrollRect.velocity.y != 0)
                {
                    // The index is unchanged here, so the sign of the velocity and the delta only
                    // decide which scrolling callback fires. No elements move.
                    bool goingDown = (Math.Sign(_scrollRect.velocity.y) == Math.Sign(delta.y) && _scrollRect.velocity.y > 0 && !_scrollRect.isAtOrAboveTop());
                    bool goingUp = (Math.Sign(_scrollRect.velocity.y) != Math.Sign(delta.y) && _scrollRect.velocity.y < 0);

                    if (goingDown || goingUp)
                    {
                        ScrollDirection scrollDirection = goingDown ? ScrollDirection.scrollingDown : ScrollDirection.scrollingUp;
                        onScrollEvent(scrollDirection, delta);
                    }
                    else if (heightOfComplModelList < viewportHeightWithOver)
                    {
                        // When the whole list is shorter than 1.5 viewports, the sign of delta.y
                        // alone decides the direction.
                        ScrollDirection scrollDirection = delta.y < 0 ? ScrollDirection.scrollingDown : ScrollDirection.scrollingUp;
                        onScrollEvent(scrollDirection, delta);
                    }
                }
                // Stored after every enabled pass, including passes that changed nothing.
                _lastCulledAbove = numElementsCulledAbove;
            }

            /// <summary>
            /// A callback fires only when the direction differs from the last one reported, so
            /// repeated scrolling one way fires once.
            /// </summary>
            private void onScrollEvent(ScrollDirection newScrollDirection, Vector2 delta)
            {
                // ReSharper disable RedundantCheckBeforeAssignment
                if (newScrollDirection != lastScrollDirection)
                {
                    if (fullDataModelList.onNowScrollingDown != null && newScrollDirection == ScrollDirection.scrollingDown)
                    {
                        fullDataModelList.onNowScrollingDown.Invoke();
                    }

                    if (fullDataModelList.onNowScrollingUp != null && newScrollDirection == ScrollDirection.scrollingUp)
                    {
                        fullDataModelList.onNowScrollingUp.Invoke();
                    }

                    lastScrollDirection = newScrollDirection;
                }
                // ReSharper restore RedundantCheckBeforeAssignment
            }

            /// <summary>
            /// The content is sized to the estimated full length, so the scroll bar reflects every
            /// item, not only the live ones.
            /// </summary>
            private void AdjustContentSize(float heightOfComplModelList)
            {
                Vector2 sizeDelta = _scrollRect.content.sizeDelta;
                if (_scrollRect.vertical)
                {
                    sizeDelta.y = heightOfComplModelList;
                }
                else
                {
                    sizeDelta.x = heightOfComplModelList;
                }
                _scrollRect.content.sizeDelta = sizeDelta;
            }

            /// <summary>
            /// The spacer's minimum size on the scroll axis takes the place of the culled rows
            /// above the first live item. It is written only when the value changes.
            /// </summary>
            private void AdjustSpacer(float size)
            {
                if (_scrollRect.vertical)
                {
                    if (@size != _spacer.minHeight)
                    {
                        _spacer.minHeight = @size;
                    }
                }
                else
                {
                    if (@size != _spacer.minWidth)
                    {
                        _spacer.minWidth = @size;
                    }
                }
            }

            private float GetScrollRectNormalizedPosition()
            {
                // Vertical position is inverted because Unity reports 1 at the top. As a result, 0
                // means the start of the list on both axes.
                return Mathf.Clamp01(_scrollRect.vertical ? (1 - _scrollRect.verticalNormalizedPosition) : _scrollRect.horizontalNormalizedPosition);
            }

            private LayoutElement SpawnSpacer()
            {
                // 100 is only a placeholder; the first pass replaces it with the culled length.
                LayoutElement create = new GameObject("Spacer").AddComponent<LayoutElement>();
                if (_scrollRect.vertical)
                {
                    create.minHeight = 100;
                }
                else
                {
                    create.minWidth = 100;
                }
                create.transform.SetParent(_scrollRect.content.transform, false);
                return create;
            }

            /// <summary>
            /// Destroys all live objects, then binds fresh wrappers to indices
            /// numElementsCulledAbove onward. The loop stops at the required count or at the end of
            /// the data.
            /// </summary>
            private void InitializeElements(int requiredElementsInList, int numElementsCulledAbove)
            {
                for (int i = 0; i < _activeElements.Count; i++)
                {
                    bool destroyGo = _activeElements[i].DestroyGo();
                }
                _activeElements.Clear();

                int dataElementsAvailable = fullDataModelList.Count;
                for (int i = 0; (i < requiredElementsInList) && i + numElementsCulledAbove < dataElementsAvailable; i++)
                {
                    UiTemplate<T> instance = uiItemTemplate.newInstance();
                    int indexOfModelForTopPosition = i + numElementsCulledAbove;
                    T model = getModelAtPos(indexOfModelForTopPosition);

                    // bind all to the scrollrect
                    GameObject go = instance.loadUiFor(model);
                    _activeElements.Add(instance);
                    go.transform.SetParent(_scrollRect.content, false);
                    // Each item's size is read on the next update. Only a smaller value is kept,
                    // so the size estimate shrinks to the smallest item ever measured.
                    go.execOnNextUpdate(() =>
                    {
                        // remember the height of this
                        Rect rect = ((RectTransform) go.transform).rect;
                        float height = _scrollRect.vertical ? rect.height : rect.width;
                        if (height < elemSizeInPixels)
                        {
                            elemSizeInPixels = height;
                        }
                    });
                }
            }

            /// <summary>
            /// Down: the first wrapper is rebound to the new last index and moved to the end.
            /// Example: offset 11 with 8 live items binds index 18. Up: the last wrapper is rebound
            /// to index offset and moved to the front. Always returns true.
            /// </summary>
            private bool reuseUi(ScrollDirection scrollDirection, int offset)
            {
                if (scrollDirection == ScrollDirection.scrollingDown)
                {
                    // remove the first and put it last
                    UiTemplate<T> first = _activeElements[0];

                    int indexOfModelForBottomPosition = offset + _activeElements.Count - 1;
                    T model = getModelAtPos(indexOfModelForBottomPosition);
                    GameObject loadUiRequest = first.loadUiFor(model);
                    _activeElements.RemoveAt(0);
                    _activeElements.Add(first);

                    // Placed as the sibling right after the previous last item, so the order of
                    // the children matches the order of the list.
                    loadUiRequest.transform.SetSiblingIndex(_activeElements[_activeElements.Count - 2].getGameObject().transform.GetSiblingIndex() + 1);
                }
                else
                {
                    // remove the last and push it first
                    UiTemplate<T> last = _activeElements[_activeElements.Count - 1];

                    T model = getModelAtPos(offset);
                    GameObject loadUiRequest = last.loadUiFor(model);
                    _activeElements.RemoveAt(_activeElements.Count - 1);
                    _activeElements.Insert(0, last);

                    // Takes the old first item's sibling index, which pushes that item and
                    // everything after it down by one.
                    loadUiRequest.transform.SetSiblingIndex(_activeElements[1].getGameObject().transform.GetSiblingIndex());

                }

                return true;
            }

            private T getModelAtPos(int indexOfModelForNewTopPosition)
            {
                if (!fullDataModelList.isInRange(indexOfModelForNewTopPosition))
                {
                    // An index outside the data throws a plain Exception that names the index.
                    throw new Exception("indexOfModelForNewTopPosition=" + indexOfModelForNewTopPosition);
                }
                T model = fullDataModelList.@get(indexOfModelForNewTopPosition);
                return model;
            }
        }
    }
}
