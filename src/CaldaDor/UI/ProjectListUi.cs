/*
 * Lists projects as captioned image tiles, and a click on a tile hands its project to the supplied
 * callback. createUi passes the project list to the factory's list builder, which calls
 * ProjectListItem.setupUi for each shown item and reuses tile objects where it can. Each setup
 * resets the image, then fetches the project's thumbnail through the screen's single Downloader
 * and cache folder. It also fires a project's onItemInListReached callback the first time that
 * project is set up.
 */
using System;
using System.Collections.Generic;
using CaldaDor.DataModel;
using CallaZa;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace CaldaDor.UI {

	internal class ProjectListUi : UiScreen {

		private class ProjectListItem : ListUiItem<Project> {

			private const float elemHeight = 150f;
			private GameObject imgObj;
			private ProjectListUi m;
			private Text textComp;
			private Project shownProject;

			public GameObject setupUi(GameObject reusableObj, SimpleUiScreen ui, SimpleUiFactory f, Project p) {
				// Clearing the callback after it runs makes it fire once per project, even when
				// the tile is set up again.
				if (p.onItemInListReached != null) {
					p.onItemInListReached();
					p.onItemInListReached = null;
				}

				if (this.m == null) {
					this.m = ui.getCurrentUiModifier<ProjectListUi>();
				}

				if (reusableObj == null) {
					//image item
					reusableObj = f.newImage(null, p.name, elemHeight, null);
					// The caption and image are looked up only when a tile is created, and later
					// calls with a reused tile rely on these cached fields.
					textComp = reusableObj.aEx_GetChild("ImageCaption").GetComponent<Text>();
					textComp.raycastTarget = false;
					this.imgObj = reusableObj.aEx_GetChild("Image");
				} else {
					textComp.text = p.name;
				}
				// Resets the image with no sprite, so a reused tile doesn't keep the previous
				// project's thumbnail while the new download runs.
				f.setupAsImage(imgObj, null, 1f, -1);
				this.shownProject = p;

				//onclick listener
				UnityEngine.Events.UnityAction<GameObject> UnityAction = delegate (GameObject a) {
					this.m.onProjectSelected(p);
				};
				f.setOnClick(imgObj, UnityAction, true);

				//Project thumbnail
				if (!p.thumbnailUrl.isNullOrEmpty()) {
					HoloRestHelper.downloadThumnailForProject(m.d, p, this.m.cachedHolosFolder, delegate (FileX thumbFile) {
						// The tile may be reused for another project before the download finishes,
						// so the thumbnail is applied only while this tile still shows p.
						if (reusableObj != null && thumbFile != null && this.shownProject == p) {
							var pImgObj = reusableObj.aEx_GetChild("Image");
							var pImage = thumbFile.loadAsset<Sprite>();
							f.setupAsImage(pImgObj, pImage, 1f, -1);
							pImgObj.aEx_GetOrAddComponent<FadeInViaAlpha>();
							
						}
					});
				}

				return reusableObj;
			}
		}

		private GameObject actionBar;
		private Action<Project> onProjectSelected;
		private List<Project> projects;
		private Downloader d;
		private FileX cachedHolosFolder;

		public ProjectListUi(List<Project> projects, GameObject actionBar, Action<Project> onProjectSelected, FileX cachedHolosFolder) {
			this.projects = projects;
			this.actionBar = actionBar;
			this.onProjectSelected = onProjectSelected;
			d = new Downloader();
			this.cachedHolosFolder = cachedHolosFolder;
		}

		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {

			GameObject actionbarForList = null;
			GameObject horizontalListUi = f.createListUi<Project, ProjectListItem>(ui, projects, actionBar, actionbarForList, -1, false, true);
			target.aEx_addChild(horizontalListUi);
			horizontalListUi.aEx_GetOrAddComponent<Image>().color = Constants.darkBlue;
		}
	}
}
