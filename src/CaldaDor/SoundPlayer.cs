using System;
using System.Collections.Generic;
using System.Threading;
using CaldaDor;
using CallaZa;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Networking;


namespace CaldaDor {
	/// <summary>
	/// Plays one audio file from a URL and caches it in a folder so later plays can load the local
	/// copy.
	/// </summary>
	internal class SoundPlayer : MonoBehaviour {
		private bool repeat, autoplay;
		private string url, fallbackFileName;
		private FileX folderToDownloadTo;
		private AudioSource audioSource;

		/// <summary>
		/// When playDirectly is false, nothing downloads until playSound is called.
		/// </summary>
		public void config(bool repeat, bool playDirectly, string url, FileX folderToDownloadTo,
						   string fallbackFileName) {
			this.repeat = repeat;
			autoplay = playDirectly;
			this.url = url;
			this.folderToDownloadTo = folderToDownloadTo;
			this.fallbackFileName = fallbackFileName;

			if (playDirectly) {
				downloadFile(true);
			}
		}

		private void downloadFile(bool playDirectly = false) {
			// The cached file name is fixed by fallbackFileName, so its existence decides between
			// streaming from the URL and loading the local copy.
			var targetFile = folderToDownloadTo.getChild(fallbackFileName, false);
			// If the file is not cached yet, playback starts from the URL at once. The download
			// below still runs so the next play finds the file.
			var playAsapViaUrl = playDirectly && !targetFile.exists;
			if (playAsapViaUrl) {
				createAudioClipFor(url, playDirectly);
			}
			new CallaZa.Downloader().downloadToFolderIfNeededAsync(url, folderToDownloadTo, fallbackFileName,
				audioFile => {
					// Skipped when the clip was already built from the URL, so the sound is not
					// loaded and played twice.
					if (!playAsapViaUrl) {
						createAudioClipFor("file://" + audioFile, playDirectly);
					}
				});
		}

		private void createAudioClipFor(string audioFilePathToPlay, bool playDirectly = false) {
			tryToLoadAutoClip(audioFilePathToPlay, generateListOfAllTypesToTry(), c => {
				audioSource = gameObject.aEx_GetOrAddComponent<AudioSource>();
				audioSource.clip = c;
				audioSource.spatialBlend = 0.9f; // not fully 3D to avoid bad volume on Ricoh devices
				if (playDirectly) {
					playSound();
				}
			});
		}

		/// <summary>
		/// A null queue first tries the auto-detecting WWW loader and then falls back to the full
		/// codec list. Each codec's request calls the next try when it fails, and an empty queue
		/// returns false, which ends the chain.
		/// </summary>
		private static bool tryToLoadAutoClip(string path, Queue<AudioType> audioTypesToTry,
											  Action<AudioClip> onRes) {
			AudioClip res = null;
			try {
				if (audioTypesToTry == null) {
					res = new WWW(path).GetAudioClip(true, true);
					if (res != null) {
						onRes(res);
						return true;
					}
					Log.e("failed for auto-type ");
				} else {
					if (audioTypesToTry.Count == 0) {
						return false;
					}
					var t = audioTypesToTry.Dequeue();
					var www = UnityWebRequestMultimedia.GetAudioClip(path, t);
					// Timeout is in seconds, so each codec attempt waits at most about one second.
					www.timeout = 1;
					// The clip is read when the request completes, so the calling (main) thread is
					// not blocked; a failed codec goes on with the next one from there.
					www.Send().completed += op => {
						var clip = DownloadHandlerAudioClip.GetContent(www);
						if (clip != null) {
							onRes(clip);
							return;
						}
						Log.e("failed, t=" + t);
						tryToLoadAutoClip(path, audioTypesToTry, onRes);
					};
					return true;
				}
			} catch (Exception e) {
				Log.e("try failed", e);
			}
			if (res != null) {
				onRes(res);
				return true;
			}
			// try again with more codecs
			if (audioTypesToTry == null) {
				audioTypesToTry = generateListOfAllTypesToTry();
			}
			return tryToLoadAutoClip(path, audioTypesToTry, onRes);
		}

		/// <summary>
		/// Codecs are tried in this order, one per attempt.
		/// </summary>
		private static Queue<AudioType> generateListOfAllTypesToTry() {
			var audioTypesToTry = new Queue<AudioType>();
			audioTypesToTry.Enqueue(AudioType.MPEG);
			audioTypesToTry.Enqueue(AudioType.OGGVORBIS);
			audioTypesToTry.Enqueue(AudioType.WAV);
			audioTypesToTry.Enqueue(AudioType.AIFF);
			audioTypesToTry.Enqueue(AudioType.VAG);
			audioTypesToTry.Enqueue(AudioType.XM);
			audioTypesToTry.Enqueue(AudioType.MOD);
			return audioTypesToTry;
		}

		/// <summary>
		/// Without a clip this starts the download-and-play path, so the sound plays once loading
		/// finishes.
		/// </summary>
		public void playSound() {
			if (audioSource == null) {
				downloadFile(true);
				return;
			}
			if (repeat) {
				audioSource.loop = true;
			}
			audioSource.Play();
		}

		public bool isPlaying() {
			return audioSource != null && audioSource.isPlaying;
		}

		/// <summary>
		/// stops sound and returns true if there was an audio source to stop; returns false otherwise
		/// </summary>
		public bool stopSound() {
			try {
				if (audioSource == null) {
					return false;
				}
				audioSource.Stop();
				return true;
			} catch (Exception e) {
				Log.e(e);
			}
			return false;
		}
	}
}
