using System.Threading;
using UnityEngine;

namespace GalroLia.Osc {

	public static class WWWExtensions {

		// Disposing a request blocks until it is aborted, so it is done off the main thread.
		public static void DisposeWWWInBackground(this WWW www) {
			if (www == null)
				return;
			ThreadPool.QueueUserWorkItem(_ => {
				try {
					www.Dispose();
				} catch (System.Exception ex) {
					Debug.LogWarning("DisposeWWWInBackground: " + ex.Message);
				}
			});
		}
	}
}
