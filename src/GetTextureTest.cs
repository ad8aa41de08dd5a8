/*
 * Downloads an image with a texture request in a coroutine started from Start. On success, the
 * coroutine calls back, and the callback queues the next step on the main thread through
 * MainThread.
 */
using System;
using System.Collections;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Networking;

public class GetTextureTest : MonoBehaviour {
	void Start ()
	{
	    // This call comes first so that MainThread has its instance before the download callback
	    // calls InvokeAsync.
	    MainThread.getInstance();

		
	    var sliceUrl = "https://storage.example/testfiles/slice.png";
        StartCoroutine(downloadUsingGetTexture(sliceUrl, () =>
	    {
	        MainThread.InvokeAsync(() => // async to avoid blocking the client back to the website because unity wont respond until the coroutine has finished.
	        {
	            downloadSlice(sliceUrl);
	        }); 
        }));
	}

	private void downloadSlice(string sliceUrl)
	{
		var file = new FileX(IO.assetsFolderOfUnityProject).getChild("/Editor/CaldaDor/TestData/testDownload.png");
	}

	IEnumerator downloadUsingGetTexture(string sliceUrl, Action OnDownloaded)
	{ 
		UnityWebRequest www = UnityWebRequestTexture.GetTexture(sliceUrl);
		var startTimeUploadUr = Time.realtimeSinceStartup;
		yield return www.Send();
		// The callback runs only when there was no network error. On failure, the coroutine ends
		// without calling it or logging anything.
		if(!www.isNetworkError) {
			logTiming("downloadUsingGetTexture duration: ", startTimeUploadUr);
			OnDownloaded.InvokeIfNotNull();
		}
		yield return null;
	}
	
	static void logTiming(String text, float generateUploadURLTimestamp) {
	}

}
