using System;
using System.Threading;
using RenraVo.SimpleUi.Util;
using UnityEngine.Networking;

namespace CallaZa {
	// Downloads files through UnityWebRequest. A file is written only when the request succeeded; callbacks get the stored file, or null on failure, on the main thread.
	public class Downloader {

		public static void downloadFileAsync(string url, FileX target, bool neverDownloadIfFileExists, Action<FileX> onDone) {
			var d = new Downloader();
			if (neverDownloadIfFileExists) {
				d.downloadToFileIfNeededAsync(url, target, onDone);
			} else {
				d.downloadAndStoreFileAsync(url, target, onDone);
			}
		}

		// timeoutInSec 0 waits without limit.
		public void downloadAndStoreFileAsync(string url, FileX target, Action<FileX> onDone, int timeoutInSec = 0) {
			start(url, target, timeoutInSec, onDone);
		}

		// An existing target counts as downloaded. timeoutInSec 0 waits without limit.
		public void downloadToFileIfNeededAsync(string url, FileX target, Action<FileX> onDone, int timeoutInSec = 0) {
			if (target.isNotNullAndExists()) {
				done(onDone, target);
				return;
			}
			start(url, target, timeoutInSec, onDone);
		}

		// The file is stored as folder/fileName, so callers can look for it there before asking.
		public void downloadToFolderIfNeededAsync(string url, FileX folder, string fileName, Action<FileX> onDone) {
			downloadToFileIfNeededAsync(url, folder.getChild(fileName), onDone);
		}

		// The project's thumbnail into its cache folder (see HoloRestHelper.downloadThumnailForProject).
		public void downloadThumnailForProject(CaldaDor.DataModel.Project p, FileX projectCacheFolder, Action<FileX> onDownloaded = null) {
			CaldaDor.HoloRestHelper.downloadThumnailForProject(this, p, projectCacheFolder, onDownloaded);
		}

		// Blocks until the request has finished; false when nothing was stored.
		public bool downloadAndStoreFile(string url, FileX target) {
			var req = UnityWebRequest.Get(url);
			req.SendWebRequest();
			while (!req.isDone) {
				Thread.Sleep(5);
			}
			return store(req, url, target) != null;
		}

		private static void start(string url, FileX target, int timeoutInSec, Action<FileX> onDone) {
			var req = UnityWebRequest.Get(url);
			req.timeout = timeoutInSec;
			req.SendWebRequest().completed += op => done(onDone, store(req, url, target));
		}

		private static FileX store(UnityWebRequest req, string url, FileX target) {
			try {
				if (req.isNetworkError || req.isHttpError) {
					Log.w("Download of " + url + " failed: " + req.error);
					return null;
				}
				return IO.saveToFile(target, req.downloadHandler.data) ? target : null;
			} finally {
				req.Dispose();
			}
		}

		private static void done(Action<FileX> onDone, FileX file) {
			if (onDone != null) {
				MainThread.Invoke(() => onDone(file));
			}
		}
	}
}
