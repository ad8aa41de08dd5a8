/*
 * Test scene entry: on Start it makes sure the main-thread helper exists, then shows the upload
 * test screen on a screen named FileUploadTestV2.
 */
using static HoloUpload;
using CaldaDor.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CaldaDor.TestScripts {
	[RequireComponent(typeof(SimpleUiScreen))]
	public class TestFileUploadV2 : MonoBehaviour {
		private void Start() {
			MainThread.getInstance();
			var ui = SimpleUiScreen.getOrAddScreen("FileUploadTestV2");
			ui.show(new TestUploadFileV2UI(), false);
		}
	}
}
