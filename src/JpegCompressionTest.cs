/*
 * On start, loads a JPEG from the project's test data folder and saves the decoded image beside it
 * under a new name. It then measures the time from before loading until the save callback fires.
 */
using System;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class JpegCompressionTest : MonoBehaviour
{
    private const string filename = "ricoh_theta_s.jpg";
    public static int maxSliceSize = 2048;

    // Use this for initialization
    private void Start()
    {
        MainThread.getInstance();
	    
        var image = new FileX(IO.assetsFolderOfUnityProject).getChild("/Editor/CaldaDor/TestData/ricoh_theta_s.jpg");
        // The start time is taken before loading, so the duration covers both the load and the
        // async save.
        var startTime = DateTime.UtcNow;
        image.loadImageFile(imageRAW =>
        {
            var fileToWrite  = new FileX(image.parentDir, "thetaS_75_saveFromJpegLib.jpg");
            
            // Saving starts only inside the load callback, once the raw image exists.
            fileToWrite.saveImageFileAsync(imageRAW, (FileX savedFile) =>
            {
                
                var stopTime = DateTime.UtcNow;
                var durationReadFileInHolomap = stopTime.Subtract(startTime).TotalMilliseconds;
            });
        });
    }
}
