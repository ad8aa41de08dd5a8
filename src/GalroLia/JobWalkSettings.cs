/*
 * Stores the app's user preferences in Unity PlayerPrefs, keeping flags as integers and the
 * waypoint size as a float. Each getter reads its key with a fallback from the static defaults and
 * counts only a stored 1 as true, so any other integer reads as false. Most setters write 1 or 0
 * and return true. The HDR setter is the exception: it stores and applies the value only while
 * OscApi has an instance and a session, and otherwise returns false. A getter and its setter must
 * use the same key string, because nothing else links them.
 */
using UnityEngine;
using System;
using RenraVo.SimpleUi;
using GarroTra;
using JalmeRia;
using GalroLia.Osc;

namespace GalroLia
{
    /// <summary>
    /// All members are static, so every caller shares one set of preferences through PlayerPrefs.
    /// </summary>
    class JobWalkSettings
    {
        /// <summary>
        /// These are the fallbacks used while a key has never been written, and 1 means on. The
        /// fields are not readonly, so changing one at runtime changes what an unset key reads as.
        /// </summary>
        static int defaultUsbModeEnabled    = 0;
        static int defaultPowerSaveEnabled  = 0;
        static int defaultLogoutEnabled     = 0;
        static int defaultDropboxLogoutEnabled = 0;
        static int defaultInfoScreenEnabled = 1;
        static int defaultAutomateLinking   = 0;
        static int defaultHDREnabled        = 0;
        static int defaultGyroEnabled       = 0;
        /// <summary>
        /// With a fallback of 1, the unlisted-project permission reads as allowed until false is
        /// saved.
        /// </summary>
        static int defaultIsPremiumUser     = 1;
        static int defaultHDRInfoScreenShown = 0;
        static int defaultAllowProcessingOnTheBg = 0;
        static int defaultDisablePreview = 0;
        static int defaultProjUnlisted      = 1;
        static int defaultWiFiOnlyEnabled   = 1;
        static int defaultEnableAnalytics   = 1;
        
        /**
        GETTERS / SETTERS
        **/

        public static bool getUsbModeEnabled() {
            // Because the comparison is == 1, a stored 2 or -1 also reads as false.
            return PlayerPrefs.GetInt("usbModeEnabled", defaultUsbModeEnabled) == 1;
        }

        public static bool setUsbModeEnabled(bool newValue){
            PlayerPrefs.SetInt("usbModeEnabled", newValue == true ? 1 : 0);
            return true;
        }

        internal static bool getPowerSaveModeEnabled() {
            return PlayerPrefs.GetInt("powersaveModeEnabled", defaultPowerSaveEnabled) == 1;
        }
        internal static bool setPowerSaveModeEnabled(bool newValue)
        {
            PlayerPrefs.SetInt("powersaveModeEnabled", newValue ? 1 : 0);
            return true;
        }
        internal static bool getLogoutEnabled() {
            return PlayerPrefs.GetInt("logoutEnabled", defaultLogoutEnabled) == 1;
        }
        internal static bool getProcessingOnBgEnabled() {
            return PlayerPrefs.GetInt("processingOnBg", defaultAllowProcessingOnTheBg) == 1;
        }
        internal static bool setProcessingOnBgEnabled(bool newValue)
        {
            PlayerPrefs.SetInt("processingOnBg", newValue ? 1 : 0);
            return true;
        }

        internal static bool setLogoutEnabled(bool newValue) {
            PlayerPrefs.SetInt("logoutEnabled", newValue == true ? 1 : 0);
            return true;
        }
        internal static bool getDropboxLogoutEnabled()
        {
            // The logout flag for this option is stored under the key "dropboxEnabled".
            return PlayerPrefs.GetInt("dropboxEnabled", defaultDropboxLogoutEnabled) == 1;
        }

        internal static bool setDropboxLogoutEnabled(bool newValue)
        {
            PlayerPrefs.SetInt("dropboxEnabled", newValue == true ? 1 : 0);
            return true;
        }
        internal static bool getInfoscreensEnabled() {
            return PlayerPrefs.GetInt("InfoscreensEnabled", defaultInfoScreenEnabled) == 1;
        }
        internal static bool setInfoscreensEnabled(bool newValue)
        {
            PlayerPrefs.SetInt("InfoscreensEnabled", newValue == true ? 1 : 0);
            return true;
        }
        internal static bool getAutomateLinkingEnabled() {
            return PlayerPrefs.GetInt("automateLinkingEnabled", defaultAutomateLinking) == 1;
        }
        internal static bool setAutomateLinkingEnabled(bool newValue)
        {
            PlayerPrefs.SetInt("automateLinkingEnabled", newValue ? 1 : 0);
            return true;
        }
        internal static bool getHDREnabled() {
            return PlayerPrefs.GetInt("HDREnabled", defaultHDREnabled) == 1;
        }
        internal static bool setHDREnabled(bool newValue)
        {
            // Both conditions must hold. If the instance is null, the second check is skipped by
            // short-circuit evaluation, so GetSession is never called on null.
            if (OscApi.instance(false) != null && OscApi.instance(false).GetSession() != null)
            {
                // The preference is written first and then pushed to OscApi, so the stored flag
                // and the active HDR state change together.
                PlayerPrefs.SetInt("HDREnabled", newValue == true ? 1 : 0);
                OscApi.instance(false).enableHDR(newValue);
                return true;
            }
            else
            {
                // Nothing is stored in this case. The stored HDR value stays as it was, so a
                // caller can use false to put its UI back.
                return false;
            }
        }
        internal static bool getUploadSettingsWiFiOnlyEnabled() {
            return PlayerPrefs.GetInt("uploadSettingsWiFiOnlyEnabled", defaultWiFiOnlyEnabled) == 1;
        }

        internal static bool setUploadSettingsWiFiOnlyEnabled(bool newValue)
        {
            PlayerPrefs.SetInt("uploadSettingsWiFiOnlyEnabled", newValue ? 1 : 0);
            return true;
        }

        /// <summary>
        /// The three presets are 0.4, 0.7 and 1. Medium matches the fallback in getWpSize.
        /// </summary>
        internal static void setWpSizeSmall()
        {
            setWpSize(0.4f);
        }

        internal static void setWpSizeMedium()
        {
            setWpSize(0.7f);
        }

        internal static void setWpSizeLarge()
        {
            setWpSize(1f);
        }

        internal static float getWpSize()
        {
            // With no stored size, 0.7 comes back, the same value setWpSizeMedium writes.
            return PlayerPrefs.GetFloat("waypointSize", 0.7f);
        }
        
        internal static void setWpSize(float newSize) {
            // Every size change is logged, including the ones made through the three preset
            // setters.
            Debug.Log("setWpSize(" + newSize + ")");
            PlayerPrefs.SetFloat("waypointSize", newSize);
        }

        public static bool getGyroModeEnabled() {
            return PlayerPrefs.GetInt("gyroEnabled", defaultGyroEnabled) == 1;
        }

        public static bool setGyroModeEnabled(bool newValue) {
            PlayerPrefs.SetInt("gyroEnabled", newValue == true ? 1 : 0);
            return true;
        }
        [Obsolete("use currentUser.unlistedAllowed() instead")]
        internal static bool getUserIsAllowedToCreateUnlistedProjects() {
            // This reads the same "isPremiumUser" key that
            // saveUserIsAllowedToCreateUnlistedProjects writes.
            return PlayerPrefs.GetInt("isPremiumUser", defaultIsPremiumUser) == 1;
        }
        [Obsolete("the user object contains this information so this data should not be stored duplicated here as well")]
        internal static void saveUserIsAllowedToCreateUnlistedProjects(bool isPremiumUser)
        {
            PlayerPrefs.SetInt("isPremiumUser", isPremiumUser == true ? 1 : 0);
        }

        internal static bool getHDRInfoscreenShown()
        {
            return PlayerPrefs.GetInt("HDRInfoscreenShown", defaultHDRInfoScreenShown) == 1;
        }

        internal static bool setHDRInfoscreenShown(bool newValue)
        {
            PlayerPrefs.SetInt("HDRInfoscreenShown", newValue ? 1 : 0);
            return true;
        }

        internal static bool getAnalyticsEnabled()
        {
            return PlayerPrefs.GetInt("EnableAnalytics", defaultEnableAnalytics) == 1;
        }

        internal static bool setEnableAnalytics(bool newValue)
        {
            PlayerPrefs.SetInt("EnableAnalytics", newValue ? 1 : 0);
            return true;
        }

        internal static bool isPreviewDisabled()
        {
            // A stored 1 under "EnablePreview" means the preview is disabled. setPreviewDisabled
            // writes the same key, so true passed in comes back as true here.
            return PlayerPrefs.GetInt("EnablePreview", defaultDisablePreview) == 1;
        }

        internal static bool setPreviewDisabled(bool enable)
        {
            // The parameter is named enable, but true stores 1, which isPreviewDisabled reports as
            // disabled.
            PlayerPrefs.SetInt("EnablePreview", enable? 1: 0);
            return true;
        }
    }
}
