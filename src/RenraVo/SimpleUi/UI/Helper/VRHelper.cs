using System;
using RenraVo.SimpleUi.Controls;
using UnityEngine;
using UnityEngine.VR;

namespace RenraVo.SimpleUi.Util
{
    // What kind of VR or AR device the app runs on.
    public static class VRHelper
    {
        // Set when the main camera is driven by an external tracker, so the app's own sensor input
        // must stay off.
        public static bool IsExternalMainCam = false;

        public static bool supportsGyroscope
        {
            get { return SystemInfo.supportsGyroscope; }
        }

        // True while a head mounted display renders the app.
        public static bool IsHmd()
        {
            return VRSettings.enabled;
        }

        public static bool isGearVr()
        {
            return IsHmd() && VRSettings.loadedDevice == VRDeviceType.Oculus && Application.platform == RuntimePlatform.Android;
        }

        // ODG R-7 see-through glasses.
        public static bool isOdgR7()
        {
            return SystemInfo.deviceModel != null && SystemInfo.deviceModel.Contains("R7");
        }

        // See-through glasses show the real world themselves, so no camera background is drawn.
        public static bool IsExternalArBg()
        {
            return isOdgR7();
        }

        // Headsets on desktop computers come with their own controllers.
        public static bool hasExternalControllersEnabled()
        {
            return IsHmd() && Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer;
        }

        // Calls onChange with the current state at once and again whenever an HMD is connected or
        // lost, as long as listenerGo lives.
        public static void listenForHmdDetected(GameObject listenerGo, Action<bool> onChange)
        {
            bool last = IsHmd();
            onChange(last);
            listenerGo.AddComponent<UpdateListenerMono>().onUpdate = () =>
            {
                if (IsHmd() != last)
                {
                    last = !last;
                    onChange(last);
                }
            };
        }
    }
}
