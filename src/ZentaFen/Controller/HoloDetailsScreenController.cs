/*
 * The interface holds no logic, only the calls the screen delegates to the app. OnMergeClicked
 * takes separate callbacks for a completed merge and a failed one. showFloorplan's
 * maxTimetravelIntervalInH is 0 when a caller leaves it out.
 */
using System;
using CaldaDor.DataModel;
using RenraVo.SimpleUi;

namespace ZentaFen.Controller
{
    // The app-specific actions of HoloDetailsScreen.
    public interface HoloDetailsScreenController
    {
        bool allowEditProject();
        void enableLogoutSettingsIfNeeded();
        void OnAddSheetButtonClicked(SimpleUiScreen ui, Project holo, SlideContainer slideContainer);
        void OnMergeClicked(Project holo, Action onMerged, Action onMergeFailed);
        void onOpenProjectClicked(SimpleUiScreen ui, Project holo);
        void OnUploadClicked();
        void showFloorplan(SimpleUiScreen ui, Project holo, SlideContainer slideContainer, bool timeTravelMode, int maxTimetravelIntervalInH = 0);
    }
}
