/*
 * Keeps a bounded history: each Enqueue adds the item and drops the oldest until at most maxSize
 * remain, and ToArray returns a snapshot, oldest first.
 */
using System.Collections.Generic;

namespace RenraVo.SimpleUi.Util {
    // A queue that keeps only the newest maxSize items (thread-safe).
    public class FixedSizedQueue<T> {
        private readonly Queue<T> items = new Queue<T>();
        private readonly int maxSize;

        public FixedSizedQueue(int maxSize) {
            this.maxSize = maxSize;
        }

        public void Enqueue(T item) {
            lock (items) {
                items.Enqueue(item);
                while (items.Count > maxSize) items.Dequeue();
            }
        }

        public T[] ToArray() {
            lock (items) return items.ToArray();
        }
    }
}
