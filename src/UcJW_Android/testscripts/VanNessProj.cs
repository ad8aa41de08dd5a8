/*
 * Uploads final_merged.json through a MainUploadTest component fetched from or added to this
 * GameObject.
 */
using GalroLia.TestScripts;

using UnityEngine;

namespace UcJW_Android.testscripts
{
    public class VanNessProj : MonoBehaviour {
	    void Start () {

			MainUploadTest uploadTest = gameObject.aEx_GetOrAddComponent<MainUploadTest> ();
			uploadTest.startUploadOfLocalSlidesJson ("/VanNess/final_merged.json");

	    }
	}
}
