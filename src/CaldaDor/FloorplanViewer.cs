using System;
using CaldaDor;
using CaldaDor.DataModel;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace CaldaDor
{
    /// <summary>
    /// controls all the triggered ui events and interactions in the floor plan view
    /// </summary>
    [System.Obsolete("use ALFloorplanViewer instead")]
    internal class FloorplanViewer : MonoBehaviour
    {
        /// <summary>
        /// Statics, so a change affects every viewer instance.
        /// </summary>
        internal static Color activeSphereColor = Constants.lightBlue;
        internal static Color inactiveSphereColor = Constants.darkBlue;

        /// <summary>
        /// Enabling shows the plan and its menu. Leaving the camera zone closes the plan.
        /// </summary>
        public void OnEnable()
        {
            // show the floorplan icon with sphere and camera icons
            Holobuilder.instance.showActiveFloorplan(gameObject);

            /// enable/disable menu controlled by this viewer
            gameObject.aEx_GetOrAddComponent<FlyingMenuController>().enabled = true;

            var zone = gameObject.aEx_GetOrAddComponent<CameraZone>();
            // A view angle, presumably in degrees.
            zone.maxAngle = 50;
            // Adds a handler on every enable and never removes it, so after repeated enables
            // closeFloorplan runs several times.
            zone.zoneLeft += () =>
            {
                Holobuilder.instance.closeFloorplan(gameObject);
            };

        }

        /// <summary>
        /// Only the menu is turned off. The camera zone and its handlers stay attached.
        /// </summary>
        public void OnDisable()
        {
            gameObject.aEx_GetOrAddComponent<FlyingMenuController>().enabled = false;
        }
    }
}
