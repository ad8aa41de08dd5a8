using System;
using System.Collections.Generic;
using System.Linq;

namespace System.Linq{
	public static class LinqExtensionsForGenericIEnumerable
	{
		public static bool None<T>(this IEnumerable<T> s, Func<T,bool> predicate)
		{	
			return !s.Any(predicate);
		}

		public static void ForEach<T>(this IEnumerable<T> s, Action<T> callback)
		{
			foreach(T item in s)
			{
				callback.Invoke(item);
			}
		}

		public static T LastNot<T>(this IEnumerable<T> s, Func<T, bool> predicate)
		{
			// Reverse buffers the whole sequence, so an infinite sequence never returns.
			return s.Reverse().FirstNot(predicate);
		}

		public static T LastNotOrDefault<T>(this IEnumerable<T> s, Func<T, bool> predicate)
		{
			return s.Reverse().FirstNotOrDefault(predicate);
		}


		/// <summary>
		/// Returns the elements of this sequence starting at the first pair of adjacent elements that are equal by <c>Equals(object)</c>.
		///</summary>
		/// <returns>The first equal pair and all following elements, or an empty sequence if no match was found.</returns>
		/// <param name="s">S.</param>
		public static IEnumerable<T> WhereAdjacent<T>(this IEnumerable<T> s)
		{
			// Calling Equals on the first element throws when that element is null.
			foreach(T cur in s.WhereAdjacent((a, b) => a.Equals(b)))
			{
				yield return cur;
			}
		}

		public static IEnumerable<T> WhereMismatch<T>(this IEnumerable<T> s)
		{
			// Despite the name, yields from the first pair of differing neighbours on, plus
			// everything after.
			foreach(T cur in s.WhereAdjacent((a, b) => !a.Equals(b)))
			{
				yield return cur;
			}
		}

		public static IEnumerable<T> WhereMismatch<T>(this IEnumerable<T> s, Func<T, T, bool> predicate)
		{
			foreach(T cur in s.WhereAdjacent(predicate))
			{
				yield return cur;
			}
		}



		public static T FirstNot<T>(this IEnumerable<T> s, Func<T, bool> predicate)
		{
			foreach(T item in s)
			{
				if (!predicate.Invoke(item)) return item;
			}
			// Throws when every element matches or the sequence is empty.
			throw new System.InvalidOperationException("no matches found");
		}

		public static T FirstNotOrDefault<T>(this IEnumerable<T> s, Func<T, bool> predicate)
		{
			foreach(T item in s)
			{
				if (!predicate.Invoke(item)) return item;
			}
			// Returns default(T) both when nothing is found and when the found element is default,
			// so the two cases look the same.
			return default(T);
		}



		/// <summary>
		/// Returns the elements of this sequence starting at the first pair of adjacent elements that match the specified predicate.
		/// </summary>
		/// <returns>The first matching pair and all following elements, or an empty sequence if no match was found.</returns>
		/// <param name="s">S.</param>
		/// <param name="predicate">Predicate.</param>
		public static IEnumerable<T> WhereAdjacent<T>(this IEnumerable<T> s, Func<T, T, bool> predicate)
		{
			// The enumerator is not disposed when iteration finishes.
			var e = s.GetEnumerator();
			if (e.MoveNext())
			{
				var cur = e.Current;
				while(e.MoveNext())
				{
					var next = e.Current;

					if (predicate.Invoke(cur, next))
					{
						yield return cur;
						yield return next;

						while(e.MoveNext())
						{
							yield return e.Current;
						}
						yield break;
					}

					// Sliding one step so every adjacent pair is tested once; a single-element
					// sequence yields nothing.
					cur = next;

				}
			}

		}
	}
}
