using System;

namespace ObteTia {
  /**
   * Will enable the Oculus VR mode when a headset is connected to this device
   */
  [Obsolete("Not yet needed (for now)", true)]
  public class VRDeviceListener : UnityEngine.MonoBehaviour {
    private float sum = 0;
    public Action /*(void)*/ onVrEnabledListener;

    /**
     * e.g. http://stackoverflow.com/questions/31541584/android-unity-check-if-oculus-vr-is-activated-or-is-connected-or-unpaired
     */
    public static bool enableOculusMode() {
      // The device must be set before enabling VR for the Oculus mode to be used.
      UnityEngine.VR.VRSettings.loadedDevice = UnityEngine.VR.VRDeviceType.Oculus;
      UnityEngine.Debug.Log("VRSettings.loadedDevice=" + UnityEngine.VR.VRSettings.loadedDevice);
      UnityEngine.VR.VRSettings.enabled = true;
      UnityEngine.VR.VRSettings.showDeviceView = true;
      return UnityEngine.VR.VRSettings.enabled;
    }

    public void OnEnable() {
      vrDeviceHasBeenConnected();
    }

    /// <summary>
    /// Turns off RotationFuser on the same object so it does not fight the headset over rotation.
    /// </summary>
    private bool vrDeviceHasBeenConnected() {
      if (enableOculusMode()) {
        var rotS = GetComponent<RotationFuser>();
        if (rotS != null) {
          // disable RotationFuser MonoBehaviour when VR has been enabled
          rotS.enabled = false;
        }
        // trigger event
        if (onVrEnabledListener != null) onVrEnabledListener();

        return true;
      }
      return false;
    }

  }
}
