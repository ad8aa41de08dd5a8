/*
 * Holds the state of one sync between a remote path and a local file: request ids, remote
 * metadata, and callbacks for downloading, uploading, progress, success and failure.
 */
using System;
using System.IO;
using Boxit2.Responses;
using UnityEngine.Networking;

namespace Boxit2.Complex_Requests {
	public class SyncMap {
		public long getMetadataRequestId;
		public long syncRequestId;
		public string remotePath;
		public string localPath;

		public Metadata remoteMetadata;
		public Action aboutToDownload;
		public Action aboutToUpload;

		public Action<long, Metadata, SyncResultEnum> success;
		public Action<long, float> progress;
		public Action<long, string> failure;

		public DateTime LatestTime {
			// With no local file this returns a fixed early date; otherwise it returns the later
			// of the creation and last-write times.
			get { return localFile == null ? Convert.ToDateTime("01/01/1900") : (localFile.CreationTime > localFile.LastWriteTime) ? localFile.CreationTime : localFile.LastWriteTime; }
			// Writes both times, so the getter then returns the set value; with no local file,
			// nothing changes.
			set { 
				if (localFile != null) {
					localFile.CreationTime = value;
					localFile.LastWriteTime = value;
				} 
			}
		}

		public FileInfo localFile;
	}
}
