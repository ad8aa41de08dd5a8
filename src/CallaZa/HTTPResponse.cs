/*
 * Holds the text, raw bytes and headers of a finished request and returns them unchanged through
 * getter methods.
 */
using System;
using System.Collections.Generic;

namespace CallaZa {
	[Obsolete("Use HTTP.Request instead!", true)]
	public class HTTPResponse {
		byte[] data;
		Dictionary<string, string> headers;
		/// <summary>
		/// The initial empty value is always replaced by the constructor's argument.
		/// </summary>
		string message = string.Empty;

		public HTTPResponse(string message, byte[] data, Dictionary<string, string> headers) {
			this.message = message;
			this.data = data;
			this.headers = headers;
		}

		public string getMessage() {
			return message;
		}

		public byte[] getData() {
			return data;
		}

		public Dictionary<string, string> getHeaders() {
			return headers;
		}

	}
}
