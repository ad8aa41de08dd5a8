/*
 * Polls the logical drive list every updateRateInS seconds while enabled. When new drives appear,
 * it checks each one for a known photo folder and passes the first folder it finds to
 * thetaDetected. OnEnable takes a snapshot of the current drives, so only drives added later are
 * reported. OnDisable stops the polling coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class DetectTheta : MonoBehaviour {

  public UnityEngine.Events.UnityAction<string> thetaDetected;

  public float updateRateInS = 1;

  private string[] availableDrives;
  private List<string> thetaPhotoFolders = new List<string> { "DCIM/100RICOH" };
  private Coroutine checkDrivesRoutine;

  public static DetectTheta instance(bool createIfNull = true) {
    return Singleton.instance<DetectTheta>(createIfNull);
  }

  void OnEnable() {
    availableDrives = System.IO.Directory.GetLogicalDrives();
    checkDrivesRoutine = StartCoroutine(checkDrives());
  }

  void OnDisable() {
    if (checkDrivesRoutine != null) StopCoroutine(checkDrivesRoutine);
    checkDrivesRoutine = null;
  }

  IEnumerator checkDrives() {
    while (true) {
      var drives = Directory.GetLogicalDrives();
      // A scan runs only when the drive count grows. Equal counts keep the old snapshot.
      if (drives.Length > availableDrives.Length) {
        foreach (var d in drives) {
          if (!availableDrives.Contains(d)) {
            if (checkThetaPhotoFolders(d)) {
              // Stops at the first new drive that has a photo folder, so each poll raises at most
              // one event.
              break;
            }
          }
        }
        availableDrives = drives;

      } else if (drives.Length < availableDrives.Length) {
        availableDrives = drives;
      }

      yield return new WaitForSeconds(updateRateInS);
    }
  }

  private bool checkThetaPhotoFolders(string dir) {
    for (int i = 0; i < thetaPhotoFolders.Count; i++) {
      if (Directory.Exists(Path.Combine(dir, thetaPhotoFolders[i]))) {
        if (thetaDetected != null) thetaDetected(Path.Combine(dir, thetaPhotoFolders[i]));
        return true;
      }
    }

    return false;
  }
}
