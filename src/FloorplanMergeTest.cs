/*
 * Runs a three-way merge of floorplan slide containers from test JSON files and resolves every
 * conflict in favour of the online version. localSC.merge compares the local state with base and
 * online and records conflicts in the MergeManager, which then lists them for resolution.
 */
using CaldaDor;
using CaldaDor.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

public class FloorplanMergeTest : MonoBehaviour {
	void OnEnable() {
		MainThread.getInstance();
		var assetsFolder = IO.getFolderForUserFriendlyInteraction("Assets");
		SlideContainer baseSC = new FileX(assetsFolder, "/Editor/CaldaDor/TestData/MergeTest/base.json",
			true).loadJsonFile<SlideContainer>();
		SlideContainer localSC =
			new FileX(assetsFolder, "/Editor/CaldaDor/TestData/MergeTest/local.json", true)
				.loadJsonFile<SlideContainer>();
		SlideContainer onlineSC = new FileX(assetsFolder, "/Editor/CaldaDor/TestData/MergeTest/online.json",
			true).loadJsonFile<SlideContainer>();
		var mm = new MergeManager();

		var successful = localSC.merge(baseSC, onlineSC, mm);

		// Conflicts whose useOnlineVersion action is null are skipped by InvokeIfNotNull.
		var conflictList = mm.getAllMergeConflicts();
		// here you would iterate the UI and on btn clicks call the merge methods
		conflictList.ForEach(conflict => { conflict.useOnlineVersion.InvokeIfNotNull(); });
	}
}
