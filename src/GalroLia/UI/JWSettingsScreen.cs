/*
 * Builds the settings screen as a UiModifier: a header, checkboxes that write straight through to
 * JobWalkSettings, a room icon size dropdown, a logout row for each signed-in service, and the
 * installed app version. Most checkbox handlers and every logout handler record an analytics event
 * before they act. getLogOutPanel builds each logout row. When a logout goes ahead, its handler
 * closes this screen and shows a freshly built one, so the rows match the new sign-in state.
 * Pressing cancel saves the screen instead of discarding it.
 */
using System.Collections.Generic;

namespace GalroLia.UI {
    using System;
    using SimpleUi.UI;
    using CyneZo;
    using CaldaDor.UI;
    using RenraVo.SimpleUi;
    using RenraVo.SimpleUi.Util;
    using UnityEngine.Events;
    using UnityEngine;
    using UnityEngine.UI;
    using CaldaDor;
    using JalmeRia;
    using UcDropbox;

    class JWSettingsScreen {

        /// <summary>
        /// Wraps newSettingsScreen so that callers can pass it to ui.show; the logout handlers also
        /// use it to rebuild this screen.
        /// </summary>
        public static UiModifier newSettingsUiScreen() {
            return new UiModifier(newSettingsScreen);
        }

        private static void newSettingsScreen(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {

            AnalyticsHelper.TrackScreenEvent("SettingsUI", "opened", string.Empty, -1);

            var panel = f.newDefaultVerticalContainer(target);
            panel.aEx_addChild(f.newActionbar(ui, "Settings", TextAnchor.MiddleLeft));

            var settingsPanel = panel.aEx_addChild(f.newDefaultVerticalPanelWithPadding());
            // Each checkbox starts from the stored setting, and its callback returns the matching
            // setter's result.
            settingsPanel.aEx_addChild(f.newCheckbox("Upload via WiFi only", JobWalkSettings.getUploadSettingsWiFiOnlyEnabled(), (newValue) => {
                AnalyticsHelper.TrackScreenEvent("SettingsUI", "checked " + newValue, "wifi only", -1);
                return JobWalkSettings.setUploadSettingsWiFiOnlyEnabled(newValue);
            }));
            settingsPanel.aEx_addChild(f.newCheckbox("Disable image preview", JobWalkSettings.isPreviewDisabled(), (newValue) => {
                AnalyticsHelper.TrackScreenEvent("SettingsUI", "checked " + newValue, "Disable image preview", -1);
                return JobWalkSettings.setPreviewDisabled(newValue);
            }));
            settingsPanel.aEx_addChild(f.newCheckbox("Rotate 360 preview by sensors", JobWalkSettings.getGyroModeEnabled(), (newValue) => {
                AnalyticsHelper.TrackScreenEvent("SettingsUI", "checked " + newValue, "gyro", -1);
                return JobWalkSettings.setGyroModeEnabled(newValue);
            }));

            settingsPanel.aEx_addChild(f.newCheckbox("Enable Analytics", JobWalkSettings.getAnalyticsEnabled(), (newValue) => {
                AnalyticsHelper.TrackScreenEvent("SettingsUI", "checked " + newValue, "analytics", -1);
                // Turning analytics off destroys the helper's game object at once, and turning it
                // on runs the app's analytics setup again. The event is tracked before either
                // branch runs, so the disabling click is logged too.
                if(!newValue) {
                    AnalyticsHelper.instance(true).gameObject.aEx_destroy();
                } else {
                    JobWalkStart.setupGoogleAnalytics();
                }
                return JobWalkSettings.setEnableAnalytics(newValue);
            }));

            // Unlike the other checkboxes, this one records no analytics event.
            settingsPanel.aEx_addChild(f.newCheckbox("Enable processing photos in the background", JobWalkSettings.getProcessingOnBgEnabled(), (newValue) => {
				return JobWalkSettings.setProcessingOnBgEnabled(newValue);
            }));

            var floorPlanPointerSizePanel = settingsPanel.aEx_addChild(f.newHorizontalPanel(TextAnchor.MiddleCenter));
            floorPlanPointerSizePanel.aEx_addChild(f.newText("Room Icon Size: ", 1f));
			// The stored size is mapped to a dropdown index around 0.7. For example, 0.5 gives 0
			// (Small), 0.9 gives 2 (Large), and exactly 0.7 stays at 1 (Medium).
			var sizeOfWp = JobWalkSettings.getWpSize();
			int initialWaypointSizeIndex = 1;
			if (sizeOfWp < 0.7f)
			{
				initialWaypointSizeIndex = 0;
			}
			if (sizeOfWp > 0.7f)
			{
				initialWaypointSizeIndex = 2;
			}
            // The option order from newWaypointSizeOptions must match these indices; picking an
            // option runs its setter action.
            floorPlanPointerSizePanel.aEx_addChild(f.newDropdown(newWaypointSizeOptions(), initialWaypointSizeIndex));

            // The ZenteRio logout row is added only while a user is logged in, because
            // newLogoutButton reads that user's mail address.
            if (UserManager.Instance.loggedInUser != null) {
                var logoutButton = newLogoutButton(ui, f);
                settingsPanel.aEx_addChild(logoutButton);
            }

            // The Dropbox logout flag is refreshed from the live link state before it is read, so
            // the row follows whether Dropbox is currently linked.
            JobWalkSettings.setDropboxLogoutEnabled(DropBoxClientV2.isLinked());
            if (JobWalkSettings.getDropboxLogoutEnabled()) {
                var serverEmailAddr = DropBoxClientV2.getEmailAddr();
                // A missing address leaves the second text line empty; otherwise the address is
                // wrapped in parentheses.
                serverEmailAddr = serverEmailAddr.isNullOrEmpty() ? string.Empty : "(" + serverEmailAddr + ")";
                var textLogoutDropBox = "Logout from " + "Dropbox" + " \n" + serverEmailAddr;
                var logOutDropBox = getLogOutPanel(
                    ui, f, textLogoutDropBox,
                    (_) => {
                        AnalyticsHelper.TrackScreenEvent("SettingsUI", "logout", "dropbox", -1);
                        // The link is dropped and the flag cleared before the screen is rebuilt,
                        // so the new screen shows no Dropbox row.
                        DropBoxClientV2.unlinked();
                        JobWalkSettings.setDropboxLogoutEnabled(false);
                        ui.saveAndCloseScreen();
                        ui.show(newSettingsUiScreen());
                    });
                settingsPanel.aEx_addChild(logOutDropBox);
            }

            // Google Drive keeps no stored flag here; its login state is asked of the client each
            // time the screen is built.
            if (GoogleDriveClient.instance(true).isLoggedIn()) {
                string serverEmailAddr = GoogleDriveClient.instance(true).getLoggedInUser();
                serverEmailAddr = serverEmailAddr.isNullOrEmpty() ? string.Empty : "(" + serverEmailAddr + ")";
                var textLogoutGoogleDrive = "Logout from " + "GoogleDrive" + " \n" + serverEmailAddr;
                var logOutGRIVE = getLogOutPanel(
                    ui, f, textLogoutGoogleDrive,
                    (_) => {
                        AnalyticsHelper.TrackScreenEvent("SettingsUI", "logout", "GoogleDrive", -1);
                        GoogleDriveClient.instance(true).logOutFromGoogleDrive();
                        ui.saveAndCloseScreen();
                        ui.show(newSettingsUiScreen());
                    });
                settingsPanel.aEx_addChild(logOutGRIVE);
            }

            // Reading and showing the version is guarded, so an exception is only logged and the
            // cancel listener below is still attached.
            try {
                var versionPanel = settingsPanel.aEx_addChild(f.newHorizontalPanel(TextAnchor.MiddleCenter), false, false);
                var appVersion = UnityEngine.Application.version;
                versionPanel.aEx_addChild(f.newText("JobWalk App version installed: " + appVersion, 1f));
            } catch (Exception e) {
                Debug.LogException(e);
            }

            var listener = target.AddComponent<OnCancelListener>();
            // Cancel saves the screen state rather than closing it, and returning true marks the
            // cancel as handled.
            listener.onCancel = () => { ui.saveScreen(); return true; };
        }

        /// <summary>
        /// Builds a clickable row with the logout icon first and the text after it, and the whole
        /// panel is the click target. The text parameter serves every service's row, not only
        /// Dropbox.
        /// </summary>
        private static GameObject getLogOutPanel(SimpleUiScreen ui, SimpleUiFactory f, string textLogoutDropBox, UnityAction<GameObject> OnClicked) {
            var logoutPanel = f.newHorizontalPanel(TextAnchor.MiddleLeft);
            // Top padding of 24 and bottom padding of 16 keep the logout rows apart.
            UIHelperClass.setTopBottomPaddingHorPanel(logoutPanel, 24, 16);
            addLogoutButton(f, logoutPanel);

            var txtCrushedLogout = f.newText(textLogoutDropBox, 1f);
            logoutPanel.aEx_addChild(txtCrushedLogout);

            f.setOnClick(logoutPanel, OnClicked);
            return logoutPanel;
        }

        /// <summary>
        /// The options are added in the order Small, Medium, Large, which matches indices 0 to 2
        /// chosen in newSettingsScreen.
        /// </summary>
        private static List<Pair<Dropdown.OptionData, System.Action>> newWaypointSizeOptions()
        {
            var options = new List<Pair<Dropdown.OptionData, System.Action>>();
            options.Add(new Pair<Dropdown.OptionData, System.Action>(new Dropdown.OptionData("Small"), () => { JobWalkSettings.setWpSizeSmall();  }));
            options.Add(new Pair<Dropdown.OptionData, System.Action>(new Dropdown.OptionData("Medium"), () => { JobWalkSettings.setWpSizeMedium(); }));
            options.Add(new Pair<Dropdown.OptionData, System.Action>(new Dropdown.OptionData("Large"), () => { JobWalkSettings.setWpSizeLarge(); }));

            return options;
        }

        private static GameObject newLogoutButton(SimpleUiScreen ui, SimpleUiFactory f) {
            var textLogoutZenteRio = "Logout from " + "ZenteRio" + " \n(" + UserManager.Instance.loggedInUser.mailAddress + ")";
            var logoutButton = getLogOutPanel(ui, f, textLogoutZenteRio, _ => {
                var keyLogoutInProgress = "logoutInProgress";
                // The same progress key is used at the start and on both end paths, so the 100
                // percent calls finish the progress shown here.
                ProgressScreen.showProgress(keyLogoutInProgress, 0, true);
                AnalyticsHelper.TrackScreenEvent("SettingsUI", "logout", "zenterio", -1);
                // The WiFi-only upload setting is passed to the connectivity check; the server
                // logout is tried only when its callback reports true.
                InternetConnectionHelper.isInternetAvailable(JobWalkSettings.getUploadSettingsWiFiOnlyEnabled(), (inetViaWifi) => {
                    if(inetViaWifi) {
                        // The logout flag is cleared and the screen rebuilt whatever logoutWorked
                        // reports.
                        UserManager.Instance.logoutV2(logoutWorked => {
                            ProgressScreen.showProgress(keyLogoutInProgress, 100, true);
                            JobWalkSettings.setLogoutEnabled(false);
                            ui.saveAndCloseScreen();
                            ui.show(newSettingsUiScreen());
                        });
                    } else {
                        // Without a connection, the progress is ended and a toast is shown, and
                        // the user stays logged in with the screen unchanged.
                        ProgressScreen.showProgress(keyLogoutInProgress, 100, true);
                        Toast.show("Can't logout. Check the internet connection!");
                    }
                });
            });
            return logoutButton;
        }

        private static void addLogoutButton(SimpleUiFactory f, GameObject horizontalPanel) {
            // The icon is scaled at 0.12 and tinted with the factory's accent colour; an Image
            // component is added if the image object lacks one.
            var icon = horizontalPanel.aEx_addChild(f.newImage("CaldaDor/Icons/white/ic_logout", 0.12f));
            var iconColor = icon.aEx_GetOrAddComponent<Image>();
            iconColor.color = f.colorAccent;
        }
    }
}
