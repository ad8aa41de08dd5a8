/*
 * Shows numbered steps for connecting a 360° camera over WiFi, varied by whether the platform can
 * open WiFi settings and whether USB mode is enabled. While the screen is active it leaves
 * fullscreen, enables OscApi and waits for a camera connection, then shows a toast and runs the
 * action given to the constructor with the screen; leaving the screen restores fullscreen.
 * Cancelling destroys the OscApi object's GameObject. On Android it also watches whether internet
 * comes over cellular and warns the user to turn cellular data off.
 */
using System;
using GalroLia.Osc;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using CyneZo;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI.Helper;

using UnityEngine;
using GarroTra;
using JalmeRia;
using System.Diagnostics.CodeAnalysis;

namespace GalroLia {
    [Obsolete("Use V2", true)]
    public class ConnectCamInfoUI : UiScreen {
        private CaldaDor.DataModel.Project p;
        private SlideContainer tour;

        /// <summary>
        /// May stay null; it is checked before it is invoked on connection.
        /// </summary>
        private readonly Action<SimpleUiScreen> onConnectedAction;
        public ConnectCamInfoUI(CaldaDor.DataModel.Project p, SlideContainer tour, Action<SimpleUiScreen> onCamConnectedAction) {
            this.p = p;
            this.tour = tour;
            if (onCamConnectedAction != null) {
                this.onConnectedAction = onCamConnectedAction;
            }
        }

        [SuppressMessage("ReSharper", "SimplifyConditionalTernaryExpression")]
        [SuppressMessage("ReSharper", "ConvertTernaryToNullCoalescing")]
        [SuppressMessage("ReSharper", "RedundantCast")]
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            GameObject vertical = f.newDefaultVerticalContainer(target);
            vertical.aEx_addChild(f.newActionbar("Connecting 360° Camera", JWConstants.toolbar, ui, style: TextAnchor.MiddleLeft, padding: 0));

            GameObject llMain = vertical.aEx_addChild(f.newVerticalPanel());
            GameObject llFirst = llMain.aEx_addChild(f.newHorizontalPanel(TextAnchor.MiddleCenter));
            llFirst.aEx_addChild(f.newImage("UcJobWalk/Icons/ic_connectCamWiFi", 1f, size: 85f));

            const string textTurnOnCam = "1. Turn on your 360° camera";
            const string textOpenWiFiSettings = "2. Open your phone's WiFi settings";
            const string textChooseCamNetwork = "3. Choose your camera's WiFi to connect your phone and camera";
            const string textConnectionEstablished = "4. Please wait, once the connection is established the screen will redirect automatically";
            const float spacing = 0.05f;

            var text = f.newTextCaption(textTurnOnCam);
            UIHelperClass.addRowOnVerticalPanel(f, llMain, text, spacing);

            var textTwo = f.newTextCaption(textOpenWiFiSettings);
            UIHelperClass.addRowOnVerticalPanel(f, llMain, textTwo, spacing);

            // The cellular check is only started on Android.
            if (SystemHelper.isAndroid()) {
                checkIfInetViaCellularOnAndroid(ui);
            }

            // When the platform can open WiFi settings a button does so; otherwise the manual
            // steps 2a and 2b are shown instead.
            if (ShareHelper.isOpenWifiSettingsSupported()) {
                var buttonLinePanel = llMain.aEx_addChild(f.newHorizontalPanel(TextAnchor.MiddleCenter));
                buttonLinePanel.aEx_addChild(f.newPlaceholder(0.1f));
                buttonLinePanel.aEx_addChild(f.newButton("OPEN WIFI SETTINGS", 1f, JWConstants.white, (go) => {
                    AnalyticsHelper.TrackScreenEvent("ConnectCamInfoUI", "openWifiSettings", string.Empty);
                    ShareHelper.openWifiSettings();
                }));
                buttonLinePanel.aEx_addChild(f.newPlaceholder(0.1f));
            } else {
                const string textOpenWifiSettings2 = "2a. From your Homescreen, go to Settings > WiFi";
                var textOpenWifiSettings2Ui = f.newTextCaption(textOpenWifiSettings2);
                UIHelperClass.addRowOnVerticalPanel(f, llMain, textOpenWifiSettings2Ui, spacing);

                const string textOpenWifiSettings3 = "2b. Tap on the name of the WiFi network of your 360° camera e.g. THETAXS0010...";
                var textOpenWifiSettings3Ui = f.newTextCaption(textOpenWifiSettings3);
                UIHelperClass.addRowOnVerticalPanel(f, llMain, textOpenWifiSettings3Ui, spacing);
            }

            // In USB mode steps 3 and 4 are replaced by a note and a NO WIFI button. That button
            // opens ManualProcedureInfoUI when info screens are enabled, or the floor-plan manager
            // otherwise.
            if (JobWalkSettings.getUsbModeEnabled()) {
                const string textNoWifiAvailable = "If you have no WiFi connection available to you, you can choose the alternative option below.";
                var textNoWifiAvailableUi = f.newTextCaption(textNoWifiAvailable);
                UIHelperClass.addRowOnVerticalPanel(f, llMain, textNoWifiAvailableUi, spacing);

                var buttonLinePanel = llMain.aEx_addChild(f.newHorizontalPanel(TextAnchor.MiddleCenter));
                buttonLinePanel.aEx_addChild(f.newPlaceholder(0.1f));
                buttonLinePanel.aEx_addChild(f.newButton("NO WIFI", 0.3f, JWConstants.white, (go) => {
                    if (JobWalkSettings.getInfoscreensEnabled()) {
                        ui.show(new ManualProcedureInfoUI(p, tour), true);
                    } else {
                        ui.show(new FloorplanManagerHud(p, tour, false, 0), true);
                    }
                }));
                // The placeholder, button and placeholder sizes 0.1, 0.3 and 0.6 add up to 1.
                buttonLinePanel.aEx_addChild(f.newPlaceholder(0.6f));
            } else {
                var textChooseCamNetworkUi = f.newTextCaption(textChooseCamNetwork);
                UIHelperClass.addRowOnVerticalPanel(f, llMain, textChooseCamNetworkUi, spacing);

                var textConnectionEstablishedUi = f.newTextCaption(textConnectionEstablished);
                UIHelperClass.addRowOnVerticalPanel(f, llMain, textConnectionEstablishedUi, spacing);
            }

            LifecycleListener listenerSetup = target.AddComponent<LifecycleListener>();
            listenerSetup.setup(() => {
                Screen.fullScreen = false;
                OscApi o = OscApi.instance();
                o.setEnabled(true);
                // The callback runs once a camera session is established; the action, when
                // present, decides which screen follows.
                o.waitForConnection(session => {
                    Debug.Log("360 camera connected!");
                    SimpleUi.UI.Toast.show("360 camera connected");
                    if (onConnectedAction != null) {
                        onConnectedAction(ui);
                    }
                });
            }, () => {
                Screen.fullScreen = true;
            });

            OnCancelListener listenerCancel = target.AddComponent<OnCancelListener>();
            listenerCancel.onCancel = delegate {
                Debug.Log("Cancel request received, will cancel OSC listening");
                // Destroying the OscApi GameObject ends the connection wait that was started when
                // the screen became active.
                OscApi.instance(false).aEx_destroyGameObject();
                return true;
            };
        }

        /// <summary>
        /// Each check runs on the next update of the screen's GameObject. As long as WiFi provides
        /// internet, the check schedules itself again, so it polls until WiFi loses internet. Then
        /// a single cellular check shows the warning overlay only if cellular has internet and no
        /// camera is connected yet; after that it does not run again.
        /// </summary>
        private void checkIfInetViaCellularOnAndroid(SimpleUiScreen ui) {
            MonoCommandFactory.execOnNextUpdate(ui.gameObject, () => {
                InternetConnectionHelper.hasInternetViaWifi((inetViaWifi) => {
                    if (!inetViaWifi) {
                        InternetConnectionHelper.hasInternetViaPhoneNetwork((inetViaCellular) => {
                            if (inetViaCellular && !OscApi.instance().isConnectedToCamera()) {
                                TransparentOverlay.showOverlay(showWarningOnAndroidNoCellularNetworkAllowed, true, stopBlockingBackgroundUponBackpress: true);
                            }
                        });
                    } else {
                        checkIfInetViaCellularOnAndroid(ui);
                    }
                });
            });
        }

        /// <summary>
        /// Content builder for the overlay, with the same parameters as a screen's createUi.
        /// </summary>
        private void showWarningOnAndroidNoCellularNetworkAllowed(SimpleUiScreen ui, SimpleUiFactory f, GameObject v) {
            v.aEx_addChild(f.newTextCaption("You need to deactivate your cellular network so that the device is only connected to the Camera and not to the internet anymore!", 20, TextAnchor.MiddleCenter));
        }
    }
}
