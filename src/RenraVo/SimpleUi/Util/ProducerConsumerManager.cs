/*
 * Generic class holding a private BlockingCollection of ints.
 */
using System.Collections.Concurrent;
using UnityEngine;

namespace RenraVo.SimpleUi.Util {
    public class ProducerConsumerManager<T> {
        private BlockingCollection<int> bc = new BlockingCollection<int>();
    }
}
