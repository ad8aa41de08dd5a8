/*
 * Captures a screenshot under the configured file name and hands Share the text, the matching path
 * under persistentDataPath and an empty subject.
 */
using UnityEngine;
 
public class NativeShare : MonoBehaviour
{

    public string ScreenshotName = "screenshot.png";
 
    public void ShareScreenshotWithText (string text)
    {
	    string screenShotPath = Application.persistentDataPath + "/" + ScreenshotName;
	    ScreenCapture.CaptureScreenshot(ScreenshotName);
	    Share(text, screenShotPath,string.Empty);
	}
 
    public void Share (string shareText, string imagePath, string subject  = "")
    {
    }
}
