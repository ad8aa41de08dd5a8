/*
 * Wraps the REST calls a Unity client makes for file and project uploads, project lookup and
 * archive state, version history, login and the public gallery. Most methods are static and start
 * an asynchronous Rest request whose result or error goes to a callback the caller supplies, often
 * as null on failure. File uploads run as coroutines on the singleton component. The V2 path first
 * fetches a signed URL, then PUTs the bytes and checks the MD5 the storage server reports in a
 * response header, retrying in a fresh coroutine after a fixed delay. Login posts form credentials
 * and copies the session id into the shared CookieJar so later requests carry it; a user found by
 * getLoggedInUser also triggers a trial check that may show an overlay.
 */
using HTTP;
using static HoloUpload;
using JsonFx.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CaldaDor.DataModel;
using CallaZa;
using JalmeRia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace CaldaDor {
    public class HoloRestHelper : MonoBehaviour {
        /// <summary>
        /// MIME type strings; uploadFileV2 puts its contentType argument into the signed-URL query
        /// as given, without escaping.
        /// </summary>
        internal const string CONTENT_TYPE_JSON = "application/json";
        internal const string CONTENT_TYPE_JPEG = "image/jpeg";
        internal const string CONTENT_TYPE_ZIP = "application/zip";

        /// <summary>
        /// Shared retry limit for both upload coroutines. The attempt counter starts at 0 and a
        /// retry is scheduled only while it is below this value, so one upload makes at most 11
        /// attempts: the first plus 10 retries. It is static and not readonly, so a change affects
        /// every upload in progress.
        /// </summary>
        static int maxUploadRetry = 10;
        /// <summary>
        /// Delay before each retry. With the default limit, a file that fails every attempt waits
        /// 10 × 5 = 50 seconds in total before the error callback fires.
        /// </summary>
        static float maxWaitingTimeForRetry = 5; // waitingtime in seconds

        private void Start() {

        }

        /// <summary>
        /// Obsolete with error set to true, so any call site fails to compile. If the file exists
        /// it starts FileUpload on the singleton; otherwise the message goes to callbackErr or,
        /// when that is null, to the log.
        /// </summary>
        [Obsolete("use uploadFileV2", true)]
        public static void uploadFile(FileX fileToUpload, UnityAction<ServerAsset> callback, UnityAction<string> callbackErr) {
            if (fileToUpload.isNotNullAndExists()) {
                // Unity allows StartCoroutine only on its main thread, so the start is passed to
                // MainThread.InvokeAsync instead of being made here.
                MainThread.InvokeAsync(() => {
                    getInstance().StartCoroutine(FileUpload(fileToUpload, callback, callbackErr));
                });
            } else {
                string err = "Cant upload non-existing file=" + fileToUpload;
                if (callbackErr != null) {
                    callbackErr(err);
                } else {
                    Log.e(err);
                }
            }
        }

        /// <summary>
        /// Two-step upload: request a signed URL for contentType, then PUT the file to it in
        /// FileUploadV2. On success, callback receives the object URL without its query string and
        /// the MD5 the server reported. A callback of (null, null) means the file was missing or
        /// the signed-URL response was null or carried an error.
        /// </summary>
        public static void uploadFileV2(FileX fileToUpload, string contentType, UnityAction<string,string> callback, UnityAction<string> callbackErr) {
            if (fileToUpload.isNotNullAndExists()) {
                //1. get signedUrl
                getSignedUrl(contentType, (SignedURLResponse resp) => {
                    if (resp == null || !resp.error.isNullOrEmpty()) {
                        if(callback != null) callback(null, null);
                        // Only an error text from the server is forwarded; a null response is
                        // signalled by the (null, null) callback alone.
                        if (resp!=null&&!resp.error.isNullOrEmpty()&&callbackErr != null) callbackErr(resp.error);
                        return;
                    }
                    MainThread.InvokeAsync(() => {
                        getInstance().StartCoroutine(FileUploadV2(fileToUpload, resp, callback, callbackErr));
                    });
                }, (string err)=> {
                    // Transport failures from getSignedUrl reach only callbackErr; callback is not
                    // called on this path.
                    callbackErr(err);
                });
            } else {
                string err = "Cant upload non-existing file=" + fileToUpload;
                if (callbackErr != null) {
                    callbackErr(err);
                } else {
                    Log.e(err);
                }
                // Runs after the error report, so callers that only wait on callback also learn
                // that the upload failed.
                callback(null, null);
            }
        }

        /// <summary>
        /// Every upload coroutine and every retry is started on the component returned here, so
        /// uploads run only while its GameObject is active and not destroyed.
        /// </summary>
        public static HoloRestHelper getInstance(bool createIfNull = true) {
            return Singleton.instance<HoloRestHelper>(createIfNull);
        }

        /// <summary>
        /// Legacy multipart upload: asks the server for an upload URL, POSTs the file as form field
        /// "myFile", and accepts the result only when the returned MD5 matches the local one. Each
        /// failure path either ends in callbackErr or starts a fresh copy of this coroutine with
        /// the counter one higher, after which this copy runs to its final yield.
        /// </summary>
        [Obsolete("use FileUploadV2, only use this for OnPremises")]
        public static IEnumerator FileUpload(FileX fileToUpload, UnityAction<ServerAsset> callback, UnityAction<string> callbackErr = null, int uploadretry = 0) {
            float startTimeUploadUr = Time.realtimeSinceStartup;
            UnityWebRequest request = UnityWebRequest.Get("https://api.zenterio.com/v1/file/generateUploadURL"); //1. generate a URL for upload 
            yield return request.Send();

            // isNetworkError covers transport failures only; a response with an HTTP error status
            // takes the else branch and its body is parsed as a GenerateUploadURLResponse.
            if (request.isNetworkError) {
                Log.e("Upload-Retry nr: " + uploadretry + " (file " + fileToUpload.getFileName() + ") will retry in " + maxWaitingTimeForRetry + " s");

                if (uploadretry < maxUploadRetry)  // if passed uploadretry less then max retries
                {
                    yield return new WaitForSeconds(maxWaitingTimeForRetry);
                    // The retry is a new coroutine that gets the incremented counter, not a loop,
                    // so one copy at a time is active for each upload.
                    getInstance().StartCoroutine(FileUpload(fileToUpload, callback, callbackErr, ++uploadretry));
                } else {
                    Log.e("maximal retry (=" + maxUploadRetry + ") is reached, skip uploading (file " + fileToUpload.getFileName() + ")");
                    if (callbackErr != null) {
                        callbackErr(request.error);
                    }
                }
            } else {
                logTiming("generateUploadURL duration: ", startTimeUploadUr); // loggin duration time for uploading

                string jsonResp = request.downloadHandler.text;
                JsonReader jsonReader = RenraVo.SimpleUi.Util.IO.newDefaultJsonReader();
                GenerateUploadURLResponse resp = jsonReader.Read<GenerateUploadURLResponse>(jsonResp);
                string uploadUrl = resp.data.uploadUrl;
                // A relative upload URL from the server is made absolute by prefixing the API
                // host; an absolute one is used unchanged.
                if (!Rest.isAbsoluteUrl(uploadUrl)) {
                    uploadUrl = "https://api.zenterio.com" + uploadUrl;
                }

                //2. upload file data to URL
                WWWForm formData = new WWWForm();
                // The whole file is read into memory and sent as one form part named after the
                // file.
                formData.AddBinaryData("myFile", fileToUpload.readAllBytes(), fileToUpload.getFileName());

                UnityWebRequest www = UnityWebRequest.Post(uploadUrl, formData);

                float startTimeUpload = Time.realtimeSinceStartup;  // starting time analysis
                yield return www.Send();
                if (www.isNetworkError) {
                    Log.e("Retry nr: " + uploadretry + " :" + www.error + " (file " + fileToUpload.getFileName() + ") will retry in " + maxWaitingTimeForRetry + " s");

                    if (uploadretry < maxUploadRetry)  // if passed uploadretry less then max retries
                    {
                        yield return new WaitForSeconds(maxWaitingTimeForRetry);
                        getInstance().StartCoroutine((FileUpload(fileToUpload, callback, callbackErr, ++uploadretry)));
                    } else {
                        Log.e("maximal retry (=" + maxUploadRetry + ") is reached, skip uploading file " + www.error + " (file " + fileToUpload.getFileName() + ")");
                        if (callbackErr != null) {
                            callbackErr(www.error);
                        }
                    }
                } else {
                    logTiming("file " + fileToUpload.getFileName() + " uploaded: ", startTimeUpload); // loggin duration time for uploading
                    bool doneUploading = false;
                    try {
                        string jsonUploadResp = www.downloadHandler.text;
                        UploadFileResponse uploadResp = jsonReader.Read<UploadFileResponse>(jsonUploadResp);

                        // Success needs both conditions: the server's md5hash must equal the local
                        // hash string, and the response data must hold a non-empty uploadUrl.
                        if (uploadResp.data.md5hash.Equals(fileToUpload.getMd5HashString()) && !StringExtensions.isNullOrEmpty(uploadResp.data.uploadUrl)) {
                            // doneUploading is set before the callback runs. An exception thrown
                            // by the caller's callback is then caught and logged below without
                            // causing a re-upload.
                            doneUploading = true;
                            if (callback != null) callback(uploadResp.data);
                        } else {
                            // A hash mismatch is reported here and still schedules a retry below,
                            // so callbackErr can be called once per mismatched attempt and again
                            // when the limit is reached.
                            callbackErr("Failed to upload file" + fileToUpload);
                        }
                    } catch (Exception e) {
                        Exception err = new Exception("Error in callback after upload done", e);
                        Log.e(err);
                    }
                    if (!doneUploading) {
                        if (uploadretry < maxUploadRetry)  // if passed uploadretry less then max retries
                        {
                            Log.e("Retry nr: " + uploadretry + " :" + www.error + " (file " + fileToUpload.getFileName() + ") will retry in " + maxWaitingTimeForRetry + " s");
                            yield return new WaitForSeconds(maxWaitingTimeForRetry);
                            getInstance().StartCoroutine((FileUpload(fileToUpload, callback, callbackErr, ++uploadretry)));
                        } else {
                            Log.e("maximal retry (=" + maxUploadRetry + ") is reached, skip uploading file " + www.error + " (file " + fileToUpload.getFileName() + ")");
                            if (callbackErr != null) {
                                callbackErr(www.error);
                            }
                        }
                    }
                }
            }
            yield return null;
        }

        /// <summary>
        /// PUTs the raw bytes to the signed URL and counts the upload as done only when the MD5 in
        /// the response hash header equals the local hash. The same SignedURLResponse is reused on
        /// every retry, so all attempts target the same signed URL.
        /// </summary>
        static IEnumerator FileUploadV2(FileX fileToUpload, SignedURLResponse resp, UnityAction<string,string> callback, UnityAction<string> callbackErr = null, int uploadretry = 0) {
            float startTimeUploadUr = Time.realtimeSinceStartup;

            UnityWebRequest www = UnityWebRequest.Put(resp.data.uploadUrl, fileToUpload.readAllBytes());
            // The header value comes from the signed-URL response, not from the contentType
            // argument given to uploadFileV2.
            www.SetRequestHeader("content-type", resp.data.type);
            
            float startTimeUpload = Time.realtimeSinceStartup;  // starting time analysis
            yield return www.Send();
            if (www.isNetworkError) {
                Log.e("Retry nr: " + uploadretry + " :" + www.error + " (file " + fileToUpload.getFileName() + ") will retry in " + maxWaitingTimeForRetry + " s");

                if (uploadretry < maxUploadRetry) { // if passed uploadretry less then max retries
                    yield return new WaitForSeconds(maxWaitingTimeForRetry);
                    getInstance().StartCoroutine((FileUploadV2(fileToUpload,resp, callback, callbackErr, ++uploadretry)));
                } else {
                    Log.e("maximal retry (=" + maxUploadRetry + ") is reached, skip uploading file " + www.error + " (file " + fileToUpload.getFileName() + ")");
                    if (callbackErr != null) {
                        callbackErr(www.error);
                    }
                }
            } else {
                bool doneUploading = false;
                try {
                    // An HTTP error status does not set isNetworkError, so such a response also
                    // reaches this check. A missing hash header makes getGoogleMD5hash return
                    // null, the comparison fails, and the attempt is retried.
                    string md5hash = www.getGoogleMD5hash();

                    // The header value is the text after "md5=", so getMd5HashString must use the
                    // same encoding for these strings to match.
                    if (fileToUpload.getMd5HashString() == md5hash) {
                        logTiming("file " + fileToUpload.getFileName() + " uploaded: ", startTimeUpload); // loggin duration time for uploading
                        // Set before the callback for the same reason as in FileUpload: an
                        // exception from the callback is logged but does not trigger a re-upload.
                        doneUploading = true;
                        //build object url without the query parameters
                        Uri url;
                        Uri.TryCreate(resp.data.uploadUrl, UriKind.Absolute, out url);

                        string objectRelativeUri = url.Scheme + "://" + url.Host + url.AbsolutePath;

                        // Cross-check by splitting the raw text at the first '?'. The two can
                        // differ when the URL has a port or its path escaping changes; a
                        // difference is only logged, and the Uri-built value is still returned.
                        string objectUriFromSigned = resp.data.uploadUrl.Split('?').First();
                        if(objectRelativeUri!= objectUriFromSigned) {
                            Log.e("wrong upload url: " + objectUriFromSigned + ", uri schema:" + objectRelativeUri);
                        }

                        //return the object url without query string
                        if (callback != null) callback(objectRelativeUri, www.getGoogleMD5hash());
                    } else {
                        // As in FileUpload, a mismatch reports here and also retries, so
                        // callbackErr can fire on several attempts.
                        callbackErr("Failed to upload file" + fileToUpload);
                    }
                } catch (Exception e) {
                    Exception err = new Exception("Error in callback after upload done", e);
                    Log.e(err);
                }
                if (!doneUploading) {
                    if (uploadretry < maxUploadRetry) { // if passed uploadretry less then max retries
                        Log.e("Retry nr: " + uploadretry + " :" + www.error + " (file " + fileToUpload.getFileName() + ") will retry in " + maxWaitingTimeForRetry + " s");
                        yield return new WaitForSeconds(maxWaitingTimeForRetry);
                        getInstance().StartCoroutine((FileUploadV2(fileToUpload,resp, callback, callbackErr, ++uploadretry)));
                    } else {
                        Log.e("maximal retry (=" + maxUploadRetry + ") is reached, skip uploading file " + www.error + " (file " + fileToUpload.getFileName() + ")");
                        if (callbackErr != null) {
                            callbackErr(www.error);
                        }
                    }
                }
            }
            yield return null;
        }

        /// <summary>
        /// contentType is appended to the query without escaping. The success handler passes on
        /// whatever Rest deserialized, which may be null; uploadFileV2 checks for that.
        /// </summary>
        static void getSignedUrl(string contentType, Action<SignedURLResponse> onSignedUrlRespSucc, Action<string> callbackErr) {
            string url = "https://api.zenterio.com/v1/file/signedUrl?contentType=" + contentType;
            new Rest().get(url, (SignedURLResponse resp) => {
                onSignedUrlRespSucc(resp);
            }).setOnError((Exception e) => {
                // When InvokeIfNotNull returns false, the failure is logged instead, so the error
                // is still recorded.
                if (!callbackErr.InvokeIfNotNull(e.Message)) Log.e("failed get signedUrl for url: " + url);
            });
        }

        static void logTiming(string text, float generateUploadURLTimestamp) {
            
        }

        /// <summary>
        /// POSTs the project object through Rest and passes the typed HoloResponse to callback; on
        /// a request error the exception is logged and callback receives null.
        /// </summary>
        public static void uploadHoloProject(ProjectUpload p, Action<HoloResponse> callback) {

            sendUploadPostRequest(p, callback);
        }

        static void sendUploadPostRequest(ProjectUpload p, Action<HoloResponse> callback) {
            new Rest().post("https://api.zenterio.com/v2/projects", p, callback).setOnError((Exception e) => {
                Log.e(e);
                callback(null);
            });
        }
        
        /// <summary>
        /// Serializes the project with the default JSON writer and posts the text from a coroutine
        /// on the MainThread component. callback receives one string that is either the response
        /// body or the transport error text, and its type does not show which.
        /// </summary>
        public static void uploadHoloProjectV2(ProjectUpload p, Action<string> callback) {
            string json = RenraVo.SimpleUi.Util.IO.newDefaultJsonWriter().Write(p);
            MainThread.getInstance().StartCoroutine(uploadHoloProjectCoroutine("https://api.zenterio.com/v2/projects", json, callback));
        }

        static IEnumerator uploadHoloProjectCoroutine(string url, string data, Action<string> callback) {
            UnityWebRequest www = UnityWebRequest.Post(url, data);
            yield return www.Send();
            // Only transport failures take this branch; a response with an HTTP error status
            // passes its body to callback like a success.
            if (www.isNetworkError) {
                Log.e(www.error);
                callback(www.error);
            } else {
                callback(www.downloadHandler.text);
            }
            yield return null;
        }

        /// <summary>
        /// Builds the complete thumbnail URL and the cache file from the project, then leaves it to
        /// the Downloader to decide whether a download is needed.
        /// </summary>
        public static void downloadThumnailForProject(Downloader d,Project p,FileX projectCacheFolder,Action<FileX> onDownloaded) {
            string thumbnailUrl = p.thumbnailUrl.getCompleteUrl();
            FileX thumbnailFile = p.getThumbnailFilename(projectCacheFolder);

            d.downloadToFileIfNeededAsync(thumbnailUrl, thumbnailFile, onDownloaded, 10);
        }

        /// <summary>
        /// Returns true when a positive id was found and the details request has started, and false
        /// otherwise; the project arrives later through onProjectDetailsLoaded. An id part that is
        /// not numeric makes long.Parse throw out of this method.
        /// </summary>
        public static bool loadHoloFromUrl(string holoUrl, Action<Project> onProjectDetailsLoaded) {
            long id = getProjectIdFor(holoUrl);
            if (id > 0) {
                HoloRestHelper.downloadProjectDetailsForId(id, onProjectDetailsLoaded);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Obsolete with error set to true, so call sites fail to compile; loadHoloFromUrl uses the
        /// callback overload below.
        /// </summary>
        [Obsolete("dont use synchronous version", true)]
        public static Project downloadProjectDetailsForId(long id) {
            string url = "https://api.zenterio.com/v2/projects/player/" + id;
            HTTP.Response httpResp = UnityHTTPRequest.sendRequestSyncronous(url, Method.GET);
            string jsonResp = httpResp.Text;
            try {
                HoloProjectResponse httpResponse = null;

                if (!httpResponse.data.hasValidId()) {
                    return null;
                }
                return httpResponse.data;
            } catch (Exception err) {
                Log.e(err);
                Log.e("Error while loading project details, jsonResponse=" + jsonResp);
            }

            return null;
        }


        public static long getProjectIdFor(string holoUrl) {

            // Query form: for "...?id=42&view=1" the text after the first "id=" is "42&view=1",
            // which is cut at the first '&' to "42", giving 42.
            if (holoUrl.Contains("id=")) {
                int startIndex = holoUrl.IndexOf("id=") + 3;
                string projIdStr = holoUrl.Substring(startIndex);
                if (projIdStr.Contains("&")) {
                    projIdStr = projIdStr.Substring(0, projIdStr.IndexOf("&"));
                }
                return long.Parse(projIdStr);
            } else if (holoUrl.Contains("#player/")) {
                int startIndex = holoUrl.IndexOf("#player/") + 8;
                string projIdStr = holoUrl.Substring(startIndex);
                if (projIdStr.Contains("/")) {
                    projIdStr = projIdStr.Substring(0, projIdStr.IndexOf("/"));
                }
                return long.Parse(projIdStr);
            }
            // With neither marker present it logs a warning and returns -1, which loadHoloFromUrl
            // treats as no id.
            Debug.LogWarning("Unknown holo-url: " + holoUrl);
            return -1;
        }

        /// <summary>
        /// Get project details from server. Including information about project name, owner, baseVersion, base Url.
        /// Note: Base Url is available at the result
        /// </summary>
        /// <param name="id">if of the project</param>
        public static void downloadProjectDetailsForId(long id, Action<Project> result) {

            downloadProjectDetailsForIdV2(id.ToString(), result);
        }
        /// <summary>
        /// A null response, missing data, an invalid id and a request error all lead to
        /// result(null), so callers must handle null.
        /// </summary>
        public static void downloadProjectDetailsForIdV2(string id, Action<Project> result) {
            string url = "https://api.zenterio.com/v2/projects/player/" + id;
            new Rest().get(url, (HoloProjectResponse r) => {
                if (r == null || r.data == null || !r.data.hasValidId()) {
                    Log.e("Could not load details for project " + id);
                    result(null);
                    return;
                }
                result(r.data);
            }).setOnError((Exception e) => {
                Log.e(e);
                result(null);
            });
        }

        /// <summary>
        /// URL builders for project sub-resources; the id is appended as given, without escaping.
        /// </summary>
        static string getBaseAndCurrentVersionUrl(long id) {
            return "https://api.zenterio.com/v2/projects/" + id + "/baseAndCurrentVersion";
        }

        static string getProjectVersionsUrl(string id) {
            return "https://api.zenterio.com/v2/projects/" + id + "/versions";
        }

        static string getUrlToArchiveProj(long id) {
            return "https://api.zenterio.com/v2/projects/" + id + "/archive";
        }

        static string getUrlToRestoreArchivedProj(long id) {
            return "https://api.zenterio.com/v2/projects/" + id + "/restore";
        }

        static string getUrlDownloadCompletedProj(string id) {
            return "https://api.zenterio.com/v2/projects/" + id + "/downloadCompleted";
        }

        /// <summary>
        /// PUTs an empty body to the downloadCompleted endpoint. OnDone receives the project from
        /// the response through InvokeIfNotNull, and errors go straight to onErrCallback.
        /// </summary>
        public static void setProjToDownloadCompleted(Project proj, Action<Project> OnDone, Action<Exception> onErrCallback) {
            new Rest().put(getUrlDownloadCompletedProj(proj.id), string.Empty, (HoloProjectResponse response) => {
                OnDone.InvokeIfNotNull(response.data);
            }).setOnError(onErrCallback);
        }

        public static void getArchivedProjects(Action<List<Project>> onSuccess, Action<string> onError) {
            new Rest().get("https://api.zenterio.com/v2/projects/archived", (HoloProjectList projectResponse) => {
                if (projectResponse == null || projectResponse.data == null) {
                    onError.InvokeIfNotNull("List of archived projects was emtpy");
                } else {
                    onSuccess(projectResponse.data);
                }
            }).setOnError((Exception e) => {
                // Adding the exception to string.Empty gives its ToString text, which includes the
                // type, message and stack trace.
                onError(string.Empty + e);
            });
        }

        public static void downloadRemoteBaseAndCurrentSlideJson(long id, long timestamp, Action<HoloBaseVersionResponse> OnDownloaded) {
            // Example: id 5 and timestamp 1700 give
            // .../projects/5/baseAndCurrentVersion?timestamp=1700 before getCompleteUrl is
            // applied.
            string timestmpValue = "?timestamp=" + timestamp;
            string baseUrl = getBaseAndCurrentVersionUrl(id);
            baseUrl += timestmpValue;

            new Rest().get(baseUrl.getCompleteUrl(), OnDownloaded).setOnError((Exception e) => {
                Log.e("Cant load holo from " + baseUrl, e);
                // On failure the callback receives null, so OnDownloaded must accept null.
                OnDownloaded(null);
            });
        }

        /// <summary>
        /// Same pattern as the base-version download, without a timestamp; OnDownloaded receives
        /// null on failure.
        /// </summary>
        public static void downloadProjectHistory(string id, Action<HoloVersionListResponse> OnDownloaded) {

            string baseUrl = getProjectVersionsUrl(id);

            new Rest().get(baseUrl.getCompleteUrl(), OnDownloaded).setOnError((Exception e) => {
                Log.e("Cant load holo from " + baseUrl, e);
                OnDownloaded(null);
            });
        }

        /// <summary>
        /// Credentials go out as form fields userId and password. The request is routed to the V1
        /// variant, which stores the session cookie itself.
        /// </summary>
        internal static void loginWithEmailPw(string email, string pw, Action<bool, HoloUser> onLoginResponse) {
            Dictionary<string, string> formParams = new Dictionary<string, string>();
            formParams.Add("userId", email);
            formParams.Add("password", pw);

            loginWithEmailPwV1(onLoginResponse, formParams);
        }

        /// <summary>
        /// Typed-response variant: login counts as successful when the data holds a non-empty
        /// userId. No error handler is attached here.
        /// </summary>
        static void loginWithEmailPwV2(Action<bool, HoloUser> onLoginResponse, Dictionary<string, string> formParams) {
            new Rest().post("https://api.zenterio.com/v1/auth/basicLogin", formParams, (HoloUserResponse resp) => {
                if (resp == null) {
                    onLoginResponse(false, null);
                } else {
                    onLoginResponse((resp.data != null && !resp.data.userId.isNullOrEmpty()), resp.data);
                }
            });
        }

        /// <summary>
        /// Takes the raw UnityWebRequest so the response headers stay reachable for the session id.
        /// </summary>
        [Obsolete("Use loginWithEmailPwV2 as soon as saving the response cookies works in the Rest class")]
        static void loginWithEmailPwV1(Action<bool, HoloUser> onLoginResponse, Dictionary<string, string> formParams) {
            new Rest().post("https://api.zenterio.com/v1/auth/basicLogin", formParams, (UnityWebRequest www) => {
                // Transport failures are reported through the error handler below.
                string jsonResp = www.downloadHandler.text;
                var deserializer = RenraVo.SimpleUi.Util.IO.newDefaultJsonReader();
                HoloUserResponse loginResponse = null;
                try {
                    // A parse failure is logged and leaves loginResponse null, which leads to the
                    // getLoggedInUser check below.
                    loginResponse = deserializer.Read<HoloUserResponse>(jsonResp);
                } catch (Exception e) {
                    Log.e(e);
                }
                if (loginResponse != null && loginResponse.data != null && !loginResponse.data.userId.isNullOrEmpty()) {
                    //workaround for unity-rest-api. seems to not save the cookie properly
                    Headers rsp = www.getResponseHeaders();
                    // The session id from the response headers is stored once per cookie domain,
                    // so later Rest requests to those hosts carry it.
                    bool isCookieAdded2 = CookieJar.Instance.SetCookie(new Cookie(rsp.getJsessionId() + "; path=/; domain=zenterio.com"), true);
                    bool isCookieAdded3 = CookieJar.Instance.SetCookie(new Cookie(rsp.getJsessionId() + "; path=/; domain=www.zenterio.com"), true);
                    CookieJar.Instance.SetCookie(new Cookie(rsp.getJsessionId() + "; path=/; domain=service.example"), true);

                    onLoginResponse(true, loginResponse.data);
                } else {
                    //we also need to get the login data. after it this is a normal login with cookie saved in cookieJar
                    getLoggedInUser((bool isLoggedIn, HoloUser userLoggedIn) => {
                        onLoginResponse(isLoggedIn, userLoggedIn);
                    });
                }
            }).setOnError((Exception e) => {
                Log.e(e);
                onLoginResponse(false, null);
            });
        }

        /// <summary>
        /// On failure the second argument can still be non-null, as data with an empty userId, so
        /// false does not mean the user is null. On success the callback runs first, then the trial
        /// check.
        /// </summary>
        public static void getLoggedInUser(Action<bool, HoloUser> onUserResult) {
            new Rest().get("https://api.zenterio.com/v1/users/getLoggedInUser", (HoloUserResponse resp) => {
                if (resp == null || resp.data == null || resp.data.userId.isNullOrEmpty()) {
                    //no logged in user found
                    onUserResult(false, resp == null ? null : resp.data);
                } else {
                    onUserResult(true, resp.data);
                    // Runs for every successful lookup, including the one made after a login whose
                    // body held no user.
                    applyTrialIfPossible(resp.data);
                }
            }).setOnError((err) => {
                Log.e(err);
                onUserResult(false, null);
            });
        }

        private static void ShowFreeTrialOverlay() {
            // Shows a stretched, centered text notice through TransparentOverlay; the multi-sheet
            // variant below follows the same pattern.
            TransparentOverlay.showOverlay((ui, f, target) => {
                GameObject text = target.aEx_addChild(f.newText("You are now in the free trial period.\n During your trial you can try out all features, including Time Travel and Multi Sheets.", factor:1));
                f.initTransformStretchMiddle(text);
            });
        }

        private static void ShowMultiSheetTrialOverlay()
        {
            TransparentOverlay.showOverlay((ui, f, target) =>
            {
                GameObject text = target.aEx_addChild(f.newText("You are now in the free Multi Sheet Trial.\n During your trial you can create projects with multiple sheets.", factor: 1));
                f.initTransformStretchMiddle(text);
            });
        }

        /// <summary>
        /// Starts the trial request and returns true at once, before any answer arrives; the
        /// outcome shows only as an overlay. At most one overlay appears, and the free-trial one
        /// takes precedence when both flags are set. Request errors are ignored.
        /// </summary>
        public static bool applyTrialIfPossible(HoloUser loggedInUser) {

            new Rest()
                .get("https://api.zenterio.com/v2/payments/applyTrial", (HoloUserResponse resp) => {
                    if (resp.status.Equals("success") && resp.data.isTrialPlanJustActivated()) {
                        ShowFreeTrialOverlay();
                    }
                    else if (resp.status.Equals("success") && resp.data.isMultiSheetPlanJustActivated()) {
                        ShowMultiSheetTrialOverlay();
                    }
                })
                .setOnError((err) => {
                    //do nothing
                });
            return true;
        }

        /// <summary>
        /// Example: offset 12 with the defaults gives the query
        /// begin=12&amp;step=6&amp;minviews=0&amp;order=2. It returns true right after starting,
        /// and no error handler is attached here.
        /// </summary>
        public static bool loadPublicHolos(Action<HoloProjectListResponse> onPublicProjectsReceived, int offset = 0, int nrOfProjectsPerPage = 6
            , int explorePageOrderType = 2, int minViews = 0) {

            string url = "https://api.zenterio.com/v2/projects/gallery?begin=" + offset + "&step=" + nrOfProjectsPerPage + "&minviews=" + minViews + "&order=" + explorePageOrderType;
            new Rest().get(url, onPublicProjectsReceived);
            return true;
        }
    }

    [Obsolete("Remove this class, its only purpose is to provide a gameobject to listen to callbacks from the IntentFilter.cs")]
    public class LoginCallbackIntentHandler : MonoBehaviour {

        /// <summary>
        /// Returns the shared instance from Singleton.instance; this accessor is the class's only
        /// member.
        /// </summary>
        public static LoginCallbackIntentHandler instance(bool createIfNull = true) {
            return Singleton.instance<LoginCallbackIntentHandler>(createIfNull);
        }
    }

    public static class HoloRestExtensions {
        // The extension form of HoloRestHelper.loadHoloFromUrl (a MonoBehaviour cannot hold extension methods).
        public static bool loadHoloFromUrl(this string holoUrl, Action<Project> onProjectDetailsLoaded) {
            return HoloRestHelper.loadHoloFromUrl(holoUrl, onProjectDetailsLoaded);
        }

        // The base64 MD5 that the storage server reports for an upload ("x-goog-hash: crc32c=..., md5=..."), or null.
        public static string getGoogleMD5hash(this UnityWebRequest www) {
            // Example: for "crc32c=AAAA==, md5=BBBB==" the comma split gives "crc32c=AAAA==" and "
            // md5=BBBB==". The trimmed second part starts with "md5=", so "BBBB==" is returned.
            var hash = www.GetResponseHeader("x-goog-hash");
            if (hash == null) return null;
            foreach (var part in hash.Split(',')) {
                var p = part.Trim();
                if (p.StartsWith("md5=")) return p.Substring(4);
            }
            return null;
        }
    }
}
