/*
 * Turns the error codes the camera reports through an OscApi into modal overlays.
 * COMPASS_CALIBRATION, BATTERY_LOW and VIDEO_ON each get their own screen and are taken off the
 * list. Any codes that remain are listed together on one generic screen, so a single check can
 * open several overlays. Every screen is built with TransparentOverlay as a vertical panel headed
 * by a warning icon row, with text and an OK button that closes it. A separate low-memory screen
 * uses the same layout.
 */
using System.Collections.Generic;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.Helper;
using UnityEngine;
using UnityEngine.Events;

namespace GalroLia.Osc
{
    public static class OscErrorScreens
    {
        private const string textCalibration = "Camera calibration needed!";
        private const string textCalib2 = "Hold your camera in front of you and wave it through the air in a figure 8 pattern.\n";
        private const string textOtherErrs = "Your 360 camera reported error(s)!";
        private const string textMoreInfoErrs = "If the camera is unresponsive or does not react anymore, please consider restarting the camera and the app. ";
        private const string textLowBatCap = "Your camera's battery level is LOW!";
        private const string textLowBat = "Please charge it before taking a picture to avoid any bad surprises during the job walk creation process.";
        private const string textVidModeCap = "Currently your camera is in the <b>video mode</b>!";
        private const string textVidMode = "Please switch to <b>camera mode</b> to be able to use the jobwalk app";
        private const string textLowMemoryCap = "Low Memory";
        private const string textLowMemoryInfo = "Your device is low on memory. This can affect the performance of Job Walk App";

        public static void checkForOscErrors(OscApi oscapi)
        {
            // Recognised codes are removed from errs so that showOtherErrors gets only the rest.
            // For [BATTERY_LOW, X], the battery screen opens and the generic screen lists just X.
            // List.Remove drops one occurrence only, so a duplicated known code also shows up in
            // the generic list.
            var errs = oscapi.getAllCamErrors();
            if (!errs.isNullOrEmpty())
            {
                if (errs.Contains("COMPASS_CALIBRATION"))
                {
                    showCalibrationScreen();
                    errs.Remove("COMPASS_CALIBRATION");
                }
                if (errs.Contains("BATTERY_LOW"))
                {
                    showErrorScreen(textLowBatCap, textLowBat);
                    errs.Remove("BATTERY_LOW");
                }
                if (errs.Contains("VIDEO_ON"))
                {
                    showErrorScreen(textVidModeCap, textVidMode);
                    errs.Remove("VIDEO_ON");
                }
                showOtherErrors(errs);
            }
        }

        /// <summary>
        /// Public entry point that shows the low-memory warning with the standard caption and text
        /// layout.
        /// </summary>
        public static void showLowMemorySizeScreen()
        {
            showErrorScreen(textLowMemoryCap, textLowMemoryInfo);
        }

        /// <summary>
        /// Returns without showing anything when nothing is left after the known codes are removed,
        /// so no empty error screen appears.
        /// </summary>
        private static void showOtherErrors(List<string> errors)
        {
            if (errors.isNullOrEmpty())
                return;

            TransparentOverlay.showOverlay((ui, f, target) =>
            {
                GameObject v = target.aEx_addChild(f.newVerticalPanel(24, 24));
                v.aEx_addChild(newWarningIconPlusText(f, textOtherErrs));
                v.aEx_addChild(f.newTextCaption(textMoreInfoErrs, f.defaultFontSize, TextAnchor.MiddleCenter));
                v.aEx_addChild(f.newText("Camera reported errors: ", f.defaultFontSize));
                // One text line per remaining code, each prefixed with " - ".
                foreach (string e in errors)
                {
                    v.aEx_addChild(f.newText(" - " + e, f.defaultFontSize));
                }
                v.aEx_addChild(f.newButton("OK", 1, delegate (GameObject a)
                {
                    ui.cancelAndCloseScreen();
                }));
            }, false, true, 200);
        }

        /// <summary>
        /// Same layout as showErrorScreen, with a compass calibration image between the header and
        /// the instructions.
        /// </summary>
        private static void showCalibrationScreen()
        {
            TransparentOverlay.showOverlay((ui, f, target) =>
            {
                GameObject v = target.aEx_addChild(f.newVerticalPanel(24, 24));

                v.aEx_addChild(newWarningIconPlusText(f, textCalibration));
                v.aEx_addChild(f.newImage("CaldaDor/Icons/ic_compass_calibration", 120, null, 240));
                v.aEx_addChild(f.newTextCaption(textCalib2, f.defaultFontSize, TextAnchor.MiddleCenter));
                v.aEx_addChild(f.newButton("OK", 1, delegate (GameObject a)
                {
                    ui.cancelAndCloseScreen();
                }));
            }, false, true, 200);
        }

        private static void showErrorScreen(string cap, string info)
        {
            TransparentOverlay.showOverlay((ui, f, target) =>
            {
                GameObject v = target.aEx_addChild(f.newVerticalPanel(24, 24));

                v.aEx_addChild(newWarningIconPlusText(f, cap));
                v.aEx_addChild(f.newTextCaption(info, f.defaultFontSize, TextAnchor.MiddleCenter));
                v.aEx_addChild(f.newButton("OK", 1, delegate (GameObject a)
                {
                    ui.cancelAndCloseScreen();
                }));
            }, false, true, 200);
        }
        /// <summary>
        /// The icon takes defaultRelativeIconWidth and the caption takes the rest of the row. For
        /// an icon width of 0.2, the caption gets 0.8. The caption font size is fixed at 32.
        /// </summary>
        private static GameObject newWarningIconPlusText(SimpleUiFactory f, string text)
        {
            GameObject container = f.newHorizontalPanel(8, 3, TextAnchor.MiddleCenter);

            float captionRelativeWidth = 1f - f.defaultRelativeIconWidth;

            container.aEx_addChild(f.newImage("RenraVo/SimpleUi/Icons/white/ic_warning", f.defaultRelativeIconWidth, null, f.defaultElementHeight));
            container.aEx_addChild(f.newTextCaption(text, 32, TextAnchor.MiddleCenter, captionRelativeWidth));
            return container;
        }
    }
}
