/*
 * Every public call builds a UnityWebRequest and hands it to send, which adds stored cookies for
 * absolute http(s) URLs, sets the timeout and sends it. When it completes, the Set-Cookie values
 * are stored, read turns the answer into T, and either onResult or the error handler runs. Calls
 * return this Rest, so setOnError chains with them; the handler is read only when an answer
 * arrives. Headers wraps the response headers and pulls out the session cookie and the served file
 * name.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using HTTP;
using JsonFx.Json;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Networking;

namespace JalmeRia
{
	// JSON REST calls over UnityWebRequest; the app's cookies (CookieJar) go along and come back.
	// The answer is read as T (string: the text, UnityWebRequest: the request, Headers: its headers),
	// error answers too; no answer, an unreadable one or an empty error answer goes to setOnError.
	public class Rest
	{
		/// <summary>
		/// Shared by all instances and by castTo.
		/// </summary>
		public static JsonReader jsonReader = IO.newDefaultJsonReader();

		/// <summary>
		/// In milliseconds; send turns it into whole seconds.
		/// </summary>
		readonly int timeout;
		readonly bool useCookies;
		Action<Exception> onError;

		public Rest(int timeout = 30000, bool useCookies = true)
		{
			this.timeout = timeout;
			this.useCookies = useCookies;
		}

		public Rest setOnError(Action<Exception> onError)
		{
			this.onError = onError;
			return this;
		}

		public Rest get<T>(string url, Action<T> onResult) { return send(UnityWebRequest.Get(url), onResult); }

		public Rest head(string url, Action<Headers> onResult) { return send(UnityWebRequest.Head(url), onResult); }

		public Rest put<T>(string url, string body, Action<T> onResult) { return send(jsonRequest(url, "PUT", body), onResult); }

		/// <summary>
		/// Sent as a form via UnityWebRequest.Post, not as JSON.
		/// </summary>
		public Rest post<T>(string url, Dictionary<string, string> formParams, Action<T> onResult) { return send(UnityWebRequest.Post(url, formParams), onResult); }

		/// <summary>
		/// The object is serialised to JSON with the default writer before sending.
		/// </summary>
		public Rest post<T>(string url, object body, Action<T> onResult) { return send(jsonRequest(url, "POST", IO.newDefaultJsonWriter().Write(body)), onResult); }

		public static R castTo<R>(string json) { return jsonReader.Read<R>(json); }

		/// <summary>
		/// Only absolute http and https URLs count; relative, file or other schemes return false,
		/// and so they never carry cookies.
		/// </summary>
		public static bool isAbsoluteUrl(string url)
		{
			Uri u;
			return Uri.TryCreate(url, UriKind.Absolute, out u) && (u.Scheme == Uri.UriSchemeHttp || u.Scheme == Uri.UriSchemeHttps);
		}

		/// <summary>
		/// null becomes the empty string.
		/// </summary>
		public static string escapeString(string s) { return Uri.EscapeDataString(s ?? ""); }

		static UnityWebRequest jsonRequest(string url, string method, string body)
		{
			// Put is used to get a request that already carries the body; the method is then
			// changed, which is how POST sends JSON too.
			var r = UnityWebRequest.Put(url, body ?? "");
			r.method = method;
			r.SetRequestHeader("Content-Type", "application/json");
			return r;
		}

		Rest send<T>(UnityWebRequest req, Action<T> onResult)
		{
			// Cookies need an absolute URL, because the jar lookup and the host fallback both
			// build a Uri from it.
			bool cookies = useCookies && isAbsoluteUrl(req.url);
			if (cookies) {
				var c = CookieJar.Instance.GetCookies(new Uri(req.url));
				if (c.Length > 0) req.SetRequestHeader("Cookie", c);
			}
			// Milliseconds to whole seconds, never below 1: 30000 gives 30, 1500 gives 1, 500
			// gives 0 and then 1.
			req.timeout = Math.Max(1, timeout / 1000);
			req.SendWebRequest().completed += op => {
				// Cookies are stored before the answer is checked, so error answers still set
				// them.
				if (cookies) saveCookies(req);
				T result;
				try {
					if (req.isNetworkError) throw new Exception(req.error + " (" + req.method + " " + req.url + ")");
					result = read<T>(req);
					// An HTTP error whose body can be read as T still goes to onResult; only a
					// null result raises. For T string, read returns null on an HTTP error, so
					// such answers always go to the error handler.
					if (result == null && req.isHttpError) throw new Exception(req.error + " (" + req.method + " " + req.url + ")");
				} catch (Exception e) {
					if (onError != null) onError(e); else Debug.LogError("Rest: " + e.Message);
					return;
				}
				// Exceptions thrown by onResult are only logged and never reach onError.
				try { onResult(result); } catch (Exception e) { Debug.LogException(e); }
			};
			return this;
		}

		static T read<T>(UnityWebRequest req)
		{
			// These two types never read the body and are never null, so HTTP errors never send
			// them to the error handler.
			if (typeof(T) == typeof(UnityWebRequest)) return (T)(object)req;
			if (typeof(T) == typeof(Headers)) return (T)(object)req.getResponseHeaders();
			var text = req.downloadHandler == null ? null : req.downloadHandler.text;
			if (typeof(T) == typeof(string)) return (T)(object)(req.isHttpError ? null : text);
			// Any other type is parsed from the body as JSON.
			return castTo<T>(text);
		}

		// Several Set-Cookie values arrive joined by ", "; a cookie without a domain belongs to the host.
		static void saveCookies(UnityWebRequest req)
		{
			var h = req.GetResponseHeader("Set-Cookie");
			if (string.IsNullOrEmpty(h)) return;
			// Splits only at a comma followed by a name=, so a comma inside an Expires value,
			// which is followed by a day number and a space, stays inside its cookie.
			foreach (var s in Regex.Split(h, @",\s*(?=[^;,\s]+=)")) {
				var c = new Cookie(s);
				// A cookie without a domain is filed under the host of the request's URL.
				if (c.domain == null) c.domain = new Uri(req.url).Host;
				CookieJar.Instance.SetCookie(c, true);
			}
		}
	}

	// The response headers of a request.
	public class Headers
	{
		readonly Dictionary<string, string> values;

		public Headers(Dictionary<string, string> values)
		{
			// A missing dictionary becomes an empty one whose keys ignore case; a given dictionary
			// keeps its own comparer.
			this.values = values ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		}

		string get(string name) { string v; return values.TryGetValue(name, out v) ? v : null; }

		// "JSESSIONID=<value>" from Set-Cookie, or null.
		public string getJsessionId()
		{
			// Keeps the name as well: "JSESSIONID=abc; Path=/" gives "JSESSIONID=abc".
			var m = Regex.Match(get("Set-Cookie") ?? "", @"JSESSIONID=[^;,\s]*");
			return m.Success ? m.Value : null;
		}

		// The file name of Content-Disposition, or null.
		public string getFileNameOnServer()
		{
			// Handles plain and RFC 5987 forms: filename="plan.pdf" gives plan.pdf, and
			// filename*=UTF-8''my%20plan.pdf gives "my plan.pdf" after unescaping.
			var m = Regex.Match(get("Content-Disposition") ?? "", "filename\\*?=\"?(?:UTF-8'')?([^\";]+)", RegexOptions.IgnoreCase);
			return m.Success ? Uri.UnescapeDataString(m.Groups[1].Value.Trim()) : null;
		}
	}

	public static class RestExtensions
	{
		public static Headers getResponseHeaders(this UnityWebRequest self) { return new Headers(self.GetResponseHeaders()); }
	}
}
