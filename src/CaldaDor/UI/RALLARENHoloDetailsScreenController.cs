using UcAfterLife;
using ZentaFen.Controller;
using CaldaDor.DataModel;
using RenraVo.SimpleUi;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;

namespace CaldaDor.UI {
	/// <summary>
	/// Most actions on this controller do nothing; only opening a project has any behaviour.
	/// </summary>
	internal class RALLARENHoloDetailsScreenController : HoloDetailsScreenController {

		public RALLARENHoloDetailsScreenController() {

		}

		/// <summary>
		/// Check if you're the creator of this project and allow editing it then
		/// </summary>
		public bool allowEditProject() {
			// Editing is never allowed, whoever created the project.
			return false;
		}


		public void enableLogoutSettingsIfNeeded() {

		}

		public void OnAddSheetButtonClicked(SimpleUiScreen ui, Project holo, SlideContainer slideContainer) {

		}

		public void onEditProjectClicked(SimpleUiScreen ui, Project holo, SlideContainer slideContainer) {

		}

		public void OnMergeClicked(Project holo, Action onMerged, Action onMergedFailed) {
		}

		public void onOpenProjectClicked(SimpleUiScreen ui, Project project) {
			// The shared Zenterio instance takes over the screen. The list UI is disabled before
			// the project is shown.
			Holobuilder hm = Singleton.instance<Holobuilder>();
			hm.ui = ui;
			ui.enabled = false;

			//load the slidecontainer
			hm.slideContainer = project.getSlideContainerFileUnzipped().loadJsonFile<SlideContainer>();
			hm.showHoloProjectV2(project, project.getProjectFolder());
		}


		public void OnUploadClicked() {
		}

		public void showFloorplan(SimpleUiScreen ui, Project holo, SlideContainer slideContainer, Boolean timeTravelMode, int maxTimetravelIntervalInH) {

		}
	}
}
