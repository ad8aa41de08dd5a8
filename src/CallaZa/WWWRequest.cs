using System;
using System.Collections.Generic;
using UnityEngine;

namespace CallaZa {
	// A request sent through WWW, which knows only GET (no body) and POST (with a body), whatever method is asked for.
	[Obsolete("Use HTTP.Request instead!", true)]
	public class WWWRequest {
		private readonly string url;
		private readonly byte[] body;
		private readonly Dictionary<string, string> headers;

		public WWWRequest(string url, byte[] body, Dictionary<string, string> headers) {
			this.url = url;
			this.body = body;
			this.headers = headers;
		}

		public WWW sendRequest(HTTPRequest.Method method) {
			return new WWW(url, body, headers);
		}
	}
}
