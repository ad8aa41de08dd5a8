/*
 * Serializable record of a folder id and root flag.
 */
using System;

namespace UcGoogleDrive.Util {
	[Serializable]
	public class ParentFolder {
		public string id;
		public bool isRoot;

		public ParentFolder (string iD) {
			this.id = iD;
		}
	}
}
