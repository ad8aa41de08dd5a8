/*
 * Talks to the Dropbox HTTP API v2 through UnityWebRequest, keeping the access token and account
 * e-mail in PlayerPrefs. Authorize sends the user to the browser, and
 * handleBrowserCallbackResponseIntent takes the token from the redirect and then fetches the
 * e-mail. Every later request reads the stored token as a bearer header at the moment it is built.
 * RPC calls go through post and report back from their completed event. File downloads run as a
 * coroutine started on the main thread. failed is the single error check, and it also logs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Boxit2.Requests;
using Boxit2.Responses;
using JalmeRia;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Networking;

namespace UcDropbox {
	/// <summary>
	/// The app's Dropbox client: API v2 over UnityWebRequest. Authorize opens the browser; the
	/// redirect back to the app (an intent with access_token) pairs it. Token and e-mail stay in
	/// PlayerPrefs.
	/// </summary>
	public class DropBoxClientV2 {
		const string appKey = "YOUR_DROPBOX_APP_KEY";
		const string apiUrl = "https://api.dropboxapi.com/2/", contentUrl = "https://content.dropboxapi.com/2/";
		const string prefsToken = "DropboxAccessToken", prefsEmail = "DropboxEmail";
		/// <summary>
		/// Callback intents are accepted only when they start with this exact string, so it must
		/// equal the redirect the browser returns to.
		/// </summary>
		const string redirectUri = "db-" + appKey + "://2/token";

		static DropBoxClientV2 s_instance;
		/// <summary>
		/// Incremented with Interlocked so downloads started from several threads get distinct ids;
		/// the first id is 1.
		/// </summary>
		static long lastRequestId;

		public static DropBoxClientV2 getInstance() {
			if (s_instance == null) s_instance = new DropBoxClientV2();
			return s_instance;
		}

		/// <summary>
		/// PlayerPrefs.GetString yields "" for a missing key, so an empty string means not linked.
		/// </summary>
		public bool IsAuthorized { get { return token != ""; } }

		/// <summary>
		/// Read on every use, so a token stored by the callback or deleted by unlinked affects the
		/// very next request.
		/// </summary>
		static string token { get { return PlayerPrefs.GetString(prefsToken); } }

		public void Authorize() {
			Application.OpenURL("https://www.dropbox.com/oauth2/authorize?response_type=token&client_id=" + appKey + "&redirect_uri=" + Uri.EscapeDataString(redirectUri));
		}

		public static bool isLinked() { return getInstance().IsAuthorized; }

		public static string getEmailAddr() {
			var mail = PlayerPrefs.GetString(prefsEmail);
			return mail == "" ? null : mail;
		}

		// Reads the token from the browser's redirect, then the account's e-mail.
		public static void handleBrowserCallbackResponseIntent(string intent, Action onPaired, Action<Exception> onError) {
			if (intent == null || !intent.StartsWith(redirectUri)) {
				onError(new Exception("Not a Dropbox sign-in answer: " + intent));
				return;
			}
			var answer = new Dictionary<string, string>();
			// For "…/token#access_token=a&token_type=bearer" the text after '#' splits into two
			// pairs. Without '#' or '?', IndexOfAny gives -1 and the whole intent is parsed. Pairs
			// without exactly one '=' are skipped.
			foreach (var pair in intent.Substring(intent.IndexOfAny(new[] { '#', '?' }) + 1).Split('&')) {
				var kv = pair.Split('=');
				if (kv.Length == 2) answer[kv[0]] = Uri.UnescapeDataString(kv[1]);
			}
			string accessToken;
			if (!answer.TryGetValue("access_token", out accessToken)) {
				onError(new Exception("Dropbox sign-in failed: " + (answer.ContainsKey("error_description") ? answer["error_description"] : intent)));
				return;
			}
			// Stored before the account call because post takes the token from PlayerPrefs.
			PlayerPrefs.SetString(prefsToken, accessToken);
			post(apiUrl + "users/get_current_account", null, r => {
				if (failed(r)) {
					onError(new Exception(r.error));
					return;
				}
				PlayerPrefs.SetString(prefsEmail, Rest.castTo<AccountInfo>(r.downloadHandler.text).email);
				PlayerPrefs.Save();
				onPaired();
			});
		}

		public static void unlinked() {
			// The revoke is built while the token still exists; the keys are deleted only after
			// its headers are set.
			if (isLinked()) post(apiUrl + "auth/token/revoke", null, r => { });
			PlayerPrefs.DeleteKey(prefsToken);
			PlayerPrefs.DeleteKey(prefsEmail);
			PlayerPrefs.Save();
		}

		// All entries of the folder (null: the top folder), page by page; nothing is called back on failure.
		public static void GetFolderList(Metadata folder, Action<List<Metadata>> onResult) {
			var all = new List<Metadata>();
			Action<UnityWebRequest> onPage = null;
			onPage = r => {
				if (failed(r)) return;
				// The ".tag" key is renamed because a C# field cannot contain a dot; the plain
				// replace hits every occurrence in the text.
				var page = Rest.castTo<ListFolderResp>(r.downloadHandler.text.Replace("\".tag\":", "\"tag\":"));
				if (page.entries != null) all.AddRange(page.entries);
				// Each continue answer comes back to onPage, and all keeps growing. onResult runs
				// once after the last page; a failed page ends the chain silently.
				if (page.has_more) post(apiUrl + "files/list_folder/continue", new Dictionary<string, string> { { "cursor", page.cursor } }, onPage);
				else onResult(all);
			};
			post(apiUrl + "files/list_folder", new GetListFolderArg { path = folder == null ? "" : folder.path_lower }, onPage);
		}

		// Saves the file to targetPath; the callbacks get the request id (and the path, the progress 0..1 or the error).
		// Callers may be queue threads: the request starts on the main thread.
		public static void downloadFile(Metadata file, string targetPath, Action<long, string> onSuccess, Action<long, float> onProgress, Action<long, string> onFailure) {
			// The id is taken before the hop to the main thread, so it is fixed even if the
			// request starts a frame later.
			long id = Interlocked.Increment(ref lastRequestId);
			MainThread.Invoke(() => {
				var r = UnityWebRequest.Get(contentUrl + "files/download");
				// Get supplies the download handler; the endpoint wants POST with its argument in
				// the Dropbox-API-Arg header.
				r.method = "POST";
				r.SetRequestHeader("Authorization", "Bearer " + token);
				r.SetRequestHeader("Dropbox-API-Arg", IO.newDefaultJsonWriter().Write(new DownloadArg { path = file.path_lower }));
				MainThread.getInstance().StartCoroutine(download(r, id, targetPath, onSuccess, onProgress, onFailure));
			});
		}

		static IEnumerator download(UnityWebRequest r, long id, string targetPath, Action<long, string> onSuccess, Action<long, float> onProgress, Action<long, string> onFailure) {
			r.SendWebRequest();
			// Progress is reported once per frame. The final 1 comes only after the file is
			// written.
			while (!r.isDone) {
				onProgress.InvokeIfNotNull(id, r.downloadProgress);
				yield return null;
			}
			if (failed(r)) {
				onFailure.InvokeIfNotNull(id, r.error);
				yield break;
			}
			try {
				// GetFullPath gives even a bare file name a directory, so creating missing folders
				// cannot fail on an empty path.
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(targetPath)));
				File.WriteAllBytes(targetPath, r.downloadHandler.data);
			} catch (Exception e) {
				Log.e(e);
				onFailure.InvokeIfNotNull(id, e.Message);
				yield break;
			}
			onProgress.InvokeIfNotNull(id, 1f);
			onSuccess.InvokeIfNotNull(id, targetPath);
		}

		// An RPC call: the argument as a JSON body, the answer on the main thread.
		static void post(string url, object arg, Action<UnityWebRequest> onDone) {
			// Put attaches the JSON body, and "null" stands for argument-less endpoints; the
			// method is then switched to POST.
			var r = UnityWebRequest.Put(url, arg == null ? "null" : IO.newDefaultJsonWriter().Write(arg));
			r.method = "POST";
			r.SetRequestHeader("Content-Type", "application/json");
			r.SetRequestHeader("Authorization", "Bearer " + token);
			r.SendWebRequest().completed += op => onDone(r);
		}

		static bool failed(UnityWebRequest r) {
			if (!r.isNetworkError && !r.isHttpError) return false;
			Log.e("Dropbox: " + r.error + " for " + r.url + " " + (r.downloadHandler == null ? "" : r.downloadHandler.text));
			return true;
		}
	}
}
