/*
 * Shows the last step after taking photos: how to connect the camera over USB, a link to pick a
 * photo folder by hand, and a button back to the tour list. Building the screen also sets
 * DetectTheta's detection callback. When a camera is found later, the callback removes the
 * detector, then matches and copies its photos into the tours still new on the device.
 * matchAndCopyPhotos gives the tours and the source folder to MoveFilesLogic. Afterwards it
 * updates each matched tour's status and resets navigation to the project list. ThetaHowTo lists
 * the two steps for entering mass storage mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneZo;
using ZentaFen.Controller;
using CaldaDor;
using CaldaDor.DataModel;
using GalroLia.Osc;
using GalroLia.UI;
using JalmeRia;
using RenraVo;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI.ListUi;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace GalroLia
{
    public class ManualConnectCamInfoUI : UiScreen
    {
        const string COPY_PROGRESS = "copyingPhoto";

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            // The 150 width is used only for the camera image at the top of the panel.
            var captionColumnWidth = 150;

            f.setupAsCanvas(target);
            var content = f.newDefaultVerticalContainer(target);

            var toolbar = f.newActionbar(ui, "Last steps", TextAnchor.MiddleLeft);
            content.addChild(toolbar);

            var panel = content.addChild(f.newVerticalPanel(10, 10));
            panel.addChild(
                f.newImage("UcJobWalk/Icons/ic_theta_ipad", imageWidth: captionColumnWidth));
            f.initTransformStretchMiddle(panel);
            panel.addChild(f.newTextCaption("If you have used a Theta put it in", 20, TextAnchor.MiddleCenter));

            // Tapping the caption opens the how-to screen only when info screens are enabled in
            // settings; otherwise the tap does nothing.
            var thetaHelp = f.newTextCaption("Mass Storage Mode (?)", JWConstants.toolbar, 20, TextAnchor.MiddleCenter);
            thetaHelp.GetOrAddComponent<Image>();      //this achieves, that you can hit it next to the word
            f.setOnClick(thetaHelp, a =>
            {
                if (JobWalkSettings.getInfoscreensEnabled())
                    ui.show(new ThetaHowTo());
            });
            
            panel.addChild(thetaHelp);

            panel.addChild(f.newTextCaption("and connect it via USB to your phone", 20, TextAnchor.MiddleCenter));

            var folderButton = f.newTextCaption("Otherwise pick a folder manually (?)", JWConstants.toolbar, 20, TextAnchor.MiddleCenter);
            folderButton.GetOrAddComponent<Image>();      //this achieves, that you can hit it next to the word
            f.setOnClick(folderButton, a =>
            {
                AnalyticsHelper.TrackScreenEvent(
                    nameof(ManualConnectCamInfoUI), "Pick folder", string.Empty);
                // The folder browser gets the same set of new tours that automatic detection
                // matches against.
                ui.show(new BrowseFolder(getToursForMatching()));
            });            
            panel.addChild(folderButton);

            var bottomPanel = panel.addChild(f.newHorizontalPanel(TextAnchor.MiddleCenter));
            bottomPanel.addChild(f.newButton("Back to tour list", 1, a =>
            {
                AnalyticsHelper.TrackScreenEvent(
                    nameof(ManualConnectCamInfoUI), "Back to tour list", string.Empty);
                // History is cleared before the list is shown, so back navigation does not return
                // to this setup screen.
                ui.clearHistory();
                ProjectMainList.showProjectMainList(ui, new JobWalkMainListEvents());
            })); 
            

            // Plain assignment replaces any earlier callback on the shared detector instance, so
            // only the most recently built screen reacts to a detection.
            DetectTheta.instance().thetaDetected = (photoFolderPathString) =>
            {
                // The detector is removed from its parent before copying. Tours are gathered when
                // detection fires, not when the screen was built.
                DetectTheta.instance(false).RemoveFromParent(false);
                matchAndCopyPhotos(getToursForMatching(), new FileX(photoFolderPathString, isDirectoryhint: true));
            };
        }

        bool onFolderPicked(FileX photoFolderPath, SimpleUiScreen ui)
        {
            Debug.Log("folder path: " + photoFolderPath);

            matchAndCopyPhotos(getToursForMatching(), photoFolderPath);
            return true;
        }

        [Obsolete]
        List<SlideContainer> getToursForMatching()
        {
            var allTours = new List<SlideContainer>();
            // Only tours still new on the device (before pending upload) are offered for matching; the list
            // is empty when no tour qualifies.
            ZentaFen.ProjectStatusManager.getTours()
                .Where(t => t.first.status < HoloStatus.PENDING_UPLOAD)
                .ToList()
                .ForEach(p =>
                {
                    // Each remaining project is mapped to its slide container through the tour
                    // manager, in the order of the status list.
                    allTours.Add(ZentaFen.TourManager.getSlideContainer(p.first));
                });
            return allTours;
        }

        [Obsolete("This func might be broken. Pls check again before using it")]
        internal static void matchAndCopyPhotos(List<SlideContainer> tours, FileX sourcePhotoFolderPath)
        {
            // The photos are matched to the waypoints by time and copied; the tours are saved with them,
            // then the project list is shown.
            var ui = JobWalkStart.getMainScreen();
            MoveFilesLogic.findAndCopyRelevantPhotos(tours, sourcePhotoFolderPath, () =>
            {
                // The callback runs after findAndCopyRelevantPhotos finishes. Only projects whose
                // slide container is found in the passed list by List.Contains get their status
                // updated.
                ZentaFen.ProjectStatusManager.getTours().Where(p => tours.Contains(p.first._jwSlideContainer)).ToList()
                    .ForEach(p => p.first._jwSlideContainer.updateStatus(p.first));
                // History is cleared and the project list is shown from the main screen, whichever
                // screen triggered the copy.
                ui.clearHistory();
                ProjectMainList.showProjectMainList(ui, new JobWalkMainListEvents());
            });
        }

        private static GameObject updateProgressBar(SimpleUiFactory uiFactory, int copyProgress)
        {
            GameObject mainscreenContent = uiFactory.newProgressBar(copyProgress, ColorUtil.HexToColor("6BB5D8"));
            return mainscreenContent;
        }
    }

    public class ThetaHowTo : UiScreen
    {
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            // A show event is tracked each time this screen is built.
            AnalyticsHelper.TrackScreenEvent(nameof(ThetaHowTo), "show ui", string.Empty);
            
            // The image is drawn at a width of 250 with a 0.5 factor. The 0.2 placeholders indent
            // both numbered steps.
            int imageWidth = 250;
            f.setupAsCanvas(target);

            var content = f.newDefaultVerticalContainer(target);
            var actionbar = f.newActionbar(ui, "Mass Storage Mode", TextAnchor.MiddleLeft);
            content.addChild(actionbar);

            var panel = content.addChild(f.newVerticalPanel());
            panel.addChild(f.newPlaceholder(0.05f));
            panel.addChild(f.newTextCaption("RICOH THETA", 20, TextAnchor.MiddleCenter));
            panel.addChild(
                f.newImage("UcJobWalk/Icons/ic_connectTheta_new", 0.5f,
                    null, imageWidth));


            var abstractPanel1 = panel.addChild(f.newHorizontalPanel());
            abstractPanel1.addChild(f.newPlaceholder(0.2f));
            abstractPanel1.addChild(f.newTextCaption("1. Turn the Theta off", 20, TextAnchor.MiddleLeft));

            var abstractPanel2 = panel.addChild(f.newHorizontalPanel());
            abstractPanel2.addChild(f.newPlaceholder(0.2f));
            abstractPanel2.addChild(f.newTextCaption("2. Hold the wifi and the trigger button while connecting the theta to your smartphone via USB", 20, TextAnchor.MiddleLeft));



            panel.addChild(f.newButton("OK", a =>
            {
                // OK closes this help screen by saving rather than cancelling.
                ui.saveAndCloseScreen();
            }));
        }
    }
}
