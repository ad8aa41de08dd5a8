/*
 * Builds the screen that guides a user through joining a 360° camera's WiFi, and hands control on
 * once the camera answers over OSC. createUi lays out an optional WiFi-settings button, a model
 * dropdown and four instruction panels, and the dropdown's actions switch which single panel is
 * visible. A lifecycle listener starts connectOscApi, which either reuses an OscApi instance that
 * already has a session or enables one and waits. Both paths end in OnCamConnectedAction, which
 * runs the caller's callback and may show the HDR choice screen. Meanwhile a polling check warns
 * when mobile data, rather than WiFi, carries internet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using GalroLia.Osc;
using CaldaDor.DataModel;
using JalmeRia;

namespace GalroLia {
  public class ConnectCamInfoUIV2 : UiScreen {

    /// <summary>
    /// One instruction panel per camera model. The add*Description methods create them and the
    /// On*Clicked handlers toggle them, so those handlers rely on createUi having run first.
    /// </summary>
    private GameObject thetaVertContainer;
    private GameObject gearVertContainer;
    private GameObject irisVertContainer;
    private GameObject lgVertContainer;

    /// <summary>
    /// Receives the screen once a camera connects. It may be null, since it is only run through
    /// InvokeIfNotNull.
    /// </summary>
    private Action<SimpleUiScreen> onConnectedAction;

    public ConnectCamInfoUIV2(Action<SimpleUiScreen> onCamConnectedAction) {
      this.onConnectedAction = onCamConnectedAction;
    }

    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
      GameObject verticalMain = f.newDefaultVerticalContainer(target, -1, 0);
      verticalMain.aEx_addChild(f.newActionbar(ui, "CONNECT 360° CAMERA"));

      GameObject verticalBar = verticalMain.aEx_addChild(f.newVerticalPanel(16f, 48));
      // The button is added only where ShareHelper reports that the WiFi settings can be opened.
      if (ShareHelper.isOpenWifiSettingsSupported()) {
        verticalBar.aEx_addChild(f.newButton("OPEN WIFI SETTINGS", -1, JWConstants.accentColor, a => ShareHelper.openWifiSettings()));
      }

      // Starts the delayed, repeating mobile-data check in the background; building the rest of
      // the screen does not wait for it.
      this.checkIfInetViaCellular(ui);

      string s = "Not sure how to connect your 360° Camera? Find specific instructions by searching its model.";
      verticalBar.aEx_addChild(f.newText(s, 1f));
      this.setupDropdown(f, verticalBar);

      // This order fixes the panel order under the dropdown. Only the Theta S panel is left
      // active, which matches the dropdown's first entry.
      this.addThetaSDescription(f, verticalBar);
      this.addGearDescription(f, verticalBar);
      this.addIris360Description(f, verticalBar);
      this.addLG360Description(f, verticalBar);

      // The first callback leaves full screen and starts or reuses the OSC connection, and the
      // second returns to full screen. Connecting is therefore tied to the screen's lifecycle, not
      // to a button.
      target.AddComponent<LifecycleListener>().setup(() => {
        Screen.fullScreen = false;
        ConnectCamInfoUIV2.connectOscApi(ui, onConnectedAction);
      }, () => {
        Screen.fullScreen = true;
      });

      // Backing out destroys the game object of the OscApi instance fetched with instance(false);
      // the handler then returns true.
      target.AddComponent<OnCancelListener>().onCancel = () => {
        OscApi.instance(false).aEx_destroyGameObject();
        return true;
      };
    }

    /// <summary>
    /// Static and public, so other screens can start the connection as well. An instance from
    /// instance(false) is reused only if it has a session; otherwise instance() supplies one, it is
    /// enabled, and the callback waits for waitForConnection. For example, a first call with no
    /// session enables and waits, while a call after a session exists goes straight to
    /// OnCamConnectedAction.
    /// </summary>
    public static void connectOscApi(SimpleUiScreen ui, Action<SimpleUiScreen> onConnectedAction = null) {
      if (OscApi.instance(false) == null || OscApi.instance(false).GetSession() == null) {
        OscApi oscApi = OscApi.instance();
        oscApi.setEnabled();
        oscApi.waitForConnection(a => OnCamConnectedAction(ui, onConnectedAction, oscApi));
      } else {
        OnCamConnectedAction(ui, onConnectedAction, OscApi.instance(false));
      }
    }

    /// <summary>
    /// Shows a toast, lets OscErrorScreens inspect the camera, then runs the optional callback. The
    /// HDR screen appears only while its 'shown' flag is unset. Its OK button sets that flag, but
    /// cancelling leaves it unset, so the screen returns on the next connection.
    /// </summary>
    private static void OnCamConnectedAction(SimpleUiScreen ui, Action<SimpleUiScreen> onConnectedAction, OscApi oscApi) {
      SimpleUi.UI.Toast.show("360 camera connected");
      OscErrorScreens.checkForOscErrors(oscApi);

      onConnectedAction.InvokeIfNotNull(ui);
      if (!JobWalkSettings.getHDRInfoscreenShown())
      {
        HDRInfoScreenUI.showHDRInfoScreen(null);
      }
    }

    private void setupDropdown(SimpleUiFactory f, GameObject verticalBar) {
      List<Pair<Dropdown.OptionData, Action>> list = new List<Pair<Dropdown.OptionData, Action>>();
      DropdownExt.RemoteContr remoteContr = new DropdownExt.RemoteContr();

      list.Add(this.newDropdownItem("Ricoh Theta S", () => this.OnThetaSClicked()));
      list.Add(this.newDropdownItem("Samsung Gear 360 <b>(1st Generation)</b>", () => this.OnGear360Clicked()));
      list.Add(this.newDropdownItem("NCTech Iris 360", () => this.OnIrisClicked()));
      list.Add(this.newDropdownItem("LG 360 CAM", () => this.OnLG360Clicked())); 

      verticalBar.aEx_addChild(f.newDropdown(list, 0, remoteContr, 0.6f));
    }

    /// <summary>
    /// Built without SetActive(false), so this panel is the one visible when the screen opens.
    /// </summary>
    private void addThetaSDescription(SimpleUiFactory f, GameObject vMain) {
      this.thetaVertContainer = vMain.aEx_addChild(f.newVerticalPanel(8f, 32));
      this.thetaVertContainer.aEx_addChild(f.newText("1. Turn on the Ricoh Theta S.", 1f));
      this.thetaVertContainer.aEx_addChild(f.newText("2. Open your phone's WiFi settings.", 1f));
      this.thetaVertContainer.aEx_addChild(f.newText("3. Choose your camera's WiFi to connect your phone and camera.", 1f));
      this.thetaVertContainer.aEx_addChild(f.newText("4. Please wait, once the connection is established the screen will redirect you automatically.", 1f));
      vMain.aEx_addChild(this.thetaVertContainer);
    }

    /// <summary>
    /// Hidden at first; only OnGear360Clicked makes it visible.
    /// </summary>
    private void addGearDescription(SimpleUiFactory f, GameObject vMain) {
      this.gearVertContainer = vMain.aEx_addChild(f.newVerticalPanel(8f, 32));
      this.gearVertContainer.aEx_addChild(f.newText("1. Make sure a micro SD card is inserted. The card slot is located behind the lid.", 1f));
      this.gearVertContainer.aEx_addChild(f.newText("2. Turn on the camera by pressing and holding the power button on the side.", 1f));
      this.gearVertContainer.aEx_addChild(f.newText("3. Press and hold the Menu button until you see \"<b>Gear 360 Manager</b>\".", 1f));
      this.gearVertContainer.aEx_addChild(f.newText("4. Press the Menu button twice until you see \"<b>Google Street View</b>\".", 1f));
      this.gearVertContainer.aEx_addChild(f.newText("5. Press the button on the top of the camera to select this mode and turn on the Wi-Fi.", 1f));
      this.gearVertContainer.aEx_addChild(f.newText("6. Connect your phone to the Samsung Gear 360’s wifi network (which will end in \".OSC\"). The default password is the set of 8 numbers shown on the second line of the camera display.", 1f));
      this.gearVertContainer.aEx_addChild(f.newText("7. Open the JobWalkApp.", 1f));
      this.gearVertContainer.aEx_addChild(f.newText("8. Please wait, once the connection is established the screen will redirect you automatically.", 1f));

      this.gearVertContainer.SetActive(false);
      vMain.aEx_addChild(this.gearVertContainer);
    }

    /// <summary>
    /// Hidden at first; only OnIrisClicked makes it visible.
    /// </summary>
    private void addIris360Description(SimpleUiFactory f, GameObject vMain) {

      this.irisVertContainer = vMain.aEx_addChild(f.newVerticalPanel(8f, 32));
      this.irisVertContainer.aEx_addChild(f.newText("1. Make sure a micro SD card is inserted. The card slot is located on the right side behind the foam lid.", 1f));
      this.irisVertContainer.aEx_addChild(f.newText("2. Turn the camera on by moving the power switch from left to right.", 1f));
      this.irisVertContainer.aEx_addChild(f.newText("3. On your phone, open the Settings app.", 1f));
      this.irisVertContainer.aEx_addChild(f.newText("4. Connect your phone to the NCTech iris 360’s wifi network (which will end in \"<b>.OSC</b>\"). The default password is \"<b>iris-360</b>\".", 1f));
      this.irisVertContainer.aEx_addChild(f.newText("5. Press the button on the top of the camera to select this mode and turn on the Wi-Fi.", 1f));
      this.irisVertContainer.aEx_addChild(f.newText("6. Open the JobWalkApp.", 1f));
      this.irisVertContainer.aEx_addChild(f.newText("7. Please wait, once the connection is established the screen will redirect you automatically.", 1f));

      this.irisVertContainer.SetActive(false);
      vMain.aEx_addChild(this.irisVertContainer);
    }

    /// <summary>
    /// Hidden at first; only OnLG360Clicked makes it visible.
    /// </summary>
    private void addLG360Description(SimpleUiFactory f, GameObject vMain) {

      this.lgVertContainer = vMain.aEx_addChild(f.newVerticalPanel(8f, 32));
      this.lgVertContainer.aEx_addChild(f.newText("1. Turn on the camera by pressing the power button on the side.", 1f));
      this.lgVertContainer.aEx_addChild(f.newText("2. Turn on the Wi-Fi of the camera by double clicking the power button and the button on the front at the same time. When the Wi-Fi is connected, a blue light will flash.", 1f));
      this.lgVertContainer.aEx_addChild(f.newText("3. Connect your phone to the LG360 CAM’s wifi network (which will end in “<b>.OSC</b>”). The default password consists of \"00\" followed by the last 6 characters of the wifi network. For example, for wifi network LGR105_02CNDF the password is \"0002CNDF\".", 1f));
      this.lgVertContainer.aEx_addChild(f.newText("4. Open the JobWalkApp.", 1f));
      this.lgVertContainer.aEx_addChild(f.newText("5. Please wait, once the connection is established the screen will redirect you automatically.", 1f));

      this.lgVertContainer.SetActive(false);
      vMain.aEx_addChild(this.lgVertContainer);
    }

    /// <summary>
    /// Each On*Clicked handler activates one of the four panels and deactivates the other three, so
    /// only one set of instructions is on screen.
    /// </summary>
    private void  OnThetaSClicked() {
  
      this.thetaVertContainer.aEx_SetActive(true);
      this.gearVertContainer.aEx_SetActive(false);
      this.irisVertContainer.aEx_SetActive(false);
      this.lgVertContainer.SetActive(false);
    }

    private void OnIrisClicked() {

      this.thetaVertContainer.aEx_SetActive(false);
      this.gearVertContainer.aEx_SetActive(false);
      this.irisVertContainer.aEx_SetActive(true);
      this.lgVertContainer.SetActive(false);
    }

    private void OnGear360Clicked() {

      this.thetaVertContainer.aEx_SetActive(false);
      this.gearVertContainer.aEx_SetActive(true);
      this.irisVertContainer.aEx_SetActive(false);
      this.lgVertContainer.SetActive(false);
    }

    private void OnLG360Clicked() {

      this.thetaVertContainer.aEx_SetActive(false);
      this.gearVertContainer.aEx_SetActive(false);
      this.irisVertContainer.aEx_SetActive(false);
      this.lgVertContainer.SetActive(true);
    }

    /// <summary>
    /// Wraps a label as Dropdown.OptionData and pairs it with its click action, which is the item
    /// shape passed to newDropdown.
    /// </summary>
    private Pair<Dropdown.OptionData, Action> newDropdownItem(string name, Action onClicked) {
      return new Pair<Dropdown.OptionData, Action>(new Dropdown.OptionData(name), onClicked);
    }

    /// <summary>
    /// Each round waits 5 seconds, then tests for WiFi internet. While WiFi has internet, it
    /// schedules another round. Once WiFi has none, it tests mobile data; if that has internet and
    /// no camera is connected, it shows the warning overlay and stops polling. For example, if WiFi
    /// drops after 12 seconds while mobile data is on, the third round (about 15 seconds in, plus
    /// check time) shows the warning.
    /// </summary>
    private void checkIfInetViaCellular(SimpleUiScreen ui) {
      ui.gameObject.execOnNextUpdate(() => {
        InternetConnectionHelper.hasInternetViaWifi(inetViaWifi => {
          if (!inetViaWifi) {
            InternetConnectionHelper.hasInternetViaPhoneNetwork(inetViaCellular => {
              if (inetViaCellular && !OscApi.instance().isConnectedToCamera()) {
                TransparentOverlay.showOverlay(showWarningNoCellularNetworkAllowed, checkTransparentBlockerForClicks: true);
              }
            }, 2.5f);
          } else {
            checkIfInetViaCellular(ui);
          }
        }, 2.5f);
      }, waitForSeconds: 5f);
    }

    /// <summary>
    /// Content builder passed to TransparentOverlay.showOverlay; it only adds the centred caption
    /// to the overlay's container v.
    /// </summary>
    private void showWarningNoCellularNetworkAllowed(SimpleUiScreen ui, SimpleUiFactory f, GameObject v) {
      v.aEx_addChild(f.newTextCaption("To avoid communication problems with your 360 camera, you should deactivate your mobile data connection so that you don't have internet while being connected to the camera!", 20, TextAnchor.MiddleCenter));
    }
  }
}
