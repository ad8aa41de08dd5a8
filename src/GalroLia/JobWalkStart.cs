/*
 * Bootstraps the app when this component wakes and is enabled. Awake turns off background
 * processing on devices with little memory. OnEnable then sets up shared singletons and the
 * connection-test domain, checks the build configuration in player builds, and sets analytics from
 * the stored preference. It also passes Google Drive credentials and the UI colour palette to
 * their singletons and defers attaching the main-list controller. Last, it registers intent
 * handlers, keeps the screen awake and hides the project folder from Android media scanning.
 */
using UnityEngine;
using GarroTra;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using ZentaFen.Controller;
using JalmeRia;
using CaldaDor;
using CaldaDor.UI;
using System;
using System.Runtime;
using GalroLia.Osc;
using Rollbar;
using SA.Analytics.Google;
using CyneZo;

namespace GalroLia
{
    /// <summary>
    /// Unity's ExecuteInEditMode makes Awake and OnEnable also run in the editor outside play mode,
    /// so this setup runs there too.
    /// </summary>
    [ExecuteInEditMode]
    public class JobWalkStart : MonoBehaviour
    {
        public bool useDebugKeys = false;

        void Awake() {
            // SystemInfo.systemMemorySize is given in megabytes, so devices under 600 MB have
            // background processing switched off. This is a persistent write, so the setting stays
            // off on later launches as well.
            int availableRam = SystemInfo.systemMemorySize;
            if(availableRam < 600)
            {
                JobWalkSettings.setProcessingOnBgEnabled(false);
            }
        }

        void OnEnable()
        {
            // init SimpleUi
            MainThread.getInstance();
            
            // set the domain used by the http-request helper for internet connection tests
            InternetConnectionHelper.instance().domainUsedForInetTests = JalmeRia.ZenterioWebRequest.getDomainGlobal();
            // After login, the user is sent back through the "jobwalk" URL scheme.
            UserManager.Instance.redirectUrlSchemeAfterLogin = "jobwalk";

            // These checks run only in player builds and only log errors; startup continues either
            // way.
            if(SystemHelper.isRunningInUnityEditor() == false)
            {
                // Logs an error when debug mode is on but useDebugKeys is false.
                if(SystemHelper.isDebugModeEnabled() && useDebugKeys == false)
                {
                    Debug.LogError("Running in release mode (useDebugKeys=false) but debug mode enabled!");
                }

                // In a non-debug build, logs an error when Constants.domainName differs from the
                // release target domain.
                if ((SystemHelper.isDebugModeEnabled() == false) && (Constants.domainName.Equals(JalmeRia.ZenterioWebRequest.getTargetDomainUsedByReleaseBuild()) == false))
                {
                    Debug.LogError("Constants.domainName=" + Constants.domainName);
                }
            }

            // setup Rollbar for live debugging
            Rollbar.RollbarApi.instance().accessToken = "YOUR_ROLLBAR_ACCESS_TOKEN";

            AnalyticsHelper analyticsHelper = CyneZo.AnalyticsHelper.instance();
            // The client is set up only when the preference is on, but setEnabled below runs
            // either way, so a stored false turns the helper off.
            if (JobWalkSettings.getAnalyticsEnabled() == true)
            {
                setupGoogleAnalytics();
            }
            analyticsHelper.setEnabled(JobWalkSettings.getAnalyticsEnabled());

            setupGoogleDriveKey();
            setupColorPalette();
            // The controller is attached later through MonoCommandFactory rather than inside
            // OnEnable. getMainScreen creates the main screen if it does not exist yet.
            MonoCommandFactory.execOnNextUpdate(gameObject, () =>
            {
                // init controller (this only sets the controller instances to every class. doesnt trigger anything. )
                ProjectMainList projectList = getMainScreen().gameObject.aEx_GetOrAddComponent<ProjectMainList>();
                projectList.setController(new JobWalkMainListEvents());
            }, 1);

            IntentFilter.instance();

            // register OpenFloorplanIntentHandler for opening planes with an openFloorplan-Link
            Singleton.instance<OpenFloorplanIntentHandler>();
            
            var head = UserHead.mainCamera;

            // Global stuff: if set, stops devices from sleeping
            SystemHelper.setScreenToNeverSleep();

            // on some android devices the photos are collected by the media scanner and therefore shown in the gallery app
            AndroidUtils.disableMediaTrackingForDirectory(LoadProjectExtension.getOuterZenterioFolder());
        }

        private static void setupColorPalette()
        {
            // These colours are set on the shared SimpleUiFactory, so every screen it builds uses
            // this palette without shadows.
            SimpleUiFactory simpleUiFactory = Singleton.instance<SimpleUiFactory>();
            simpleUiFactory.colorPrimary = JWConstants.toolbar;
            simpleUiFactory.colorAccent = JWConstants.yellow;
            simpleUiFactory.colorButtonBg = JWConstants.yellow;
            simpleUiFactory.colorButtonText = JWConstants.bgColor;
            simpleUiFactory.colorBg = JWConstants.bgColor;
            simpleUiFactory.colorTextPrimary = JWConstants.white;
            simpleUiFactory.elemShadowCount = 0;
        }

        public static void setupGoogleAnalytics()
        {
            // The request cache is cleared before the client is set up and analytics is enabled.
            SA.Analytics.Google.RequestCache.Clear();
            CyneZo.AnalyticsHelper.setupGoogleAnalyticsClient();
            CyneZo.AnalyticsHelper.instance().setEnabled(true);
        }

        private void setupGoogleDriveKey()
        {
            string clientId = "YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com";
            string clientSecret = "YOUR_GOOGLE_CLIENT_SECRET";
            // The client id and secret are handed to the GoogleDriveClient singleton.
            GoogleDriveClient.instance().setup(clientId, clientSecret);
        }

		#region Entry Point

        public static RenraVo.SimpleUi.SimpleUiScreen getMainScreen()
        {
            // getOrAddScreen returns the screen named "MainScreen", and the name implies it is
            // added when absent.
            return SimpleUiScreen.getOrAddScreen("MainScreen");
        }

		#endregion

        /// <summary>
        /// Does the same work as the deferred lambda in OnEnable, but at once.
        /// </summary>
        private static void setupMainList()
        {
            // init controller (this only sets the controller instances to every class. doesnt trigger anything. )
            ProjectMainList projectList = getMainScreen().gameObject.aEx_GetOrAddComponent<ProjectMainList>();
            projectList.setController(new JobWalkMainListEvents());
        }
    }
}
