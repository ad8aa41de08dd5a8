/*
 * Connects a FilterableList to a PooledScrollRectV2 through callbacks: the scroll rect asks for
 * the item count and for a bound GameObject per index. Pooled objects are rebound through the V
 * instance that first created them. On a refresh request, old item positions are mapped to new
 * ones by Equals (-1 for removed items), and the map and position are passed to refreshListUi. A
 * LIST_UI_FORCE_REFRESH event on the scroll rect calls refreshList on the list.
 */
using System;
using System.Collections.Generic;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.UI.ListUi
{
    public class ListUiFactoryV2
    {
        public const string LIST_UI_FORCE_REFRESH = "listUiForceRefresh";

        [Obsolete("Should only be used for testing")]
        public static void createListUi<T, V>(SimpleUiScreen ui, SimpleUiFactory f, GameObject scrollContainer, FilterableList<T> items) where V : ListUiItem<T>
        {
            PooledScrollRectV2 list = scrollContainer.aEx_GetOrAddComponent<PooledScrollRectV2>();

            // A stretched vertical panel becomes the content, and the container itself serves as
            // the viewport.
            GameObject content = scrollContainer.aEx_addChild(f.newVerticalPanel(-1));
            f.initTransformStretchStretch(content);

            list.vertical = true;
            list.horizontal = false;
            list.viewport = scrollContainer.aEx_GetOrAddComponent<RectTransform>();
            list.content = content.aEx_GetOrAddComponent<RectTransform>();

            setupListLogic<T, V>(ui, f, list, items);
        }

        public static void createListUi<T, V>(SimpleUiScreen ui, SimpleUiFactory f, PooledScrollRectV2 scrollRect, FilterableList<T> items) where V : ListUiItem<T>
        {
            setupListLogic<T, V>(ui, f, scrollRect, items);
        }

        private static void setupListLogic<T, V>(SimpleUiScreen ui, SimpleUiFactory f, PooledScrollRectV2 list, FilterableList<T> items) where V : ListUiItem<T>
        {
            // Maps each created GameObject to its V. Entries are added once per new object and
            // never removed here.
            Dictionary<GameObject, V> itemWrappers = new Dictionary<GameObject, V>();

            // methods for recyling items
            list.getListItemCallback = (index, pooledObject) =>
            {
                if (!items.isInRange(index))
                {
                    // An index outside the data gets null instead of an object.
                    return null;
                }
                T item = items.get(index);

                V itemWrapper;
                if (pooledObject == null)
                {
                    itemWrapper = newListUiItemInstance<V, T>();
                    pooledObject = itemWrapper.setupUi(null, ui, f, item);
                    // The key is the object returned by setupUi. A pooled object passed back later
                    // must be that same object, or the lookup below throws KeyNotFoundException.
                    itemWrappers.Add(pooledObject, itemWrapper);
                }
                else
                {
                    itemWrapper = itemWrappers[pooledObject];
                    pooledObject = itemWrapper.setupUi(pooledObject, ui, f, item);
                }

                return pooledObject;
            };

            list.getItemCount = () => items.Count;
            list.onNowScrollingDown = () => items.onNowScrollingDown.InvokeIfNotNull();
            list.onNowScrollingUp = () => items.onNowScrollingUp.InvokeIfNotNull();

            // add event handling
            items.addRefreshRequestListener((oldList, newList, pos) =>
            {
                // prevent issues when ui is already destroyed
                if (list == null || list.gameObject == null)
                {
                    return;
                }

                // Each old index maps to the first equal new index, or -1. Example: old [A,B,C],
                // new [C,A] gives {0:1, 1:-1, 2:0}. Duplicates in the old list all map to the same
                // first match. A null or empty old list gives an empty map.
                Dictionary<int, int> oldPositionNewPositionMap = new Dictionary<int, int>();
                //Fill bindings of all old items
                if (oldList.isNullOrEmpty() == false)
                {
                    //Iterate over old list
                    for (int i = 0; i < oldList.Count; i++)
                    {
                        bool oldItemFound = false;
                        //Iterate over new list
                        for (int j = 0; j < newList.Count; j++)
                        {
                            //If the new item is the same as the old item then remmeber both indices
                            if (oldList[i].Equals(newList[j]))
                            {
                                oldPositionNewPositionMap.Add(i, j);
                                oldItemFound = true;
                                break;
                            }
                        }
                        //If the old item has been deleted then remeber it
                        if (!oldItemFound)
                        {
                            oldPositionNewPositionMap.Add(i, -1);
                        }
                    }
                }
                //Refresh all loaded items by looking up their new position
                list.refreshListUi(oldPositionNewPositionMap, pos);
            });

            // force refresh request

            EventBus.AddEventListener(list, LIST_UI_FORCE_REFRESH, () =>
            {
                // Rebuilding through the list fires the refresh listener above, with the list's
                // own arguments.
                items.refreshList();
            });
        }

        private static V newListUiItemInstance<V, T>() where V : ListUiItem<T>
        {
            return (V)Activator.CreateInstance(typeof(V));
        }
    }
}
