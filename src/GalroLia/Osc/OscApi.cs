/*
 * Drives a networked spherical camera over HTTP JSON endpoints under /osc. It searches candidate
 * addresses until one accepts a session, then takes pictures, polls command status and downloads
 * the image bytes. Every request runs as a Unity WWW coroutine, and completion, progress and
 * errors come back through callbacks instead of return values. A session must be started first,
 * because that step sets domain, creates the JSON writer and reader, and stores the session whose
 * sessionId later commands read. Once a session opens, camera info and state are fetched to fill
 * camModel and cameraErrorList before the caller's callback runs, and nested model classes mirror
 * the camera's JSON replies.
 */
using JsonFx.AddOns;
using JsonFx.Json;
using JsonFx.Serialization;
using CyneZo;
using JalmeRia;
using RenraVo.SimpleUi.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using UnityEngine;
#pragma warning disable 612

namespace GalroLia.Osc {

	/// <summary>
	/// Theta camera compatible OscApi
	/// http://developers.theta360.com/en/docs/v2/api_reference/
	/// 
	/// hdr with theta:
	/// http://developers.theta360.com/en/docs/v2/api_reference/options/hdr.html
	/// </summary>
	public class OscApi : MonoBehaviour {

		/// <summary>
		/// When set, OnEnable runs exampleTakePhotoTest, which connects, takes one picture and
		/// saves it.
		/// </summary>
		public bool automMakeTestImg = false;

		/// <summary>
		/// Host or IP used in every request URL. startSession2 overwrites it with whichever
		/// candidate address is being tried, so after a failed search it holds the last address
		/// attempted.
		/// </summary>
		public string domain;
		
		/// <summary>
		/// Enables a log line on each poll in execOscCmd with the percentage, URL and request body.
		/// </summary>
		public bool showDebugOutput = false;

		/// <summary>
		/// Created in startSession2 with a strategy that skips null members, so command JSON
		/// carries only the parameters a command set. Commands need startSession2 to have run first
		/// so this writer exists.
		/// </summary>
		JsonWriter toJsonWriter;
		JsonReader jsonReader;

		/// <summary>
		/// The one session this component tracks. It is set when a startSession reply deserializes,
		/// cleared by closeSession on success or failure, and closed by startSession before a new
		/// one is opened.
		/// </summary>
		OscSession activeSessionRef;

		/**
        INV => {
        manufacturer:string,
        model:string,
        serialNumber:string,
        firmwareVersion:string,
        supportUrl:string,
        endpoints:{
                    httpPort:number,
                    httpUpdatesPort:number,
                    httpsPort:number,
                    httpsUpdatesPort:number
                },
        gps:boolean,
        gyro:boolean,
        uptime:number,
        api:array.<commandName:string>,
        apiLevel:array.<number>
        }
        */
		private OscCamInfo camModel;
		//same as OscCamState._cameraError
		//2015.12.7 Theta Firmware v= 01.82
		public const string
		CALIBRATION_ERR = "COMPASS_CALIBRATION",
		NO_DATE_SET = "NO_DATE_SETTING",
		BATTERY_LOW = "BATTERY_LOW",
		BATTERY_CHARGE_FAIL = "BATTERY_CHARGE_FAIL",
		HIGH_TEMPERATURE = "HIGH_TEMPERATURE",
		UNEXPECTED_ERROR = "UNEXPECTED_ERROR",
		INTERNAL_MEM_ACCESS_FAIL = "INTERNAL_MEM_ACCESS_FAIL",
		NO_MEMORY = "NO_MEMORY",
		CARD_ACCESS_FAIL = "CARD_ACCESS_FAIL",
		VIDEO_ON ="VIDEO_ON";
		/// <summary>
		/// Null until the first state reply is handled in sendOscApiAnalytics. After that it is
		/// rebuilt on each such reply from the camera's own error strings plus BATTERY_LOW and
		/// VIDEO_ON, which are derived here.
		/// </summary>
		private List<string> cameraErrorList;

		/// <summary>
		///     want to return the session obj for given session id
		/// </summary>
		private static Action<string> onSessionRequest;

		/// <summary>
		///     want to return updated oscStatus for given commandId
		/// </summary>
		private static Action<string> onStatusRequest;

		/// <summary>
		///     returns a deserialized oscStatus corresponding to onStatusRequest invocation
		/// </summary>
		private static Action<OscStatusError> onStatusReceived;

		/// <summary>
		///     want to receive the result of a OscStatus query, call onStatusRequest
		///     with a valid session first.
		///     (Currently unused)
		/// </summary>
		private static Action<OscStatusError> onStatusQueryResult;

		/// <summary>
		/// Timeout in ms for the startSession request. It is static and mutable: waitForConnection
		/// adds STEP_SIZE after each failed search, so 500 becomes 1500 and then 2500, and the
		/// larger value persists for later searches.
		/// </summary>
		public static int DEFAULT_START_TIMEOUT = 500;
		private int STEP_SIZE = 1000;

		/// <summary>
		/// Used for ordinary commands; the byte-returning execV1 and takePicture use
		/// DEFAULT_DOWNLOAD_TIMEOUT instead.
		/// </summary>
		public const int DEFAULT_TIMEOUT = 10000;

		public const int DEFAULT_DOWNLOAD_TIMEOUT = 60000;

		#region API V1.0

		/// <summary>
		/// Serialized as the execute body {name, parameters}; callers prefix name with "camera.".
		/// </summary>
		private class OscApi_Command {
			public string name;
			public OscApi_CmdParams parameters;

			public OscApi_Command(string name) {
				this.name = name;
			}

		}

		/// <summary>
		/// Each command fills only the fields it needs; the rest stay null and are dropped by the
		/// writer.
		/// </summary>
		private class OscApi_CmdParams {
			public string sessionId;

			public string fileUri;

			public Dictionary<string,object> options;
			public List<string> optionNames;
		}

		private class OscApi_StartSessionResp {
			public string name;
			public string state;
			
			public OscSession results;
		}

		/// <summary>
		/// Deserialized from the results of a startSession reply; api is set afterwards so the
		/// session can route its calls back to the component.
		/// </summary>
		public class OscSession {
			public string sessionId;
			public int timeout;

			public OscApi api;

			/// <summary>
			/// Takes a picture and downloads it as one operation: the capture runs through the
			/// component's takePicture, the returned file URI goes to getImage, and onPictureTaken
			/// receives the image bytes. onRequestStarted, if given, receives a cancel action for
			/// each HTTP request begun along the way.
			/// </summary>
			public void takePicture(Action<byte[]> onPictureTaken,
			                        Action<float> onProgress,
			                        Action<OscStatusError> onError, Action<Action> onRequestStarted) {
				// Capture progress fills the first half of the overall range, so a capture
				// completion of 0.4 reports 0.2.
				var firstProgressListener = new Action<float>(firstProgress => {
					onProgress(0.5f * firstProgress);
				});

				// Download progress fills the second half, so a download at 0.4 reports 0.5 + 0.2
				// = 0.7.
				var secondProgressListener = new Action<float>(secondProgress => {
					onProgress(0.5f + 0.5f * secondProgress);
				});

				// Shared by the closures below; once any cancel action has run, no further
				// getImage request is started.
				var continueGetImage = true;
				// Wraps each started WWW in a cancel action for the caller. Calling it sets
				// continueGetImage to false and disposes that request in the background.
				Action<WWW> onRequestStartedWWW = www => {
					if (onRequestStarted != null) {
						onRequestStarted(new Action(() => {
							continueGetImage = false;
							www.DisposeWWWInBackground();
						}));
					}
				};
				api.takePicture(this,
				                imgUrl => {
									// The first getImage failure is retried once with the same
									// URI; only the retry's failure reaches onError.
									if(continueGetImage)
									api.getImage(imgUrl, 
					                        onPictureTaken,
					                        secondProgressListener,
					                        (a) => {
												if(continueGetImage)
					                			api.getImage(imgUrl, 
					                        		onPictureTaken, 
					                        		secondProgressListener, 
					                        		onError, 
					                        		onRequestStarted: onRequestStartedWWW);
					                },
					                onRequestStarted: onRequestStartedWWW);
				                },
				                firstProgressListener,
				                onError,
				                onRequestStarted: onRequestStartedWWW);
			}

			/// <summary>
			/// Delegates to the component, which clears activeSessionRef whether or not the camera
			/// accepts the close.
			/// </summary>
			public void closeSession(Action onSessionClosed) {
				api.closeSession(this, onSessionClosed);
			}

		}

		/// <summary>
		/// Every command shares this endpoint and the command name travels in the JSON body, so
		/// domain must already be set.
		/// </summary>
		private string getCmdExecUrl() {
			return "http://" + domain + "/osc/commands/execute";
		}
		/// <summary>
		/// Text variant: the response text goes to onResult only when it is non-empty. An empty or
		/// null body becomes an OscStatusError that has a message and no code.
		/// </summary>
		private void execV1(string commandAsJson, Action<string> onResult, Action<float> onProgress,
							Action<OscStatusError> onError, Action<WWW> onRequestStarted = null, int timeout = DEFAULT_TIMEOUT) {
			StartCoroutine(
                execOscCmd(getCmdExecUrl(), commandAsJson,
                    h => {
						if(StringExtensions.isNullOrEmpty(h.text)) {
							OscStatusError failed = new OscApi.OscStatusError();
							failed.message = "Response is null or empty";
							onError.InvokeIfNotNull(failed);
						} else {
							onResult (h.text);
						}
                    },
                    onProgress,
                    onError,
                    timeout,
                    onRequestStarted));
		}

		/// <summary>
		/// Byte variant for downloads: it always uses DEFAULT_DOWNLOAD_TIMEOUT and passes the raw
		/// body bytes without an emptiness check.
		/// </summary>
		private void execV1(string commandAsJson, Action<byte[]> onResult, Action<float> onProgress,
		                    Action<OscStatusError> onError, Action<WWW> onRequestStarted = null) {
			StartCoroutine(execOscCmd(getCmdExecUrl(), commandAsJson, h => onResult(h.bytes), onProgress, onError, DEFAULT_DOWNLOAD_TIMEOUT, onRequestStarted));
		}

		#region OscApiV2 old http requests

		/// <summary>
		/// Marked obsolete with error set to true, so no compiling code can call the methods in
		/// this region.
		/// </summary>
		[System.Obsolete("use execV1 instead", true)]
		private void execV2(string commandAsJson, Action<string> onResult, Action<float> onProgress,
		                    Action<OscStatusError> onError, Action<HTTP.Request> onRequestStarted = null) {
			postViaRequest(getCmdExecUrl(), commandAsJson, onResult, onProgress, onError,DEFAULT_TIMEOUT, onRequestStarted);
		}

		[System.Obsolete("use execV1 instead", true)]
		private void execV2(string commandAsJson, Action<byte[]> onResult, Action<float> onProgress,
		                    Action<OscStatusError> onError) {
			postViaRequest(getCmdExecUrl(),
			               commandAsJson,
			               (HTTP.Response r) => {
				if (r == null)
					onError.InvokeIfNotNull(createOscStatusError("execV2: Response=null"));
				else {
					var bytes = r.bytes;
					 onResult(bytes);
					}
				},
			               onProgress,
			               onError,
			               DEFAULT_DOWNLOAD_TIMEOUT,
			               null);
			}

		[System.Obsolete("use execOscCmd instead", true)]
		private void postViaRequest(string url, string commandAsJson, Action<string> onResult, Action<float> onProgress,
		                            Action<OscStatusError> onError, int timeOutInMs, Action<HTTP.Request> onRequestStarted = null) {
			postViaRequest(url, commandAsJson, (HTTP.Response r) => {
				if (r == null)
					onResult(null);
				else 
					onResult(r.Text);
			}, onProgress, onError, timeOutInMs, onRequestStarted);
		}

		[System.Obsolete("use execOscCmd instead", true)]
		private void postViaRequest(string url, string commandAsJson, Action<HTTP.Response> onResult, Action<float> onProgress,
		                            Action<OscStatusError> onError, int timeOutInMs, Action<HTTP.Request> onRequestStarted = null) {
			// Posts the command text with the HTTP.Request helper. The completion callback reports
			// request.exception as a connectionLost error, otherwise it passes the response on.
			var request = new HTTP.Request("POST", url);
			request.Text = commandAsJson;
			request.Send(a => {
				if (request.exception != null)
					onError.InvokeIfNotNull(createOscStatusError(request.exception.ToString()));
				else {
						onResult(request.response);
					}
				},
                    timeOutInMs);
			// onRequestStarted receives the request after Send, so the caller can hold it while it
			// runs.
			if (onRequestStarted != null) {
				onRequestStarted(request);
			}
		}

		#endregion


		/// <summary>
		/// Transport failures and timeouts are reported with code "connectionLost", and message
		/// holds the underlying error text.
		/// </summary>
		private OscStatusError createOscStatusError(string exception) {
			return new OscStatusError() {
				code = "connectionLost",
				message = exception
			};
		}

		#region OscApiV2 with UnityWebRequest
		//Obsolete until UnityWebRequest is stable enough to be used on iOS
		[System.Obsolete("Obsolete until UnityWebRequest is stable enough to be used on iOS", true)]
		private IEnumerator execOscCmd(string url, string commandAsJson, Action<UnityEngine.Networking.UnityWebRequest> onResult, Action<float> onProgress, Action<OscStatusError> onError) {
			// UnityWebRequest form, which also sets a JSON content type. It polls progress every
			// 0.05 s until the request finishes or reports a network error, then parses the body
			// of a failed request for its error.
			var www = new UnityEngine.Networking.UnityWebRequest(url, "POST");
			www.uploadHandler = new UnityEngine.Networking.UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(commandAsJson));
			www.SetRequestHeader("Content-Type", "application/json");
			www.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
			AsyncOperation request = www.Send();

			var waitTask = new WaitForSeconds(0.05f);

			onProgress.InvokeIfNotNull(0.0f);
			while (!request.isDone && !www.isNetworkError) {
				onProgress.InvokeIfNotNull(request.progress);

				yield return waitTask;
			}
			onProgress.InvokeIfNotNull(1.0f);

			if (www.isNetworkError) {
				var resp = Rest.castTo<OscStatusResponse>(www.downloadHandler.text);
				onError (resp.error);
				onResult (null);
			} else {
				onResult (www);
			}

			yield return null;
		}

		#endregion


		#region OscApiV2 with Unity WWW

		/// <summary>
		/// Starts at negative infinity, so the first error always triggers a state and info
		/// request.
		/// </summary>
		private float errorDetailsRequestedAt = float.NegativeInfinity;

		/// <summary>
		/// Logs an error's code and message. At most once per DEFAULT_TIMEOUT/1000 = 10 seconds it
		/// also requests camera state and info, and logs them when they arrive, after this method
		/// has returned.
		/// </summary>
		void showLogError (OscStatusError error) {
			if (error == null)
				return;
			
			string stateString = string.Empty;
			string infoString = string.Empty;
			if (Time.time - errorDetailsRequestedAt >= DEFAULT_TIMEOUT / 1000f) {
			errorDetailsRequestedAt = Time.time;
			// The detail strings are built and logged inside the callbacks; stateString and
			// infoString in this method stay empty.
			getCamState (state => {
				stateString = "sessionId"+ state.state.sessionId
						+ "; storageChanged(true means sdcard is inserted)"+ state.state.storageChanged
						+ "; Battery level: " + state.state.getChargerState()
						+ "; CaptureStatus " + state.state._captureStatus
						+ "; RecordedTime " + state.state._recordedTime
						+ "; RecordableTime" + state.state._recordableTime
						+ "; LatestFileUri" + state.state._latestFileUri
						+ "; ApiVersion" + state.state._apiVersion + ";"; 
				Log.e ("states: " + stateString);
			});
			getCamInfo (info => {
				infoString = "manufacturer " + info.manufacturer 
						+ "; model: " + info.model
						+ "; serialNumber: "+ info.serialNumber
						+ "; firmwareVersion: " + info.firmwareVersion
						+ "; supportUrl: "+ info.supportUrl
						+ "; uptime: "+ info.uptime
						+ "; captureMode: " + info.captureMode + ";";
				Log.e ("cam infos: " + infoString);
			});
			}

			Log.e ("Error while taking photo code:" + error.code 
				+ ",message: " + error.message);
		}
		//fyi https://docs.unity3d.com/ScriptReference/WWW.html
		private IEnumerator execOscCmd(string url, string commandAsJson, Action<WWW> onResult, Action<float> onProgress, Action<OscStatusError> onError, int timeOutInMs, Action<WWW> onRequestStarted, string method = "POST") {
			// Runs one HTTP request as a coroutine: a GET when method is "GET", otherwise a POST
			// with the JSON body. It polls every 0.05 s, reporting progress, until the request is
			// done or the elapsed time reaches timeOutInMs. It then reports one outcome through
			// onResult, onError or a log line.
			WWW www;
			if (method == "GET") {
				www = new WWW (url);
			} else {
				// An empty body is replaced by a single zero byte so the request still goes out as
				// a POST with data; such calls get no JSON content type header.
				if (commandAsJson == string.Empty) {
					www = new WWW (url, new byte[1]);	
				} else {
					var headers = new Dictionary<string,string> ();
					headers.Add ("Content-Type", "application/json");
					byte[] bytes = Encoding.UTF8.GetBytes(commandAsJson);
					www = new WWW (url, bytes, headers);
				}
			}

			if (onProgress != null)
				onProgress(0);

			var t = 0f;
			// The caller receives the WWW before the first poll and can dispose it to cancel.
			if (onRequestStarted != null)
				onRequestStarted(www);
			
			// Elapsed time accumulates from Time.time differences in ms. For example, with a 10000
			// ms timeout and each 0.05 s wait taking one interval, the loop stops after about 200
			// polls.
			float lastTimestamp = Time.time;
			var waitTask = new WaitForSeconds(0.05f);

			while (www != null && !www.isDone && t < timeOutInMs) {
				var currentTimestamp = Time.time;
				t += (currentTimestamp - lastTimestamp) * 1000;
				lastTimestamp = currentTimestamp;

				if (onProgress != null)
					onProgress(www.progress);

				yield return waitTask;
				if (showDebugOutput)
					Debug.Log ("execOscCmd: " + (www.progress * 100) + "% : " + url + " - " + commandAsJson);

			}

			if (onProgress != null)
				onProgress(1);

			if (!string.IsNullOrEmpty(www.error)) {
				if(!StringExtensions.isNullOrEmpty (www.text)) {
					try {
						var statusError = Rest.castTo<OscStatusResponse> (www.text);
						this.showLogError (statusError.error);
						onError.InvokeIfNotNull(statusError.error);
					} catch (Exception ex) {
						Log.e("failed to process www.text="+www.text,ex);

						if(onError != null)
							onError(createOscStatusError(www.error));
						else
							Log.e("execOscCmd Error: " + (www.progress * 100) + "% : " + www.error + " " + (www.progress * 100) + "% : " + url + " - " + commandAsJson);
					}
				} else if(onError != null)
					onError(createOscStatusError(www.error));
				else
					Log.e("execOscCmd Error: " + (www.progress * 100) + "% : " + www.error + " " + (www.progress * 100) + "% : " + url + " - " + commandAsJson);

			}else if (t >= timeOutInMs) {
				// Reached when the loop ran out of time with no error string. The pending request
				// is disposed and the elapsed ms go into the error message.
				www.DisposeWWWInBackground();
				if(onError != null)
					onError(createOscStatusError("Timeout after " + t + "ms"));
				else
					Log.e("execOscCmd timeOut: " + (www.progress * 100) + "% : " + url + " - " + commandAsJson);
			} else {
				onResult(www);
			}
			yield return null;
		}

		#endregion


		/// <summary>
		/// Returns null until a session has been started, and again after closeSession.
		/// </summary>
		public OscSession GetSession() {
			return activeSessionRef;
		}

		public bool isConnectedToCamera() {
			return activeSessionRef != null;
		}

		public static OscApi instance(bool createIfNull = true) {
            return Singleton.instance<OscApi>(createIfNull);
        }

		/// <summary>
		/// The self-test runs only if automMakeTestImg was set before the component is enabled.
		/// </summary>
		public void OnEnable() {
			if(automMakeTestImg)
				exampleTakePhotoTest(this);
		}

		/// <summary>
		/// Closes any open session without a callback, then stops every coroutine of this
		/// component, ending pending requests and status polling.
		/// </summary>
		public void OnDisable() {
			if (activeSessionRef != null) {
				activeSessionRef.closeSession(null);
			}

			try {
				this.StopAllCoroutines();
			} catch (Exception) {
				//maybe unity api bug
			}
		}

		/// <summary>
		/// Waits for a session with up to five connection attempts, then fetches the state and
		/// takes a picture. It saves the picture under a name built from "img", the current time
		/// via toUnixTimestamp and ".jpg", then closes the session and opens the folder.
		/// </summary>
		public static void exampleTakePhotoTest(OscApi api) {
			var folder = RenraVo.SimpleUi.Util.IO.getFolderForUserFriendlyInteraction ("testFolder exampleTakePhotoTest");
			Action<OscSession> gotSession=null;
			gotSession=s=>{
                api.getCamState(stateRep => {
                    var state = stateRep.state;
                    s.takePicture(jpgBytes => {
						var fileName = "img" + System.DateTime.Now.toUnixTimestamp() + ".jpg";
						var file = folder.getChild(fileName);
						RenraVo.SimpleUi.Util.IO.saveToFile (file, jpgBytes);

						s.closeSession(null);
						ShareHelper.openFile(folder);
                    }, progress => {

                    }, e => {
						Log.e("Error while taking picture! code: " + e.code + ", message: " + e.message);
                    }, null);
                });
			};

			api.waitForConnection (gotSession, retryCounter:5);
		}

		/// <summary>
		/// Repeats the address search until a session opens. Each failed search adds STEP_SIZE to
		/// DEFAULT_START_TIMEOUT and decrements retryCounter, and the search repeats while the
		/// counter is not zero. With 5 there are at most five searches; with the default -1 the
		/// counter goes -2, -3 and so on, so searching continues until a camera answers or the
		/// component is disabled.
		/// </summary>
		public void waitForConnection(Action<OscSession> onConnected, int retryCounter = -1) {

			startSession (
				onConnected,
				onCamNotFound: () => {
					DEFAULT_START_TIMEOUT += STEP_SIZE;
					retryCounter --;
					if(retryCounter != 0)
						waitForConnection(onConnected, retryCounter:retryCounter);
				});
		}

		[System.Obsolete("Dont use, might cause Android devices to crash", true)]
		public static string GetDefaultGateway() {
			try {
				var card = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault();
				if (card == null)
					return null;

				var address = card.GetIPProperties().GatewayAddresses.FirstOrDefault();
				var domain = address.Address.ToString();

				if (domain == null || domain.Equals("0.0.0.0")) {
					throw new Exception("invalid domain=" + domain);
				}

				return domain;
			} catch (Exception) {
				var domain = "192.168.1.1";
				return domain;
			}
		}

		/// <summary>
		/// Sends the device's local time with its UTC offset as the dateTimeZone option: a
		/// colon-separated date, then the time and an offset such as +02:00. onCamStateReceived
		/// gets true both when the camera replies and when the request fails. Requires
		/// activeSessionRef to be set.
		/// </summary>
		public void setCameraDate(Action<bool> onCamStateReceived = null) {
			var cmd_setOptions = new OscApi_Command("camera." + "setOptions");
			cmd_setOptions.parameters = new OscApi_CmdParams();
			cmd_setOptions.parameters.sessionId = this.activeSessionRef.sessionId;
			var dateTimeZone= DateTime.Now.ToString("yyyy:MM:dd HH:mm:sszzz");
			cmd_setOptions.parameters.options = new Dictionary<string, object>();
			cmd_setOptions.parameters.options.Add("dateTimeZone", dateTimeZone);
			execV1(toJsonWriter.Write(cmd_setOptions),
			    jsonResp => {
					if(onCamStateReceived != null)
						onCamStateReceived(true);
				}
			    ,
			    null,
				error => {
					if(onCamStateReceived != null)
						onCamStateReceived(true);
				}, null, DEFAULT_TIMEOUT);
		}

		/// <summary>
		/// Requests the hdr and hdrSupport options on the active session; the reply is received and
		/// discarded.
		/// </summary>
		public void getHDROptions() {
			var cmd_getOptions = new OscApi_Command("camera." + "getOptions");
			cmd_getOptions.parameters = new OscApi_CmdParams();
			cmd_getOptions.parameters.sessionId = this.activeSessionRef.sessionId;
			cmd_getOptions.parameters.optionNames = new List<string> ();
			cmd_getOptions.parameters.optionNames.Add("hdr");
			cmd_getOptions.parameters.optionNames.Add("hdrSupport");
			execV1(toJsonWriter.Write(cmd_getOptions), jsonResp => {
			},null, null, null, DEFAULT_TIMEOUT);
		}

		/// <summary>
		/// Sets the hdr option on the active session; neither the reply nor any error is reported
		/// back.
		/// </summary>
		public void enableHDR(bool useHDR) {
			var cmd_setOptions = new OscApi_Command("camera." + "setOptions");
			cmd_setOptions.parameters = new OscApi_CmdParams();
			cmd_setOptions.parameters.sessionId = this.activeSessionRef.sessionId;
			cmd_setOptions.parameters.options = new Dictionary<string, object>();
			cmd_setOptions.parameters.options.Add("hdr", useHDR);
			execV1(toJsonWriter.Write(cmd_setOptions), jsonResp => {
			},null, null, null, DEFAULT_TIMEOUT);
		}

		/// <summary>
		/// Sends camera.getImage for a file URI and hands the raw response bytes to
		/// onImageReceived. No session id is sent with this command.
		/// </summary>
		private void getImage(string imgUrl, Action<byte[]> onImageReceived, Action<float> onProgress,
							        Action<OscStatusError> onError, Action<WWW> onRequestStarted = null) {
			var cmd_getImage = new OscApi_Command("camera." + "getImage");
			cmd_getImage.parameters = new OscApi_CmdParams();
			cmd_getImage.parameters.fileUri = imgUrl;

			execV1(toJsonWriter.Write(cmd_getImage),bytes => onImageReceived(bytes), onProgress, onError, onRequestStarted);

		}

		/// <summary>
		/// Sends camera.takePicture; the reply is a command status whose id is polled until the
		/// picture is ready. If the first polling run fails, it is restarted once from the same
		/// initial status, and only then do errors reach onError.
		/// </summary>
		private void takePicture(OscSession s,
			                        Action<string> onPictureTaken,
			                        Action<float> onProgress,
			                        Action<OscStatusError> onError, 
									Action<WWW> onRequestStarted = null) {
			var cmd_takePicture = new OscApi_Command("camera." + "takePicture");
			
			cmd_takePicture.parameters = new OscApi_CmdParams();
			cmd_takePicture.parameters.sessionId = s.sessionId;
			
			execV1(toJsonWriter.Write(cmd_takePicture), 
			    jsonResp => {
				
				var status = jsonReader.Read<OscStatus> (jsonResp);
				
				waitUntilPictureProcessed(status, onPictureTaken, onProgress, a => {
					
					//often happens when the camera is not ready yet
					waitUntilPictureProcessed(status, onPictureTaken, onProgress, onError);
				});
					
			},onProgress,onError, onRequestStarted, DEFAULT_DOWNLOAD_TIMEOUT);
		}

		/// <summary>
		/// Polls recursively. An error state goes to onError; an inProgress state reports its
		/// completion value, fetches a fresh status and feeds it back into this method; a status
		/// with a fileUri ends in onPictureTaken. A status matching none of these, such as "done"
		/// with no file URI, ends the loop with no callback.
		/// </summary>
		private void waitUntilPictureProcessed (OscStatus currentStatus,
		Action<string> onPictureTaken,
		Action<float> onProgress,
		Action<OscStatusError> onError) {

			// A null status ends the operation with a connectionLost error, after filling progress
			// to 1.
			if (currentStatus == null) {
				onProgress(1f);
				onError.InvokeIfNotNull(createOscStatusError("waitUntilPictureProcessed: currentStatus=null"));
				return;
			} 
			if (currentStatus.isInErrorState()) {
				currentStatus.printOutException();
				if(onError != null)
						onError (currentStatus.error);
			} 
			else if (currentStatus.isInProgess ()) {
				if(onProgress != null)
						onProgress (currentStatus.progress.completion);
				
				updateCmdStatus (currentStatus, newStatus => {
					waitUntilPictureProcessed (newStatus, onPictureTaken, onProgress, onError);
				}, onProgress, onError);
			}
			else if(currentStatus.takenPictureNowAvailable()) {
				onPictureTaken (currentStatus.results.fileUri);
			}
		}

		/// <summary>
		/// Posts {id} to the status endpoint and passes the deserialized reply on. The status
		/// request's own progress is not reported, and failures go to onError.
		/// </summary>
		public void updateCmdStatus (OscStatus currentCmdStatus, Action<OscStatus> onNewStatusReceived, Action<float> onProgress,
			Action<OscStatusError> onError) {
			var cmd = new OscApi_StatusRequest (currentCmdStatus.id);
			var url = "http://" + domain + "/osc/commands/status";
			StartCoroutine(execOscCmd(url, toJsonWriter.Write(cmd), www =>  {
				var respAsJson = www.text;
				var newStatus = jsonReader.Read<OscStatus>(respAsJson);
				onNewStatusReceived (newStatus);
			}, onProgress: null, onError: onError, timeOutInMs: DEFAULT_TIMEOUT, onRequestStarted: null, method: "POST"));
		}

		/// <summary>
		/// Returns the live list, or null before any state reply has been handled.
		/// </summary>
		public List<string> getAllCamErrors() {
			return cameraErrorList;
		}

		/// <summary>
		/// Sends the info and state requests together. The info callback tracks camera details and
		/// stores camModel; the state callback tracks state, rebuilds cameraErrorList and finally
		/// calls OnCamStateRetrieved, which also runs if the state request fails. Reply order is
		/// not fixed, so the state callback sees this info reply's camModel only if that reply
		/// arrived first.
		/// </summary>
		private void sendOscApiAnalytics(Action OnCamStateRetrieved) {

			getCamInfo(info => {
				try{
					AnalyticsHelper.TrackEvent ("OscApi-info", "manufacturer", info.manufacturer);
					AnalyticsHelper.TrackEvent ("OscApi-info", "model", info.model);
					AnalyticsHelper.TrackEvent ("OscApi-info", "serialNumber", info.serialNumber);
					AnalyticsHelper.TrackEvent ("OscApi-info", "firmwareVersion", info.firmwareVersion);
					AnalyticsHelper.TrackEvent ("OscApi-info", "supportUrl", info.supportUrl);

					AnalyticsHelper.TrackEvent ("OscApi-info", "endpoints.httpPort", info.endpoints.httpPort + "");
					AnalyticsHelper.TrackEvent ("OscApi-info", "endpoints.httpUpdatesPort", info.endpoints.httpUpdatesPort + "");
					AnalyticsHelper.TrackEvent ("OscApi-info", "endpoints.httpsPort", info.endpoints.httpsPort + "");
					AnalyticsHelper.TrackEvent ("OscApi-info", "endpoints.httpsUpdatesPort", info.endpoints.httpsUpdatesPort + "");

					AnalyticsHelper.TrackEvent ("OscApi-info", "gps", info.gps + "");
					AnalyticsHelper.TrackEvent ("OscApi-info", "gyro", info.gyro + "");
					AnalyticsHelper.TrackEvent ("OscApi-info", "uptime", "uptime", (int)info.uptime);

					// A missing api list makes this loop throw; the catch below logs it, and
					// camModel then keeps its previous value.
					foreach (var cmd in info.api) {
						AnalyticsHelper.TrackEvent ("OscApi-info", "api", cmd);
					}

					camModel = info;
				}catch(Exception ex){
					Log.e ("Error in OscApi:getCamInfo: " + ex);
				}
			});
			getCamState (stateRep => {
				try {
					AnalyticsHelper.TrackEvent ("OscApi-state", "fingerprint", stateRep.fingerprint);

					var state = stateRep.state;
					AnalyticsHelper.TrackEvent ("OscApi-state", "sessionId", state.sessionId);
					AnalyticsHelper.TrackEvent ("OscApi-state", "batteryLevel", "batteryLevel", Convert.ToInt32(state.batteryLevel * 100));
					AnalyticsHelper.TrackEvent ("OscApi-state", "storageChanged", state.storageChanged + "");


					var chargeState = state.getChargerState();
					if (!string.IsNullOrEmpty(chargeState))
						AnalyticsHelper.TrackEvent ("OscApi-state", "chargeState", chargeState);

					// A new list is created for each state reply, so errors from earlier replies
					// don't carry over.
					this.cameraErrorList = new List<string>();
					var camErrors = state._cameraError;
					if (!camErrors.isNullOrEmpty ()) {
						
						string camNameVersion = string.Empty;
						if (camModel != null)
							camNameVersion = ", " + camModel.model + " : " + camModel.firmwareVersion;

						foreach (string cameraError in camErrors) {
							Log.e ("camera " + camNameVersion + " reported cameraError: " + cameraError);
							AnalyticsHelper.TrackEvent ("OscApi-state", "cameraError", cameraError);

						}
						cameraErrorList.AddRange(camErrors);
						// A camera that reports no date setting, matched case-insensitively, gets
						// the device time pushed to it.
						if (camErrors.Contains(NO_DATE_SET,StringComparer.OrdinalIgnoreCase)) {
							setCameraDate();
						}
					}

					// batteryLevel is treated as a fraction: at or below 0.33, BATTERY_LOW is
					// added even if the camera reported no error.
					if(state.batteryLevel <= 0.33f)
						cameraErrorList.Add(BATTERY_LOW);

					// captureMode comes from camModel, so VIDEO_ON is detected only when an info
					// reply was stored beforehand.
					var captureMode = getCaptureMode();
					if(!StringExtensions.isNullOrEmpty(captureMode) && captureMode.ToString().Equals("video")) {
						Log.e("state.captureMode: " + captureMode);
						cameraErrorList.Add(VIDEO_ON);
					}
					// OnCamStateRetrieved runs once per state request: here, in the catch below,
					// or as onFailed when the request fails.
					OnCamStateRetrieved.InvokeIfNotNull();
				} catch (Exception ex) {
					Log.e("catched Error in OscApi: getCamState: "+ex);
					OnCamStateRetrieved.InvokeIfNotNull();
				}
			}, OnCamStateRetrieved);
		}

		/// <summary>
		/// Returns null when no info has been stored or the stored info has no capture mode.
		/// </summary>
		private string getCaptureMode() {
			if (camModel == null || camModel.captureMode.isNullOrEmpty())
				return null;

			return camModel.captureMode;
		}

		/// <summary>
		/// Sends a GET to the info endpoint. On failure the error is only logged, and
		/// onCamInfoReceived is not called.
		/// </summary>
		public void getCamInfo(Action<OscCamInfo> onCamInfoReceived) {
			var url = "http://" + domain + "/osc/info";
			var jsonBody = string.Empty;
			StartCoroutine(execOscCmd(url, jsonBody, www => {
				var respAsJson = www.text;
				onCamInfoReceived (jsonReader.Read<OscCamInfo>(respAsJson));
			}, null, e => {
                Log.e("getCamInfo: Error! code: " + e.code + ", message: " + e.message);
			},DEFAULT_TIMEOUT, null, method:"GET"));
		}

		/// <summary>
		/// Public form with no failure callback, so errors are only logged.
		/// </summary>
		public void getCamState(Action<OscApi_StateResp> onCamStateReceived) {
			getCamState(onCamStateReceived, null);
		}

		/// <summary>
		/// onFailed runs after a failed state request has been logged.
		/// </summary>
		private void getCamState(Action<OscApi_StateResp> onCamStateReceived, Action onFailed) {
			//http://developers.theta360.com/en/docs/v2.1/api_reference/state_model/index.html
			var url = "http://" + domain + "/osc/state";
			// The state endpoint is called as a POST with an empty body, which execOscCmd turns
			// into a one-byte body.
			var jsonBody = string.Empty;
			StartCoroutine(execOscCmd(url, jsonBody, www => {
				var respAsJson = www.text;
				onCamStateReceived (jsonReader.Read<OscApi_StateResp>(respAsJson));
			}, null, e => {
                Log.e("getCamInfo: Error! code: " + e.code + ", message: " + e.message);
				onFailed.InvokeIfNotNull();
				}, DEFAULT_TIMEOUT, null, method:"POST"));
		}

		/// <summary>
		/// Sends camera.closeSession for s. Whether the camera replies or the request fails,
		/// activeSessionRef is cleared and onSessionClosed runs, so callers continue either way.
		/// </summary>
		private void closeSession(OscSession s, Action onSessionClosed) {
			Debug.Log ("closing OscApi Session");
			
			var closeSession = new OscApi_Command("camera." + "closeSession");
			closeSession.parameters = new OscApi_CmdParams();
			closeSession.parameters.sessionId = s.sessionId;
			Exception stacktrace = new Exception("closeSession(...)"); 
			execV1(toJsonWriter.Write(closeSession),
			    jsonResp => {
					activeSessionRef = null;
					if (onSessionClosed != null) {
						onSessionClosed();
					}
				},null,
			    e => {
					Log.e("code: " + e.code+",msg: " + e.message,stacktrace);
					activeSessionRef = null;
					if (onSessionClosed != null) {
						onSessionClosed();
					}
				}
				, null, DEFAULT_TIMEOUT);
		}

		/// <summary>
		/// Starts the address search with the current domain and the built-in candidates.
		/// </summary>
		public void startSession(Action<OscSession> onSessionStarted,
			                            Action onCamNotFound) {
			startSession (new Queue<string> (), onSessionStarted,  onCamNotFound);
		}

		/// <summary>
		/// Builds the candidate queue: the current domain first if set, then fixed fallback
		/// addresses. Each address is added only if not already present, so a caller's queue keeps
		/// its order with no duplicates. Addresses are then tried one at a time.
		/// </summary>
		public void startSession(Queue<string> possibleDomains,
			                            Action<OscSession> onSessionStarted,
			                            Action onCamNotFound) {

			if(!string.IsNullOrEmpty(domain) && !possibleDomains.Contains(domain))
				possibleDomains.Enqueue (domain);
			if(!possibleDomains.Contains("192.168.1.1"))
				possibleDomains.Enqueue (	"192.168.1.1");//theta 360

			if(!possibleDomains.Contains("192.168.107.1"))
				possibleDomains.Enqueue (	"192.168.107.1");//ricoh?

			if(!possibleDomains.Contains("192.168.0.100"))
				possibleDomains.Enqueue (	"192.168.0.100");//dxg camera like guiee

			if(!possibleDomains.Contains("10.15.1.1"))
				possibleDomains.Enqueue (	"10.15.1.1");

			if(!possibleDomains.Contains("192.168.43.1"))
				possibleDomains.Enqueue (	"192.168.43.1");

			tryNextDomain (onSessionStarted, onCamNotFound, possibleDomains);
		}

		/// <summary>
		/// Tries every address at once, and onCamNotFound runs once the failure count reaches the
		/// queue length. A success arriving while a session is already active only copies its
		/// sessionId into that session.
		/// </summary>
		[System.Obsolete("The problem with this version is that the camera starts multiple sessions and cant handle these")]
		private void tryAllDomains(Action<OscSession> onSessionStarted,
		                            Action onCamNotFound,
		                            Queue<string> possibleDomains) {
			var failedDomainsCount = 0;
			this.activeSessionRef = null;
			if (possibleDomains.Count > 0) {
				foreach (var d in possibleDomains) {
					tryDomainInBackground (d, s=>{
						if(this.activeSessionRef != null) {
							//this means that another thread
							//already started a session
							this.activeSessionRef.sessionId = s.sessionId;
						}else{
							onSessionStarted(s);
						}

					}, () => {

						failedDomainsCount++;
						if(failedDomainsCount >= possibleDomains.Count ) {
							onCamNotFound ();
						}
					});
				}
			} else {
				onCamNotFound ();
			}
		}

		/// <summary>
		/// Defers startSession for one address to the next update; exceptions from scheduling are
		/// logged as warnings.
		/// </summary>
		private void tryDomainInBackground(string domainUrl,
			                                    Action<OscSession> onSessionStarted,
			                                    Action camNotFoundCounterCallback) {
			try {
				this.execOnNextUpdate(()=> {
					startSession(domainUrl, onSessionStarted, camNotFoundCounterCallback);				
				});
			} catch(Exception ex) {
                Debug.LogWarning(string.Empty + ex);
			}
		}

		/// <summary>
		/// Dequeues one address and starts a session there. Its not-found callback, or an exception
		/// thrown synchronously, moves on to the next address, and an empty queue ends the search
		/// with onCamNotFound. The queue is consumed, so a caller's queue is empty afterwards if
		/// nothing answered.
		/// </summary>
		private void tryNextDomain (Action<OscSession> onSessionStarted,
			                                     Action onCamNotFound,
			                                     Queue<string> possibleDomains) {
			if (possibleDomains.Count > 0) {
				var domain = possibleDomains.Dequeue ();
				try {
					startSession (domain, onSessionStarted, () => {
						tryNextDomain (onSessionStarted, onCamNotFound, possibleDomains);
					});
				} catch (Exception) {
					//camera not there
					tryNextDomain (onSessionStarted, onCamNotFound, possibleDomains);
				}

			} else {
				onCamNotFound ();
			}
		}

		/// <summary>
		/// Does nothing while the component is disabled, and then no callback runs. Otherwise, on
		/// the next update it closes any open session, waits one more update and only then sends
		/// startSession, so an open session is closed before a new one is requested.
		/// </summary>
		private void startSession(string domain,
			                                   Action<OscSession> onSessionStarted,
			                                   Action onCamNotFound) {
			if (!enabled)
				return;
			
			MonoCommandFactory.execOnNextUpdate (this.gameObject, () => {
				if (activeSessionRef != null) {
					activeSessionRef.closeSession(() => {
						MonoCommandFactory.execOnNextUpdate(this.gameObject, ()=> {
							startSession2 (domain, onSessionStarted, onCamNotFound);
						});
					});
				} else {
					startSession2 (domain, onSessionStarted, onCamNotFound);
				}
			});
		}


		/// <summary>
		/// Points domain at the candidate before sending, because getCmdExecUrl reads it, and
		/// recreates the JSON writer and reader that all later commands use. The request uses
		/// DEFAULT_START_TIMEOUT. A request error calls onCamNotFound at once, while missing
		/// results or unreadable JSON call it on the next update.
		/// </summary>
		private void startSession2 (string domain, Action<OscSession> onSessionStarted, Action onCamNotFound) {
			this.domain = domain;
			toJsonWriter = new JsonWriter(new DataWriterSettings(new SkipNullJsonResolverStrategy()));
			jsonReader = IO.newDefaultJsonReader();
			var startSession = new OscApi_Command("camera." + "startSession");
			startSession.parameters = new OscApi_CmdParams();
			Action onCamNotFoundAction = () => onCamNotFound();

			execV1(toJsonWriter.Write(startSession), 
			    jsonResp => {
				if(this.gameObject == null) {
					return;
				}
				if(jsonResp == null) {
					MonoCommandFactory.execOnNextUpdate(this.gameObject, onCamNotFoundAction);
					return;
				}
				
				try{
					var startSessionResp = jsonReader.Read<OscApi_StartSessionResp>(jsonResp);
					
					var newSession = startSessionResp.results;
					if (newSession == null) {
						MonoCommandFactory.execOnNextUpdate(this.gameObject, onCamNotFoundAction);
						return;
					}
					// The new session becomes the active one before any callback runs, so commands
					// sent during the analytics step can use its sessionId.
					this.activeSessionRef = newSession;
					newSession.api = this;

					CyneZo.AnalyticsHelper.TrackEvent("OscApi", "Theta reached at " + domain);

					// onSessionStarted is called once sendOscApiAnalytics has handled the state
					// request, whether it got a reply or failed. It is called directly only if
					// starting the analytics throws.
					try{
						this.sendOscApiAnalytics(()=>{
							onSessionStarted(newSession);
						});
						
						// HDR is set from the stored setting right after the analytics requests
						// are sent, without waiting for their replies.
						enableHDR(JobWalkSettings.getHDREnabled());
					}catch(Exception ex) {
						Log.e(ex);
						onSessionStarted(newSession);
					}
					
				} catch (DeserializationException) {
					CyneZo.AnalyticsHelper.TrackEvent("OscApi", "startSession failed", "Failed at domain=" + domain);
					MonoCommandFactory.execOnNextUpdate(this.gameObject, onCamNotFoundAction);
				}
				
			},null, 
			    a => {
					onCamNotFoundAction();
				}, null, DEFAULT_START_TIMEOUT);
		}

		#endregion

		#region models

		//State object
		//http://developers.theta360.com/en/docs/v2/state_model/
		public class OscCamState {
			public string sessionId;
			/// <summary>
			/// Treated as a fraction: analytics sends it times 100 as an int, so 0.67 becomes 67.
			/// </summary>
			public float batteryLevel;
			[System.Obsolete("Use getChargerState instead")]
			public string _batteryState;//obsolete
			[System.Obsolete("Use getChargerState instead")]
			public string _chargeState;
			public bool storageChanged;
			public List<string> _cameraError;
			public int[] apiLevel;
			public string _captureStatus;
			public int _recordedTime;
			public int _recordableTime;
			public string _latestFileUri;
			public int _apiVersion;

			/// <summary>
			/// Prefers _batteryState when it is non-empty; otherwise returns _chargeState, which
			/// may be null.
			/// </summary>
			public string getChargerState () {
				if (!StringExtensions.isNullOrEmpty(_batteryState))
					return _batteryState;
				else
					return _chargeState;
			}
		}

		/// <summary>
		/// Reply of the state endpoint: a fingerprint plus the state object.
		/// </summary>
		public class OscApi_StateResp {
			public string fingerprint;
			public OscCamState state;
		}

		#region Caminfo
		/**
        INV => {
        manufacturer:string,
        model:string,
        serialNumber:string,
        firmwareVersion:string,
        supportUrl:string,
        endpoints:{
                    httpPort:number,
                    httpUpdatesPort:number,
                    httpsPort:number,
                    httpsUpdatesPort:number
                },
        gps:boolean,
        gyro:boolean,
        uptime:number,
        api:array.<commandName:string>,
        apiLevel:array.<number>
        }
        */

		public class OscCamInfoEndpoints {
			/// <summary>
			/// Ports from the info reply; analytics sends them as strings.
			/// </summary>
			public long httpPort;
			public long httpUpdatesPort;
			public long httpsPort;
			public long httpsUpdatesPort;
		}

		/// <summary>
		/// Reply of the info endpoint; captureMode is what getCaptureMode reads to detect video
		/// mode.
		/// </summary>
		public class OscCamInfo {
			public string manufacturer;
			public string model;
			public string serialNumber;
			public string firmwareVersion;
			public string supportUrl;
			public OscCamInfoEndpoints endpoints;
			public bool gps;
			public bool gyro;
			public long uptime;
			public string captureMode;
			public List<string> api;
			public int[] apiLevel;
			public string _captureStatus;
			public int _recordedTime;
			public int _recordableTime;
			public string _latestFileUri;
			public int _apiVersion;
		}

		#endregion

		/// <summary>
		/// Body of a status request, holding only the id of the command being polled.
		/// </summary>
		private class OscApi_StatusRequest {
			public string id;

			public OscApi_StatusRequest (string commandId) {
				this.id = commandId;
			}
		}

		/// <summary>
		/// Command status reply. state is matched against "done", "error" and "inProgress"; results
		/// holds the file URI once a picture is ready, and progress holds the completion value
		/// while the command runs.
		/// </summary>
		public class OscStatus {
			public string name;
			public string state;
			public string id;
			public OscStatusResult results;
			public OscStatusError error;
			public OscStatusProgress progress;

			internal bool takenPictureNowAvailable() {
				var isAvail = results != null && !StringExtensions.isNullOrEmpty (results.fileUri);
				return isAvail;
			}

			bool isDone() {
				return "done".Equals(state);
			}
			internal bool isInErrorState() {
				return "error".Equals(state);
			}

			internal bool isInProgess() {
				return "inProgress".Equals(state);
			}

			/// <summary>
			/// Logs the error and returns true, or returns false when there is no error.
			/// </summary>
			internal bool printOutException () {
				if (error == null)
					return false;

				Log.e ("error code: " + error.code + ",msg: " + error.message);
				return true;
			}
		}


		public class OscStatusResult {
			public string fileUri;
		}
		public class OscStatusProgress {
			public float completion;
		}

		[Serializable]
		public class OscStatusError {
			public string code;
			public string message;
		}

		/// <summary>
		/// Error reply body; execOscCmd parses the body of a failed response into this to read its
		/// error.
		/// </summary>
		[Serializable]
		public class OscStatusResponse {
			public string name;
			public string state;
			public OscResultsResponse results;
			public OscStatusError error;
		}

		/// <summary>
		/// Results part of a reply, holding a session id and its timeout.
		/// </summary>
		[Serializable]
		public class OscResultsResponse {
			public string sessionId;
			public int timeout;
		}

		/// <summary>
		/// Obsolete as an error, so no compiling code can use this class; its helper builds the
		/// same connectionLost error that createOscStatusError does.
		/// </summary>
		[System.Obsolete ("use OscStatusResponse instead", true)]
		public class OscStatusErrorV1 {
			public const string codeConnectionLost = "connectionLost";

			public string code;
			public string message;

			internal string getException() {
				return code + ": " + message;
			}

			internal static OscStatusError newConnectionLostError(string msg) {
				return new OscApi.OscStatusError (){ code = codeConnectionLost, message = msg };
			}
		}
		#endregion

	}


	
}
