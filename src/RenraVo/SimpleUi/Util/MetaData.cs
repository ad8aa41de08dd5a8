/*
 * Keeps a set of string flags on a GameObject; addFlag reports whether a flag was new. Any use
 * fails to compile.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace RenraVo.SimpleUi.Util {
	[Obsolete("use gameobject.aEx_setUserValue() instead", true)]
	class MetaData : MonoBehaviour {
		public HashSet<string> flags = new HashSet<string>();

		public bool addFlag(string flagId) {
			return flags.Add(flagId);
		}

		internal bool hasFlag(string flag) {
			return flags.Contains(flag);
		}
	}
}
