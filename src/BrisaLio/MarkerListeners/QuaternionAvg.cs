// Average of rotations: each one is put in the reference's hemisphere, then the components are summed and normalised.
using System.Collections.Generic;
using UnityEngine;

namespace BrisaLio.MarkerListeners {
    public static class QuaternionAvg {
        public static Quaternion calc(List<Quaternion> rotations, Quaternion reference, bool includeReference) {
            var all = new List<Quaternion>(rotations);
            if (includeReference) all.Add(reference);
            if (all.Count == 0) return reference;
            // A zero reference (none known yet) gives way to the first rotation.
            var r = Quaternion.Dot(reference, reference) > 0 ? reference : all[0];
            Vector4 sum = Vector4.zero;
            foreach (var q in all) {
                float s = Quaternion.Dot(q, r) < 0 ? -1 : 1;
                sum += new Vector4(q.x, q.y, q.z, q.w) * s;
            }
            sum = sum.normalized;
            return new Quaternion(sum.x, sum.y, sum.z, sum.w);
        }
    }
}
