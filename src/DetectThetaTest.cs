/*
 * Debug display for DetectTheta. It subscribes to the detection event of the DetectTheta component
 * on the same GameObject and refreshes the drive list every frame. It draws the drives as one
 * label, with the last detected folder path and its file count beneath.
 */
using System.IO;
using UnityEngine;

#pragma warning disable 618
public class DetectThetaTest : MonoBehaviour {

  private string[] drives;
  private string detected;

  private void Start() {
    drives = Directory.GetLogicalDrives();

    var theta = GetComponent<DetectTheta>();
    theta.thetaDetected += thetaDetected;
  }

  void Update() {
    drives = Directory.GetLogicalDrives();
  }

  private void thetaDetected(string pathToPhoto) {
    Debug.Log("path: " + pathToPhoto);
    Debug.Log("photo cnt: " + Directory.GetFiles(pathToPhoto).Length);
    detected = "path: " + pathToPhoto + ", photo cnt: " + Directory.GetFiles(pathToPhoto).Length;
  }

  private void OnGUI() {
    string labelStr = string.Empty;
    foreach (string drive in drives) {
      labelStr += drive + ", ";
    }
    GUI.Label(new Rect(10, 10, 500, 20), labelStr);
    GUI.Label(new Rect(10, 40, 500, 20), detected);
  }
}
