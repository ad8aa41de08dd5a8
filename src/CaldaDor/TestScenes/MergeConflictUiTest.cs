/*
 * Opens the merge-conflict screen on its own for manual testing. It reads base, local and online
 * slide containers from the oneSlide test folder, then shows MergeConflictUi on a screen named
 * MergeConflictTestUi with an empty project, a fresh merge manager, a named editor and a close
 * callback that only logs.
 */
using CaldaDor;
using CaldaDor.DataModel;
using CaldaDor.TestScripts;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace CaldaDor.TestScenes {
	public class MergeConflictUiTest : MonoBehaviour {
		public void OnEnable() {
			var testFiles = CaldaDorTestHelper.getFolderContainingAllTestAssets();
			var oneSlide = new FileX(testFiles, "/SlideJsonsMergeTest/oneSlide", true);

			SlideContainer baseSC = new FileX(oneSlide, "baseSlide.json", true).loadJsonFile<SlideContainer>();
			SlideContainer localSC = new FileX(oneSlide, "localSlide.json", true).loadJsonFile<SlideContainer>();
			SlideContainer onlineSC = new FileX(oneSlide, "onlineSlide.json", true).loadJsonFile<SlideContainer>();
			var mm = new MergeManager();

			var le = new LastEditor();
			le.name = "bluub";
			var proj = new Project();

			var ui = SimpleUiScreen.getOrAddScreen("MergeConflictTestUi");
			ui.show(new MergeConflictUi(proj, mm, le, () => {
				Debug.Log("Merge UI closed again");
			}), false);
		}
	}
}
