/*
 * Signs in to Google Drive and reads files through its REST API. logInToGoogleDrive opens the
 * browser and waits for the app redirect on the EventBus. The code it brings back is traded for
 * tokens, and the refresh token is stored. Every later request goes through send, which runs
 * withToken on the main thread to reuse the in-memory access token while it is valid or refresh it
 * first. Results come back through callbacks, with null standing for failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalmeRia;
using RenraVo.SimpleUi.Util;
using UcGoogleDrive.Util;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The app's Google Drive client: Drive API v2 over UnityWebRequest. Sign-in runs in the browser and
/// comes back as an app intent holding the code; the refresh token and the e-mail stay in PlayerPrefs.
/// </summary>
public class GoogleDriveClient : MonoBehaviour
{
	const string authUrl = "https://accounts.google.com/o/oauth2/auth", tokenUrl = "https://oauth2.googleapis.com/token",
		revokeUrl = "https://oauth2.googleapis.com/revoke", tokenInfoUrl = "https://www.googleapis.com/oauth2/v1/tokeninfo",
		filesUrl = "https://www.googleapis.com/drive/v2/files", scope = "https://www.googleapis.com/auth/drive";
	const string prefsRefreshToken = "GoogleDriveRefreshToken", prefsEmail = "GoogleDriveEmail";

	/// <summary>
	/// setup must run before signing in, because every token request sends these values. The access
	/// token is never stored, only held in memory.
	/// </summary>
	string clientId = "", clientSecret = "", accessToken;
	/// <summary>
	/// In seconds of Time.realtimeSinceStartup, so it counts from app start and is lost on restart.
	/// </summary>
	float accessTokenValidUntil;

	public static GoogleDriveClient instance(bool createIfNull = true)
	{
		return Singleton.instance<GoogleDriveClient>(createIfNull);
	}

	public void setup(string clientId, string clientSecret)
	{
		this.clientId = clientId;
		this.clientSecret = clientSecret;
	}

	/// <summary>
	/// Signed in means a refresh token is stored; an access token may still have to be fetched.
	/// </summary>
	public bool isLoggedIn() { return PlayerPrefs.GetString(prefsRefreshToken) != ""; }

	public string getLoggedInUser() { return PlayerPrefs.GetString(prefsEmail); }

	/// <summary>
	/// The redirect uses the app identifier as its scheme, so the browser hands the answer back to
	/// this app.
	/// </summary>
	static string redirectUri { get { return Application.identifier + ":/oauth2redirect"; } }

	// Opens the sign-in page; the redirect back to the app (code= or error=) finishes the sign-in.
	public void logInToGoogleDrive(Action<string> onLoggedIn, Action<string> onError)
	{
		// Creates the intent receiver before the listener is added, so the redirect is not missed.
		IntentFilter.instance();
		EventBus.AddEventListener<string>(this, IntentFilter.EVENT_ON_INTENT_FILTER, intent => {
			if (intent == null || !intent.StartsWith(redirectUri)) return;
			// The listener is removed on the first matching intent, so a later redirect cannot run
			// this sign-in again.
			EventBus.RemoveEventListener(this, IntentFilter.EVENT_ON_INTENT_FILTER);
			var answer = new Uri(intent).getQueryParams();
			string code;
			if (!answer.TryGetValue("code", out code)) {
				onError(answer.ContainsKey("error") ? answer["error"] : "no sign-in code");
				return;
			}
			requestToken("authorization_code", "code", code, ok => {
				if (!ok) {
					onError("sign-in failed");
					return;
				}
				// The e-mail lookup runs only after a valid token. When it fails the sign-in still
				// succeeds, and onLoggedIn receives null.
				new Rest(30000, false).get(tokenInfoUrl + "?access_token=" + esc(accessToken), (TokenDataModel info) => {
					var email = info == null ? null : info.email;
					PlayerPrefs.SetString(prefsEmail, email);
					PlayerPrefs.Save();
					onLoggedIn(email);
				}).setOnError(e => onLoggedIn(null));
			});
		});
		// access_type=offline asks for a refresh token, which later lets withToken get access
		// tokens without signing in again.
		Application.OpenURL(authUrl + "?response_type=code&access_type=offline&client_id=" + esc(clientId) + "&redirect_uri=" + esc(redirectUri) + "&scope=" + esc(scope));
	}

	public void logOutFromGoogleDrive()
	{
		var token = PlayerPrefs.GetString(prefsRefreshToken);
		// The revoke request is not awaited, and the local sign-in data is cleared whatever its
		// outcome.
		if (token != "") UnityWebRequest.Post(revokeUrl, new Dictionary<string, string> { { "token", token } }).SendWebRequest();
		PlayerPrefs.DeleteKey(prefsRefreshToken);
		PlayerPrefs.DeleteKey(prefsEmail);
		PlayerPrefs.Save();
		accessToken = null;
	}

	// Nothing is called back when the file can't be read.
	public void getFileFromId(string id, Action<GoogleDrive.File> onResult)
	{
		getJson(filesUrl + "/" + esc(id), m => {
			if (m != null) onResult(new GoogleDrive.File(m));
		});
	}

	// The folder's children ("root": the top folder), or null when they can't be listed.
	public void getChildrenListFromID(string id, Action<List<GoogleDrive.File>> onResult)
	{
		// Asks for up to 1000 children not in the trash, as one request.
		getJson(filesUrl + "?maxResults=1000&q=" + esc("'" + id + "' in parents and trashed = false"), m => {
			// Null means the request or parse failed, while an answer with no items gives an empty
			// list.
			onResult(m == null ? null : m.items == null ? new List<GoogleDrive.File>() : m.items.Select(x => new GoogleDrive.File(x)).ToList());
		});
	}

	public void getItemsList(GoogleDrive.File folder, Action<List<GoogleDrive.File>> onResult)
	{
		getChildrenListFromID(string.IsNullOrEmpty(folder.ID) ? "root" : folder.ID, onResult);
	}

	// The file's bytes, or null when the download failed.
	public void downloadFileFromGD(GoogleDrive.File file, Action<byte[]> onData)
	{
		// A file without a download URL is fetched from the files endpoint with alt=media.
		var url = string.IsNullOrEmpty(file.DownloadUrl) ? filesUrl + "/" + esc(file.ID) + "?alt=media" : file.DownloadUrl;
		send(url, r => {
			if (failed(r)) onData(null);
			else onData(r.downloadHandler.data);
		});
	}

	void getJson(string url, Action<JsonGoogleDataModel> onResult)
	{
		send(url, r => {
			JsonGoogleDataModel m = null;
			if (!failed(r)) {
				try { m = Rest.castTo<JsonGoogleDataModel>(r.downloadHandler.text); } catch (Exception e) { Log.e(e); }
			}
			onResult(m);
		});
	}

	// A GET with a valid access token (refreshed when needed), sent on the main thread.
	void send(string url, Action<UnityWebRequest> onDone)
	{
		// Token refresh and the request itself run on the main thread, and onDone runs when the
		// request completes.
		MainThread.Invoke(() => withToken(ok => {
			var r = UnityWebRequest.Get(url);
			// Without a token the request goes out unauthenticated, and the resulting HTTP error
			// is reported by failed.
			if (ok) r.SetRequestHeader("Authorization", "Bearer " + accessToken);
			r.SendWebRequest().completed += op => onDone(r);
		}));
	}

	static bool failed(UnityWebRequest r)
	{
		// Network and HTTP errors are both logged and counted as failures.
		if (!r.isNetworkError && !r.isHttpError) return false;
		Log.e("GoogleDrive: " + r.error + " for " + r.url);
		return true;
	}

	void withToken(Action<bool> then)
	{
		// A cached token is reused only before its expiry mark; otherwise a stored refresh token
		// gets a new one, and with neither then receives false.
		if (accessToken != null && Time.realtimeSinceStartup < accessTokenValidUntil) then(true);
		else if (isLoggedIn()) requestToken("refresh_token", "refresh_token", PlayerPrefs.GetString(prefsRefreshToken), then);
		else then(false);
	}

	void requestToken(string grantType, string key, string value, Action<bool> onDone)
	{
		var form = new Dictionary<string, string> {
			{ "grant_type", grantType }, { key, value }, { "client_id", clientId }, { "client_secret", clientSecret }, { "redirect_uri", redirectUri }
		};
		new Rest(30000, false).post(tokenUrl, form, (TokenDataModel t) => {
			bool ok = t != null && t.error == null && !string.IsNullOrEmpty(t.access_token);
			if (ok) {
				accessToken = t.access_token;
				// A 60 s margin ends the token early, so expires_in 3600 makes it valid for 3540
				// s.
				accessTokenValidUntil = Time.realtimeSinceStartup + t.expires_in - 60;
				// The stored refresh token is replaced only when the answer carries one, so a
				// refresh answer without one keeps the old token.
				if (!string.IsNullOrEmpty(t.refresh_token)) PlayerPrefs.SetString(prefsRefreshToken, t.refresh_token);
				PlayerPrefs.Save();
			}
			else Log.e("GoogleDrive token refused: " + (t == null ? "no answer" : t.error + " " + t.error_description));
			onDone(ok);
		}).setOnError(e => {
			Log.e(e);
			onDone(false);
		});
	}

	/// <summary>
	/// Null is escaped as an empty string, so building a URL never throws on null parts.
	/// </summary>
	static string esc(string s) { return Uri.EscapeDataString(s ?? ""); }
}
