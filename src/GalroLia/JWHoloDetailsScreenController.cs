/*
 * Supplies the actions of the project details screen: opening floorplan screens, turning on the
 * logout option, merging a project with its uploaded copy and starting pending uploads. Most
 * methods only show a new screen on the given SimpleUiScreen or hand the work to another helper.
 */
using System;
using ZentaFen.Controller;
using CaldaDor.DataModel;
using CaldaDor.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace GalroLia {
    internal class JWHoloDetailsScreenController : HoloDetailsScreenController
    {
        public JWHoloDetailsScreenController() {
        }

        public bool allowEditProject() {
            // Editing is allowed for every project; the project argument-free signature means
            // nothing is checked.
            return true;
        }

        public void enableLogoutSettingsIfNeeded() {
            // Sets the option only while it is off, the same rule TourSyncHelper applies after a
            // login.
            if(!JobWalkSettings.getLogoutEnabled())
                JobWalkSettings.setLogoutEnabled(true);
        }

        public void OnAddSheetButtonClicked(SimpleUiScreen ui, Project holo, SlideContainer slideContainer) {
            ui.show(new ChooseFloorplanUI(holo, slideContainer));
        }

        public void onEditProjectClicked(SimpleUiScreen ui, Project holo, SlideContainer slideContainer) {
            // Opens the floorplan manager with time travel off and an interval of 0, whereas
            // showFloorplan passes the caller's values through.
            ui.show(new FloorplanManagerHud(holo, slideContainer, false, 0d));
        }

        public void OnMergeClicked(Project holo, Action onMerged, Action onMergedFailed) {
            // The project is uploaded first; the response is the remote copy needed for merging.
            HoloUploadLogicV2.uploadHoloProject(holo, delegate (HoloResponse response) {
                // A missing response or missing data ends the merge here and only onMergedFailed
                // is called.
                if(response == null || response.data == null) {
                    Debug.LogError("can't retrieve remote holo project: " + holo);
                    SimpleUiExtensions.InvokeIfNotNull(onMergedFailed);
                } else {
                    // onMerged is called from the merge callback, so it fires only once
                    // doMergeLogic reports back.
                    UploadHoloV3.doMergeLogic(holo, response, delegate (Project a) {
                        SimpleUiExtensions.InvokeIfNotNull(onMerged);
                    });
                }
            });
        }

        public void onOpenProjectClicked(SimpleUiScreen ui, Project holo) { }

        public void OnUploadClicked() {
            // Connectivity and the Wi-Fi-only setting are checked inside startUploadIfAllowed
            // before any tour is uploaded.
            TourSyncHelper.startUploadIfAllowed();
        }

        public void showFloorplan(SimpleUiScreen ui, Project holo, SlideContainer slideContainer, bool timeTravelMode, int maxTimetravelIntervalInH) {
            ui.show(new FloorplanManagerHud(holo, slideContainer, timeTravelMode, maxTimetravelIntervalInH));
        }
    }
}
