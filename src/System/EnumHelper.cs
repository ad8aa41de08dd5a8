/*
 * Returns all values of enum T via Enum.GetValues; non-enum T throws.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System;
namespace System{
	public class EnumHelper
	{
		public  static IEnumerable<T> getAllEnumEntries<T>()
		{
			return ((T[])Enum.GetValues(typeof(T))).Cast<T>();
		}
	}
}
