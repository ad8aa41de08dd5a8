using System;
using RenraVo.SimpleUi.Controls;
using UnityEngine;
using UnityEngine.VR;

namespace RenraVo.SimpleUi.Util
{
    /// <summary>
    /// What kind of VR or AR device the app runs on.
    /// </summary>
    public static class VRHelper
    {
        /// <summary>
        /// Set when the main camera is driven by an external tracker, so the app's own sensor
        /// input must stay off.
        /// </summary>
        public static bool IsExternalMainCam = false;

        public static bool supportsGyroscope
        {
            get { return SystemInfo.supportsGyroscope; }
        }

        /// <summary>
        /// True while a head mounted display renders the app.
        /// </summary>
        public static bool IsHmd()
        {
            return VRSettings.enabled;
        }

        public static bool isGearVr()
        {
            return IsHmd() && VRSettings.loadedDevice == VRDeviceType.Oculus && Application.platform == RuntimePlatform.Android;
        }

        /// <summary>
        /// ODG R-7 see-through glasses.
        /// </summary>
        public static bool isOdgR7()
        {
            return SystemInfo.deviceModel != null && SystemInfo.deviceModel.Contains("R7");
        }

        /// <summary>
        /// See-through glasses show the real world themselves, so no camera background is drawn.
        /// </summary>
        public static bool IsExternalArBg()
        {
            return isOdgR7();
        }

        /// <summary>
        /// Headsets on desktop computers come with their own controllers.
        /// </summary>
        public static bool hasExternalControllersEnabled()
        {
            return IsHmd() && Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer;
        }

        /// <summary>
        /// Calls onChange with the current state at once and again whenever an HMD is connected
        /// or lost, as long as listenerGo lives.
        /// </summary>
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
