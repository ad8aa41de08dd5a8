/*
 * Loads a test project from testNormal.holo in the outer project folder and shows it in the
 * viewer. OnEnable opens that folder, reads projectDescr.json and slides.json from the archive and
 * links them into one Project; createUi then, one frame later, adds a loading label and hands the
 * project and the archive to the viewer.
 */
using UcAfterLife;
using CaldaDor;
using CaldaDor.DataModel;
using CaldaDor.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace CaldaDor {
	public class TestHoloLoaderFromZip : MonoBehaviour, UiScreen {
		private ZipFileX zipFileAsProjectFolder;
		private Project p;

		private void OnEnable() {
			var folder = LoadProjectExtension.getOuterZenterioFolder();
			ShareHelper.openFile(folder);
			var testHolo = folder.getChild("testNormal.holo");
			if (!testHolo.exists) {
				Log.e("testNormal.zip was not found in the folder that will open now");
				ShareHelper.openFile(folder);
			}
			// The zip is used like a folder: getChild reads entries inside it, and the same object
			// is later passed to the viewer.
			zipFileAsProjectFolder = (testHolo.getAsZipFileIfPossible() as ZipFileX);
			p = zipFileAsProjectFolder.getChild("projectDescr.json").loadJsonFile<Project>();
			var sc = zipFileAsProjectFolder.getChild("slides.json").loadJsonFile<SlideContainer>();

			// The slides come from a separate file, so they are attached to the project here.
			p._jwSlideContainer = sc;
		}

		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
			f.newDefaultVerticalScreen(ui, target, "Testing HoloLoader from .holo");

			// Deferred by one frame; the action reads p, which OnEnable must already have set.
			MonoCommandFactory.execOnNextFrame(this, () => {
				f.initTransformStretchMiddle(
					target.aEx_addChild(
						f.newText("Loading project: " + p.name + " from .holo file", 1)));
				AfterLifeHelper.openZenteRioViewer(ui, p, zipFileAsProjectFolder);
			});
		}
	}
}
