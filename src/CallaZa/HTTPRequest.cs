/*
 * Wraps a URL, a method, a header dictionary and a Hashtable body, and sends them as a blocking
 * request that returns an HTTPResponse. The public sendRequest overloads all funnel into the
 * four-argument one, using the instance properties where arguments are left out. Header and body
 * helpers edit the shared dictionaries in place, so they should be called before sending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace CallaZa {
	/// <summary>
	/// With the error flag set to true, any code that references this class fails to compile.
	/// </summary>
	[Obsolete("Use HTTP.Request instead!", true)]
	public class HTTPRequest {
		public HTTPRequest(string url, Hashtable body, Dictionary<string, string> headers) {
			this.url = url;
			this.body = body;
			this.headers = headers;
			// A new request defaults to GET, which the parameterless sendRequest uses.
			method = Method.GET;
		}

		/// <summary>
		/// Starts with an empty body and empty headers, so the add and remove helpers can be used
		/// at once.
		/// </summary>
		public HTTPRequest(string url) : this(url, new Hashtable(), new Dictionary<string, string>()) {
			
		}


		public string url {
			get;
			set;
		}

		public Method method {
			get;
			set;
		}

		public Dictionary<string, string> headers {
			get;
			set;
		}

		public Hashtable body {
			get;
			set;
		}

		/// <summary>
		/// Picks a branch by method, waits on the WWW object until isDone, then copies its text,
		/// bytes and response headers into an HTTPResponse.
		/// </summary>
		public HTTPResponse sendRequest(string url, Hashtable body, Dictionary<string, string> headers, Method method) {
			HTTPResponse res = null;
			switch (method) {
				case Method.GET:
					// GET and DELETE send no body, so any body entries are ignored for them.
					WWWRequest get = new WWWRequest(url, null, headers);
					WWW getResposne = get.sendRequest(Method.GET);
					while (!getResposne.isDone) {}
					res = new HTTPResponse(getResposne.text, getResposne.bytes, getResposne.responseHeaders);
					break;
				case Method.POST:
					// POST and PUT send the body as JSON text encoded to UTF-8 bytes.
					WWWRequest post = new WWWRequest(url, Encoding.UTF8.GetBytes(UnityHttp.lib.JSON.JsonEncode(body)), headers);
					WWW postResposne = post.sendRequest(Method.POST);
					while (!postResposne.isDone) {}					
					res = new HTTPResponse(postResposne.text, postResposne.bytes, postResposne.responseHeaders);
					break;
				case Method.PUT:
					WWWRequest put = new WWWRequest(url, Encoding.UTF8.GetBytes(UnityHttp.lib.JSON.JsonEncode(body)), headers);
					WWW putResposne = put.sendRequest(Method.PUT);
					while (!putResposne.isDone) {}	
					// Only PUT and DELETE check the error field and throw when it is non-empty;
					// GET and POST wrap the response either way.
					if(string.IsNullOrEmpty(putResposne.error)) {
						res = new HTTPResponse(putResposne.text, putResposne.bytes, putResposne.responseHeaders);
					} else {
						throw new Exception("TODO use UnityHTTPRequest for put requests");
					}
					break;
				case Method.DELETE:
					WWWRequest delete = new WWWRequest(url, null, headers);
					WWW deleteResposne = delete.sendRequest(Method.DELETE);
					while (!deleteResposne.isDone) {}	
					if(string.IsNullOrEmpty(deleteResposne.error)) {
						res = new HTTPResponse(deleteResposne.text, deleteResposne.bytes, deleteResposne.responseHeaders);
					} else {
						throw new Exception("TODO use UnityHTTPRequest for delete requests");
					}
					break;
			}
			// Stays null only when method is not one of the four enum values, such as an integer
			// cast to Method.
			return res;
		}

		public HTTPResponse sendRequest(Method method) {
			return sendRequest(this.url, this.body, this.headers, method);
		}

		public HTTPResponse sendRequest() {
			return sendRequest(this.url, this.body, this.headers, this.method);
		}

		/// <summary>
		/// Dictionary.Add throws ArgumentException if the name is already present.
		/// </summary>
		public void addHeaderEntry(string name, string value) {
			headers.Add(name, value);
		}

		public void removeHeaderEntry(string name) {
			if (headers.ContainsKey(name)) {
				headers.Remove(name);
			}
		}

		public void clearHeaders() {
			headers.Clear();
		}

		/// <summary>
		/// Hashtable.Add throws ArgumentException on a duplicate key.
		/// </summary>
		public void addBodyEntry(string name, string value) {
			body.Add(name, value);
		}

		public void removeBodyEntry(string name) {
			body.Remove(name);
		}

		public void clearBody() {
			body.Clear();
		}

		/// <summary>
		/// Each body entry becomes a form field with key and value converted by ToString, and each
		/// header is copied into the form's headers.
		/// </summary>
		private WWWForm getFormData(Hashtable body, Dictionary<string, string> headers) {
			WWWForm form = new WWWForm();
			foreach (DictionaryEntry entry in body) {
				form.AddField(entry.Key.ToString(), entry.Value.ToString());
			}
			foreach (KeyValuePair<string, string> entry in headers) {
				form.headers.Add(entry.Key, entry.Value);
			}
			return form;
		}

		private Dictionary<string, string> transformHeaders(List<string> headers) {
			Dictionary<string, string> h = new Dictionary<string, string>();
			foreach (string hd in headers) {
				// Splits at the first colon only, so "Host: a:b" gives the key "Host" and the
				// value " a:b" with its leading space. A line with no colon makes parts[1] throw,
				// and a repeated name makes Add throw.
				string[] parts = hd.Split(new char[] { ':' }, 2);
				h.Add(parts[0], parts[1]);
			}
			return h;
		}

		public enum Method {
			GET,
			POST,
			PUT,
			DELETE
		}
	}
}
