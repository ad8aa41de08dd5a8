using System.Collections.Generic;
using UnityEngine;

namespace RenraVo.SimpleUi.Util {
    // Values stored on a GameObject by key (see aEx_setUserValue); Add replaces an existing value.
    public class HashMapComp : MonoBehaviour {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public bool ContainsKey(string key) { return values.ContainsKey(key); }

        public object this[string key] { get { return values[key]; } }

        public void Add(string key, object value) { values[key] = value; }
    }
}
