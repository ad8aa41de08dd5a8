/*
 * Talks to a chat web API in two steps: startSession registers a session with the developer
 * credentials and stores the nick the server returns, then sendText posts text under that nick and
 * hands the reply to a callback. Both calls build a fresh Rest client and a field dictionary and
 * react only to a "success" status.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalmeRia.APIs
{
	public class ApiCleverbot
	{
		const string baseUrl = "https://cleverbot.io/1.0/";
		const string createSessionUrl = "https://cleverbot.io/1.0/create";
		const string sendRequestUrl = "https://cleverbot.io/1.0/ask";

		string developerId;
		string apiKey;
		string sessionId;

		public ApiCleverbot (string user, string key)
		{
			this.developerId = user;
			this.apiKey = key;
		}

		/// <summary>
		/// The question is sent once the session exists, with the nick that the server returned.
		/// </summary>
		public static void testCleverbot ()
		{
			string user = "YOUR_CLEVERBOT_USER";
			string key = "YOUR_CLEVERBOT_KEY";

			ApiCleverbot cr = new ApiCleverbot (user, key);
			cr.startSession ("session123456", (session) => {

				Debug.LogError ("session=" + session);

				cr.sendText ("Just a small town girl", (response) => {
					Debug.LogError (response);
				});

			});

		}

		class SessionResp
		{
			internal string nick;
			internal string status;
		}

		class QuestionResp
		{
			internal string status;
			internal string response;
		}

		void startSession (string sessionId, System.Action<string> callback)
		{
			// Stored before the request, so sendText called before the callback would use the
			// requested id rather than the server's.
			this.sessionId = sessionId;

			Dictionary<string, string> headers = new Dictionary<string, string> ();
			headers.Add ("user", developerId);
			headers.Add ("key", apiKey);
			headers.Add ("nick", sessionId);

			Rest rest = new Rest (30000, false);
			rest.post<SessionResp> (createSessionUrl, headers,
				(data) => {
					if (data.status == "success") {
						// Replaces the requested id with the server's nick, which sendText then
						// sends.
						this.sessionId = data.nick;
						callback (this.sessionId);
					} else {
						// On any other status the callback is never invoked, so the caller gets no
						// result.
						Debug.LogError ("startSession data.status=" + data.status);
					}
				}
				
			);

		}

		void sendText (string text, System.Action<string> callback)
		{
			
			Dictionary<string, string> headers = new Dictionary<string, string> ();
			headers.Add ("user", developerId);
			headers.Add ("key", apiKey);
			headers.Add ("nick", sessionId);
			// Credentials, nick and question all travel in the same dictionary given to post.
			headers.Add ("text", text);

			Rest rest = new Rest (30000, false);
			rest.post<QuestionResp> (sendRequestUrl, headers,
				(data) => {
					
					if (data.status == "success") {
						callback (data.response);
					} else {
						Debug.LogError ("sendText data.status=" + data.status);
					}

				}
				
			);

		}
	}
}
