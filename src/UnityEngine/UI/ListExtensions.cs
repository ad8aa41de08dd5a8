/*
 * Adds list methods named after the LinkedList API. getFirst and getLast return a new node
 * wrapping the element, or null for an empty list. RemoveFirst and RemoveLast throw
 * ArgumentOutOfRangeException on an empty list.
 */
using System.Collections.Generic;

namespace UnityEngine.UI 
{
    static class ListExtensions {

        // Extensions to allow Lists to be backwards compatible with LinkedLists API
        internal static LinkedListNode<T> getFirst<T>(this List<T> list)
        {
            if (list.Count == 0) return null;
            return new LinkedListNode<T>(list[0]);
        }

        internal static LinkedListNode<T> getLast<T>(this List<T> list) {
            if (list.Count == 0) return null;
            return new LinkedListNode<T>(list[list.Count - 1]);
        }
        internal static void AddFirst<T>(this List<T> list, T item) {
            list.Insert(0, item);
        }
        internal static void AddLast<T>(this List<T> list, T item) {
            list.Add(item);
        }
        internal static void RemoveFirst<T>(this List<T> list) {
            list.RemoveAt(0);
        }
        internal static void RemoveLast<T>(this List<T> list) {
            list.RemoveAt(list.Count - 1);
        }
    }
}
