/*
 * Keeps track of the signed-in user, stores it in a per-user folder under the persistent data
 * path, and reports it to analytics whenever it changes. Login runs one of two ways: in-headset
 * UI, or an external browser whose session id comes back through an Android intent or the
 * clipboard and is turned into JSESSIONID cookies. Entry points such as getUserProjects first
 * check the session with the server and fall back to the login flow when it has gone. Project
 * lists are fetched online and cached as JSON, and that cache is what is read when the device is
 * offline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneZo;
using CaldaDor.DataModel;
using CaldaDor.UI;
using JalmeRia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Networking;
using HTTP;
using UcWebView;
using UnityEngine.Events;

namespace CaldaDor {
    public class UserManager : MonoBehaviour
    {
        /// <summary>
        /// Cookie name checked by isUserLoggedIn; addJsessionCookie writes cookies under the same
        /// name.
        /// </summary>
        internal const string JSESSIONID = "JSESSIONID";

        public static UserManager Instance {
            get { return Singleton.instance<UserManager>(true); }
        }

        public String redirectUrlSchemeAfterLogin = "holo";

        /// <summary>
        /// Key for the progress indicator shown while projects load; the same key must be passed
        /// with 100 to close it.
        /// </summary>
        internal const String projectLoadProcessId = "getUserProjects";
		
        /// <summary>
        /// Progress key for re-checking an existing session in getLoggedInUser.
        /// </summary>
        public const String LOGIN_USER = "userLogin";

        private HoloUser _loggedInUser;

        /// <summary>
        /// Every assignment also goes through updateUserInAnalytics, including the load from disk
        /// in Awake.
        /// </summary>
        public HoloUser loggedInUser
        {
            get
            {
                return _loggedInUser;
            }
            set
            {
                _loggedInUser = value;
                updateUserInAnalytics(_loggedInUser);
            }
        }

        /// <summary>
        /// Persists the user to userDetails.txt so Awake can restore it next start; passing null
        /// deletes that file instead.
        /// </summary>
        internal void setLoggedInUser(HoloUser user)
        {
            loggedInUser = user;
            
            if (user != null)
            {
                IO.saveToJsonFile(user, getUserDetailsJsonFile());
            }
            else
            {
                getUserDetailsJsonFile().aEx_delete (true);
            }
        }

        FileX getUserDetailsJsonFile()
        {
            return getUserFolder().getChild("userDetails.txt", false);
        }

        /// <summary>
        /// A null user leaves the analytics values as they were. Roles are joined with commas, e.g.
        /// ["admin","viewer"] becomes "admin,viewer" in custom dimension 2; dimension 1 is the user
        /// id.
        /// </summary>
        void updateUserInAnalytics(HoloUser u)
        {
            if (u != null)
            {
                AnalyticsHelper.setLoggedInUser (u.userId, u.mailAddress, u.name);
                AnalyticsHelper.addAnalyticsCustomDimensions (1,u.userId);
                if (!u.activeRoles.isNullOrEmpty ()) {
                    String concatedRoles = u.activeRoles.ReduceFold ((a, b) => a + "," + b);
                    AnalyticsHelper.addAnalyticsCustomDimensions (2,concatedRoles);
                }
            }
        }

        /// <summary>
        /// Restores the last saved user without contacting the server, so loggedInUser can be set
        /// while the session cookie has already expired.
        /// </summary>
        public void Awake()
        {
            if (getUserDetailsJsonFile().isNotNullAndExists()) {
                loggedInUser = getUserDetailsJsonFile().loadJsonFile<HoloUser>();
            }
        }

        /// <summary>
        /// Reports false at once only when no user is set and a callback was given; without a
        /// callback the logout request is sent anyway. On success it clears the saved user, deletes
        /// the whole user folder (including the cached project list) and clears web view cookies.
        /// </summary>
        internal void logoutV2(Action<bool> OnLoggedOut)
        {
            if (loggedInUser == null && OnLoggedOut != null)
            {
                OnLoggedOut (false);
                return;
            }
            new Rest().get<HoloUserResponse> ("https://api.service.example/v1/users/logout", resp => {
                setLoggedInUser(null);
                getUserFolder().delete (false);
                WebView.instance(true).clearCookies ();

                OnLoggedOut.InvokeIfNotNull(true);

                // Editor-only check that asks the server for the user again and logs an error if
                // the session still answers.
                if (SystemHelper.isRunningInUnityEditor())
                {
                    HoloRestHelper.getLoggedInUser((isStillLoggedIn, u) =>
                    {
                        if (u!=null) Log.e ("User still logged in: "+u);
                    });
                }
            }).setOnError (e => {
                Debug.LogException (e);
                if (OnLoggedOut != null) {
                    OnLoggedOut (false);
                }
            });
        }

        /// <summary>
        /// A local user counts only while the JSESSIONID cookie is still present; otherwise a
        /// warning is logged and false is returned.
        /// </summary>
        internal bool isUserLoggedIn() {
            bool isLocallyLoggedIn = loggedInUser != null; 
            if (isLocallyLoggedIn && !CookieJar.Instance.HasCookie (JSESSIONID)) {
                Debug.LogWarning ("user was still logged in locally but JSESSIONID not found anymore (probably expired)");
                return false;
            }
            return isLocallyLoggedIn;
        }

        public static String generateAllQueryParamsForLoginPageUrl(String redirectProtocoll)
        {
            String additionalQueryParams = "?s=" + Rest.escapeString(Application.platform + ":" + Application.productName);

            if (SystemHelper.is_iOS())
            {
                additionalQueryParams += "&hideRegistration=true";
            }

            if (!redirectProtocoll.isNullOrEmpty()) {
                additionalQueryParams += "&redirectUrl=" + redirectProtocoll + "://";
            }

            try {
                if (SystemHelper.isAndroid()) {
                    
                    String appVersion = Application.version;
                    // Android versions such as "1.2.3 (45)" are cut to "1.2.3". Without a
                    // parenthesis, a version with more than two dots is shortened by the Substring
                    // extension.
                    if (appVersion.Contains("(")) {
                        appVersion = appVersion.Split('(').First().ToString().Trim();
                    } else {
                        if (appVersion.CountContains(".")>2) {
                            appVersion = appVersion.Substring(0, ".");
                        }
                    }

                    String appVersionQueryParam = "&v=" + appVersion;
                    appVersionQueryParam += "&os=" + "andr";
                    additionalQueryParams += appVersionQueryParam;
                } 
                else if (SystemHelper.is_iOS()) {
                    String appVersionQueryParam = "&v=" + Application.version;
                    appVersionQueryParam += "&os=" + "ios";
                    additionalQueryParams += appVersionQueryParam;
                }
            } catch (Exception e) {
                Log.e("failed parsing appVersion" + e);
            }
            return additionalQueryParams;
        }

        /// <summary>
        /// Shows progress, then waits for the internet check; offline the caller gets null at once.
        /// </summary>
        internal void generateLoginUi(SimpleUiScreen ui, Action<HoloUser> onUserLoggedIn)
        {
            ProgressScreen.showProgress("generateLoginUi - hasInternet");
            
            InternetConnectionHelper.hasInternet(
                inetAvailable =>
                {
                    if (inetAvailable) {
                        // Only the headset UI path uses this callback; the browser path saves the
                        // user inside triggerDefaultLoginProcedureViaBrowser.
                        Action<bool, HoloUser> loginSuccessCallback = (resultLogin, newUser) => {
                            if (resultLogin) {
                                //invoke OnDestroy and ui.onClose listener
                                if (ui != null) ui.cancelAndCloseScreen();
                                setLoggedInUser(newUser);
                                onUserLoggedIn(newUser);
                            }
                        };

                        if (VRHelper.IsHmd() && ui != null) {
                            ui.show(new LoginUi(loginSuccessCallback));
                        }
                        else {
                            var loginPageUrl = "https://api.service.example/usermodule/login.html";
                            loginPageUrl += generateAllQueryParamsForLoginPageUrl(redirectUrlSchemeAfterLogin) + "#code";

                            triggerDefaultLoginProcedureViaBrowser(
                                loginPageUrl,
                                onUserLoggedIn);
                        }
                    }
                    else {
                        onUserLoggedIn(null);
                    }
        
                    // Closes the progress indicator once a login path has been started, not when
                    // login finishes.
                    ProgressScreen.showProgress("generateLoginUi - hasInternet", 100);
                }
                , 2.5f);
        }

        /// <summary>
        /// Returns true only when the browser was opened. It returns false in edit mode, or when an
        /// intent the app was already started with carried a session, in which case that session is
        /// used instead.
        /// </summary>
        private bool triggerDefaultLoginProcedureViaBrowser(
            String loginPageUrl, 
            Action<HoloUser> loginSuccessCallback)
        {
            if (SystemHelper.isExecutingScriptInEditMode())
            {
                return false;
            }

            IntentFilter.instance();//init the IntentFilter Android plugin in case it wasn't before (calling instance())
            LoginCallbackIntentHandler mono = LoginCallbackIntentHandler.instance();
            
            // Null users are ignored, so a failed lookup keeps the intent listener and clipboard
            // watcher alive for another try. On success the handler object is removed before the
            // user is saved and passed on.
            var onUserLoggedIn = new Action<HoloUser>(user =>
            {
                if (user != null)
                {
                    EventBus.RemoveAllEventListeners(mono);
                    mono.aEx_destroyGameObject();
                    setLoggedInUser(user);
                    loginSuccessCallback.InvokeIfNotNull(user);
                }
            });
            
            // The watcher is attached to the handler's game object, so destroying that object on
            // success also ends clipboard monitoring.
            new LoginViaClipboardWatcher(onUserLoggedIn).monitorSystemClipboard(mono.gameObject);

            //in order to pass the jsession cookie to our device, we have to capture the redirect URL
            //For making this work we have to tell Android, which intents our APP wants to receive 
            //(it is necessary to specify it inside the AndroidManifest.xml, see documentation of the IntentFilter Android plugin) 
            //additionally we have to listen to this intent inside Unity by registering an EventListener (which is done in the next 3 lines)
            EventBus.RemoveEventListener(mono, "OnIntentFilter");
            // Removing the listener first keeps repeated login attempts from stacking duplicate
            // handlers on the same object.
            EventBus.AddEventListener<string>(mono, "OnIntentFilter", intent =>
            {
                checkItentForUsersJSession(intent, onUserLoggedIn);
            });
            
            //checks, if the app was started through intent
            if (!checkCurrentIntentsForUsersJSession(onUserLoggedIn))
            {
                ShareHelper.openUrl(loginPageUrl);
                return true;
            }

            return false;
        }

        public static bool checkCurrentIntentsForUsersJSession(Action<HoloUser> onUserLoggedIn)
        {
            // Scans the intents the app currently holds and stops at the first one that yields a
            // session value.
            string[] intents = IntentFilter.instance().getCurrentIntents();
            if (intents == null) return false;

            foreach (var intent in intents)
            {
                if (checkItentForUsersJSession(intent, onUserLoggedIn))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Accepts only URLs containing "jsession=" and reads the "jsession" query parameter from
        /// them. The cookie is set and the user lookup started before the return value is known,
        /// and the callback gets whatever user the lookup returns, even null. An empty value
        /// matches the pattern, so it still sets the cookie and starts the lookup, yet returns
        /// false.
        /// </summary>
        public static bool checkItentForUsersJSession(string possibleIntent, Action<HoloUser> onUserLoggedIn)
        {
            if (!possibleIntent.isNullOrEmpty() && possibleIntent.Contains("jsession="))
            {
                var queryParams = new Uri(possibleIntent).getQueryParams();
                var jsessionValue = queryParams["jsession"];
                // Only a plain cookie value (RFC 6265 cookie-octets) becomes the session cookie: no ';', ',', space, quote or backslash.
                if (!System.Text.RegularExpressions.Regex.IsMatch(jsessionValue, "^[\\x21\\x23-\\x2B\\x2D-\\x3A\\x3C-\\x5B\\x5D-\\x7E]*$")) return false;

                addJsessionCookie(jsessionValue);
                HoloRestHelper.getLoggedInUser((resultLogin, newUser) =>
                {
                    onUserLoggedIn(newUser);
                });

                return !jsessionValue.isNullOrEmpty();
            }
            return false;
        }

        /// <summary>
        /// Writes the same session id as a cookie for three domains, each with path "/", so
        /// requests to any of those hosts carry it.
        /// </summary>
        public static void addJsessionCookie(string jsessionString)
        {
            bool result = CookieJar.Instance.SetCookie(
               new Cookie("JSESSIONID=" + jsessionString + "; path=/; domain=service.example"), true);
            result = CookieJar.Instance.SetCookie(
               new Cookie("JSESSIONID=" + jsessionString + "; path=/; domain=api.service.example"), true);
            result = CookieJar.Instance.SetCookie(
               new Cookie("JSESSIONID=" + jsessionString + "; path=/; domain=zenterio.com"), true);
        }

        /// <summary>
        /// Offline it goes straight to the cached list. Online it makes sure there is a login
        /// first, but it loads projects whatever user the login step returns.
        /// </summary>
        public void getUserProjects(SimpleUiScreen ui, Action<List<Project>> onListLoaded)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                getUserProjects(onListLoaded);
            }
            else
            {
                getLoggedInUser(ui, a =>
                {
                    getUserProjects(onListLoaded);
                });
            }
        }

        /// <summary>
        /// A locally known user is checked again on the server. If the server rejects it, the saved
        /// user is cleared and the login UI opens. SystemException thrown by the callbacks is
        /// caught and logged, so the progress indicator is still closed.
        /// </summary>
        public void getLoggedInUser(SimpleUiScreen ui, Action<HoloUser> onUserLoggedIn)
        {
            if (loggedInUser != null)
            {
                ProgressScreen.showProgress(LOGIN_USER);

                HoloRestHelper.getLoggedInUser((result, user) =>
                {
                    if (result)
                    {
                        try
                        {
                            setLoggedInUser(user);
                            onUserLoggedIn(user);
                            ProgressScreen.showProgress(LOGIN_USER, 100);
                        }
                        catch (SystemException e)
                        {
                            ProgressScreen.showProgress(LOGIN_USER, 100);
                            Log.e(e.Message);
                        }
                    }
                    else
                    {
                        try
                        {
                            setLoggedInUser(null);
                            generateLoginUi(ui, onUserLoggedIn);
                            ProgressScreen.showProgress(LOGIN_USER, 100);
                        }
                        catch (SystemException e)
                        {
                            ProgressScreen.showProgress(LOGIN_USER, 100);
                            Log.e(e.Message);
                        }
                    }
                });
            }
            else generateLoginUi(ui, onUserLoggedIn);
        }

        /// <summary>
        /// Creates the "user" folder on first use, so callers can write into it without checking
        /// first; logoutV2 deletes it and the next call makes it again.
        /// </summary>
        static FileX getUserFolder() {
            var persistenceRoot = new FileX(Application.persistentDataPath, true);
            var userFolder = persistenceRoot.getChild("user", false);
            if (!userFolder.exists)
            {
                userFolder.createDir();
            }

            return userFolder;
        }

        /// <summary>
        /// Offline it reads projectList.txt and passes null if no list was ever cached. Online it
        /// requests own projects, then shared projects, and the second request starts only inside
        /// the first one's callback.
        /// </summary>
        public void getUserProjects(Action<List<Project>> onListLoaded)
        {
            ProgressScreen.showProgress(projectLoadProcessId);
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                var localProjectList = getUserFolder().getChild("projectList.txt", false);
                if (localProjectList.exists)
                {
                    onListLoaded(localProjectList.loadJsonFile<List<Project>>());
                }
                else
                {
                    Log.e("getUserProjects was called offline and no project list available");
                    onListLoaded(null);
                }
                
                ProgressScreen.showProgress(projectLoadProcessId, 100);
            }
            else {
                new Rest().get<HoloProjectList>("https://api.service.example/v2/projects", projectResponse =>
                {
                    new Rest().get<HoloProjectList>("https://api.service.example/v2/projects/shared", projectResponseShared =>
                    {
                        List<Project> CompleteProjectList = new List<Project>();

                        // If neither request returned data, the session is treated as invalid: it
                        // logs out and reports null instead of caching an empty list.
                        if (projectResponse.data == null && projectResponseShared.data == null) {
                            logoutV2 (onLoggedOut => {
                                onListLoaded(null);
                            });
                            return;
                        }
                        // Shared projects come first in the merged list, followed by the user's
                        // own projects.
                        if (projectResponseShared.data != null) {
                            CompleteProjectList.AddRange (projectResponseShared.data);
                        }
                        if (projectResponse.data != null) {
                            CompleteProjectList.AddRange (projectResponse.data);
                        }
                        IO.saveToJsonFile (CompleteProjectList, getUserFolder().getChild("projectList.txt", false));

                        onListLoaded (CompleteProjectList);
                    });
                       
                    // Runs as soon as the first response arrives, so the indicator closes before
                    // the shared-project request completes.
                    ProgressScreen.showProgress (projectLoadProcessId, 100);
                }).setOnError (e => {
                    Debug.LogException (e);
                    ProgressScreen.showProgress (projectLoadProcessId, 100);
                    onListLoaded(null);
                });
            }
        }
    }

}
