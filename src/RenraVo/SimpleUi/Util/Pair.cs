using System;

namespace RenraVo.SimpleUi.Util {
	/// <summary>
	/// first is fixed after construction. second can change through setSecond, which changes Equals
	/// and GetHashCode, so a pair used as a dictionary or set key must not be mutated.
	/// </summary>
	public class Pair<X, Y> {
		private readonly X _x;
		private Y _y;

		public Pair(X first, Y second) {
			_x = first;
			_y = second;
		}

		/// <summary>
		/// Returns the first element of the pair
		/// </summary>
		public X first {
			get { return _x; }
		}

		/// <summary>
		/// Returns the second element of the pair
		/// </summary>
		public Y second {
			get { return _y; }
		}

		internal void setSecond(Y newValue) {
			_y = newValue;
		}

		///<summary>
		/// Overriding System.Object.Equals
		/// </summary>
		public override bool Equals(object obj) {
			if (obj == null)
				return false;
			if (obj == this)
				return true;
			Pair<X, Y> t = obj as Pair<X, Y>;
			if (t == null)
				return false;

			if (first == null && t.first != null || first != null && !first.Equals(t.first))
				return false;

			if (second == null && t.second != null || second != null && !second.Equals(t.second))
				return false;

			return true;
		}

		///<summary>
		/// Overrides System.Object.GetHashCode()
		/// </summary>
		public override int GetHashCode() {
			// The hash is the sum of the element hashes, so (a, b) and (b, a) hash alike and null
			// elements add 0.
			int hash = 0;

			if (first != null) {
				hash += first.GetHashCode();
			}

			if (second != null) {
				hash += second.GetHashCode();
			}

			return hash;
		}
	}
}
