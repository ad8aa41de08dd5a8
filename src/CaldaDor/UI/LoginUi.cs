/*
 * Builds the login screen and turns a scanned or pasted login code into a logged-in user. On a
 * head-mounted display it shows instructions over the camera background and waits for a QR code
 * whose text carries the code after "/l/". Elsewhere it opens the login page in the system browser
 * and watches the clipboard. Both paths feed one LoginViaClipboardWatcher, whose success callback
 * switches the scanner off and reports the user with true. A LifecycleListener on the target
 * re-enables the scanner through its first callback and turns off the scanner and the camera
 * background through its second.
 */
using System;
using GarroTra;
using CaldaDor.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace CaldaDor.UI {

	internal class LoginUi : UiScreen
	{
		/// <summary>
		/// Receives true and the user only after a code has been accepted by the server.
		/// </summary>
		private Action<bool, HoloUser> onLoginSuccess;
		private LoginViaClipboardWatcher _watcher;

		public LoginUi(Action<bool, HoloUser> onLoginSuccess)
		{
			this.onLoginSuccess = onLoginSuccess;
		}

		/// <summary>
		/// Created lazily, so the QR path and the clipboard path share one watcher, together with
		/// its set of rejected codes and its single in-flight check.
		/// </summary>
		private LoginViaClipboardWatcher watcher
		{
			get
			{
				if (_watcher == null)
				{
					_watcher = new LoginViaClipboardWatcher(u =>
					{
						setQrScannerEnabled(false);
						onLoginSuccess(true, u);
					});
				}
				return _watcher;
			}
		}

		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
		{
			GameObject container = f.newDefaultVerticalContainer(target, -1f, 0);
			container.aEx_addChild(f.newActionbar(ui, "Login", TextAnchor.MiddleLeft), false, false);

			setQrScannerEnabled(true);
			// The scanner stays on even though the HMD branch is the only one that asks the user
			// to scan.
			EventBus.AddEventListener<ZXing.Result, QrCodeScanner>(target, "qrMarkerFound", (scanResult, scanner) =>
			{
				string scannedText = scanResult.Text;
				// Only text with exactly one "/l/" separator is used, and the part after it is the
				// code. Example: "x/l/abc" gives "abc". Any other text is ignored.
				string[] parts = scannedText.Split("/l/");
				if (parts != null && parts.Length == 2)
				{
					string loginCode = parts[1];
					watcher.checkLoginCode(target, loginCode);
				}
			});

			if (VRHelper.IsHmd())
			{
				ARBackground.instance(true).setEnabled(true);
				GameObject card = f.newVerticalCard(container);
				card.aEx_addChild(f.newTextCaption("1. On your PC open a browser and go to:", 25, TextAnchor.MiddleLeft, 1f), false, false);
				GameObject urlCard = f.newVerticalCard(card);
				string loginUrl = "https://api.service.example/login";
				urlCard.aEx_addChild(f.newTextCaption(loginUrl, 25, TextAnchor.MiddleCenter, 1f), false, false);
				card.aEx_addChild(f.newTextCaption("2. Scan the Login QR code with your GearVR", 25, TextAnchor.MiddleLeft, 1f), false, false);
				// Each card's Image alpha is set to 0.3 so the camera background shows through.
				setBgTransparency(container, 0.3f);
				setBgTransparency(card, 0.3f);
				setBgTransparency(urlCard, 0.3f);
			}
			else
			{
				// Clipboard polling starts before the browser opens, so a code copied from the
				// login page can be picked up by the watcher's checks.
				watcher.monitorSystemClipboard(target);
				triggerLoginViaBrowser();
				GameObject content = f.newDefaultVerticalContainer(target, f.defaultSpacing, f.defaultPadding);
				content.aEx_addChild(f.newPlaceholder(1f), false, false);
				f.initTransformStretchMiddle(content.aEx_addChild(f.newImage("CaldaDor/Icons/ic_newHB", 1f, null, 200f), false, false));
				content.aEx_addChild(f.newPlaceholder(1f), false, false);
				f.initTransformStretchMiddle(content.aEx_addChild(f.newButton("Login", go =>
				{
					triggerLoginViaBrowser();
				}), false, false));
			}

			target.AddComponent<LifecycleListener>().setup(() =>
			{
				setQrScannerEnabled(true);
			}, () =>
			{
				ARBackground.instance(false).setEnabled(false);
				setQrScannerEnabled(false);
			});
		}

		private static void triggerLoginViaBrowser()
		{
			// The toast is shown before Application.OpenURL so the user sees feedback while the
			// app hands off to the browser.
			SimpleUi.UI.Toast.show("Opening login in your browser..", 16, 1.5f);
			string loginPageUrl = "https://api.service.example/usermodule/login.html";
			// Appends the platform, app and redirect-scheme query parameters, and then the
			// fragment, in that order.
			loginPageUrl += UserManager.generateAllQueryParamsForLoginPageUrl(UserManager.Instance.redirectUrlSchemeAfterLogin);
			loginPageUrl += "#code";
			Application.OpenURL(loginPageUrl);
		}

		private static void setQrScannerEnabled(bool enableQrScanner)
		{
			// The camera source and the scanner are always toggled together, and the same flag is
			// also passed to each instance() call.
			WebCamSource.instance(enableQrScanner).setEnabled(enableQrScanner);
			QrCodeScanner.instance(enableQrScanner).setEnabled(enableQrScanner);
		}

		private static bool setBgTransparency(GameObject go, float transparency)
		{
			// Logs an error and returns false when the object or its UI Image is missing.
			// Otherwise only the alpha channel changes. createUi ignores the return value.
			if (go == null || go.GetComponent<UnityEngine.UI.Image>() == null)
			{
				Log.e("setCardTransparency: passed GO or image was null!");
				return false;
			}
			Color color = go.GetComponent<UnityEngine.UI.Image>().color;
			color.a = transparency;
			go.GetComponent<UnityEngine.UI.Image>().color = color;
			return true;
		}
	}
}
