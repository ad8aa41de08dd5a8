/*
 * Gives test code the folder holding the CaldaDor test assets; callers then reach single files
 * through getChild or new FileX with a relative path.
 */
using RenraVo.SimpleUi.Util;

namespace CaldaDor.TestScripts {
	public static class CaldaDorTestHelper {
		/// <summary>
		/// Resolves to Assets/Editor/CaldaDor/TestData inside the Unity project.
		/// </summary>
		[System.Obsolete("this is only for tests using only CaldaDor, normally instead you should use UploadTestsHelper.getFolderContainingAllTestAssets")]
		public static FileX getFolderContainingAllTestAssets() {
			return new FileX(IO.assetsFolderOfUnityProject).getChild("/Editor/CaldaDor/TestData");
		}
	}
}
