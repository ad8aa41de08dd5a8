/*
 * Filter, Map and Copy build new Lists, so later changes to the source do not reach the result.
 * The dictionary readers return a fallback instead of throwing, and aEx_ForEach and RemoveAll copy
 * their input first, so the loop may change the collection it walks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

// Collection helpers, global so that every file reaches them.
public static class CollectionExtensions {
    /// <summary>
    /// Any stops at the first element, so long sequences are not walked through.
    /// </summary>
    public static bool isNullOrEmpty<T>(this IEnumerable<T> self) { return self == null || !self.Any(); }

    public static List<T> Filter<T>(this IEnumerable<T> self, Func<T, bool> predicate) { return self.Where(predicate).ToList(); }

    public static List<R> Map<T, R>(this IEnumerable<T> self, Func<T, R> mapping) { return self.Select(mapping).ToList(); }

    public static void aEx_ForEach<T>(this IEnumerable<T> self, Action<T> action) {
        // Loops over a copy, so action may add to or remove from self.
        foreach (var x in self.ToList()) action(x);
    }

    // Left fold from the first element; default for an empty sequence.
    public static T ReduceFold<T>(this IEnumerable<T> self, Func<T, T, T> fold) {
        // Aggregate without a seed: [1,2,3] with (a,b) => a+b gives 6; empty gives 0 for numbers
        // and null for references. Any and Aggregate each enumerate a lazy sequence separately.
        return self.Any() ? self.Aggregate(fold) : default(T);
    }

    /// <summary>
    /// The list is new, but the items are the same references.
    /// </summary>
    public static List<T> Copy<T>(this List<T> self) { return new List<T>(self); }

    // Puts newItem where oldItem is; false when oldItem is not in the list.
    public static bool Replace<T>(this List<T> self, T oldItem, T newItem) {
        // Only the first equal item is replaced, compared with the default equality.
        var i = self.IndexOf(oldItem);
        if (i < 0) return false;
        self[i] = newItem;
        return true;
    }

    /// <summary>
    /// A null list is never in range.
    /// </summary>
    public static bool isInRange<T>(this IList<T> self, int index) { return self != null && index >= 0 && index < self.Count; }

    public static bool ContainsUsingToLower(this IEnumerable<string> self, string s) {
        // Compares both sides lower-cased with invariant rules; null entries are skipped, and a
        // null s always gives false.
        return s != null && self.Any(x => x != null && x.ToLowerInvariant() == s.ToLowerInvariant());
    }

    // Removes every item of toRemove; the number removed.
    public static int RemoveAll<T>(this ICollection<T> self, IEnumerable<T> toRemove) {
        int n = 0;
        // Copies toRemove first, so it may be self. Each entry removes one match: [a,a] removes
        // two a's if there are two, but only one if there is one, and the count says so.
        foreach (var x in toRemove.ToList()) if (self.Remove(x)) n++;
        return n;
    }

    public static void AddRange<T>(this HashSet<T> self, IEnumerable<T> items) { self.UnionWith(items); }

    public static V getValue<K, V>(this IDictionary<K, V> self, K key, V fallback = default(V)) {
        V v;
        // A null key returns the fallback instead of making TryGetValue throw.
        return key != null && self.TryGetValue(key, out v) ? v : fallback;
    }

    /// <summary>
    /// Unlike IDictionary.TryGetValue, this one takes only the key and returns default when it is
    /// missing.
    /// </summary>
    public static V TryGetValue<K, V>(this IDictionary<K, V> self, K key) { return self.getValue(key); }

    /// <summary>
    /// The indexer adds a missing key and overwrites an existing one.
    /// </summary>
    public static void AddOrReplace<K, V>(this IDictionary<K, V> self, K key, V value) { self[key] = value; }
}
