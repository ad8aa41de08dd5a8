/*
 * Test screen with buttons that upload sample images from the Unity project's Assets folder, three
 * through uploadFileV2 and the same three through the older uploadFile. Each button label shows
 * the file name and size, and upload results only go to the log. A login UI is built last, and its
 * callback adds the logged-in user's name to the header text.
 */
using System;
using static HoloUpload;
using SimpleUi.UI;
using CaldaDor.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CaldaDor.TestScripts {
	public class TestUploadFileV2UI : UiScreen {
		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
			var vertical = f.newDefaultVerticalContainer(target);

			vertical.aEx_addChild(f.newActionbar(ui, "Test FileUploadV2 "));

			var txtLoggedInUser = vertical.aEx_addChild(f.newText("Logged in user: ", 1)).GetComponent<Text>();

			createButtonV2(f, vertical, "/Editor/CaldaDor/TestData/SAM_0121.jpg");
			createButtonV2(f, vertical, "/Editor/CaldaDor/TestData/ricoh_theta_s.jpg");
			createButtonV2(f, vertical, "/Editor/UcJobWalk/TestData/gear360.jpg");

			createButton(f, vertical, "/Editor/CaldaDor/TestData/SAM_0121.jpg");
			createButton(f, vertical, "/Editor/CaldaDor/TestData/ricoh_theta_s.jpg");
			createButton(f, vertical, "/Editor/UcJobWalk/TestData/gear360.jpg");

			vertical.aEx_addChild(f.newPlaceholder(0.3f));

			UserManager.Instance.generateLoginUi(ui, loggedInUser => {
				if (loggedInUser != null) {
					// The name is appended, so every callback with a user adds another name to the
					// text.
					txtLoggedInUser.text += loggedInUser.name;
				}
			});
		}

		private static GameObject createButtonV2(SimpleUiFactory f, GameObject vertical, string resourceTestData) {
			var imgToUpload = new FileX(IO.assetsFolderOfUnityProject).getChild(resourceTestData);
			// Integer division by 1000: 2,500,000 bytes gives 2500 KB and anything under 1000
			// bytes gives 0. The size is read once, when the button is built.
			long sizeInKB = imgToUpload.sizeInBytes / 1000;

			var res = vertical.aEx_addChild(f.newButton("Upload File V2- " + imgToUpload.getFileName() + ", " + sizeInKB + " KB",
					a => {
					// Every file is sent as image/jpeg; the success callback ignores the returned
					// download URL and storage name.
					HoloRestHelper.uploadFileV2(imgToUpload, "image/jpeg",(urlOfDownload, storageFileName)=> {
						Debug.LogError("DONE uploading!");
					}, err => {
						Log.e("err uploading file");
					});
				}));
			return res;
		}

		[Obsolete("Use only for tests of the old upload logic")]
		private static GameObject createButton(SimpleUiFactory f, GameObject vertical, string resourceTestData) {
			var imgToUpload = new FileX(IO.assetsFolderOfUnityProject).getChild(resourceTestData);
			long sizeInKB = imgToUpload.sizeInBytes / 1000;

			return vertical.aEx_addChild(f.newButton("Upload File - " + imgToUpload.getFileName() + ", " + sizeInKB + " KB",
					a => {
						HoloRestHelper.uploadFile(imgToUpload, asset => {
							Debug.LogError("DONE uploading!");
						}, err => {
							Log.e("err uploading file");
						});
					}));
		}


		private static UnityAction<string> callbackOnErr() {
			return err => { Log.e("err uploading file"); };
		}

		/// <summary>
		/// A null asset counts as a failed upload and shows a toast instead of the done message.
		/// </summary>
		private static UnityAction<ServerAsset> callbackOnSucc() {
			return assets => {
				if (assets == null) {
					Toast.show("upload error!", 16, 1.5f);
					return;
				}
				Debug.LogError("DONE uploading!");
			};
		}
	}
}
