/*
 * Builds the list of a user's online projects that are not yet local, then downloads the selected
 * ones. onOnlineProjectClickedV2 checks connectivity, triggers a sync and fetches the user's
 * projects. It hands back only those whose id is absent locally, as pairs starting with false. The
 * handler from OnOnlineProjectSelectedV2 marks each selected project PendingDownload and registers
 * it with ProjectStatusManager. It fetches the remote project and then downloads the slides JSON
 * and assets on a TaskQueue built on HoloUploadHelper's download scheduler.
 */
using System;
using System.Collections.Generic;
using ZentaFen;
using CaldaDor;
using CaldaDor.DataModel;
using CaldaDor.UI;
using JalmeRia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace ZentaFen.Controller
{
	public static class SyncProjectListLogic
	{
		private static void getProjectsForCurrentUser (RenraVo.SimpleUi.SimpleUiScreen ui, Action<List<Project>> HBProjects)
		{
			UserManager.Instance.getUserProjects (ui, (projects) => {
				HBProjects.InvokeIfNotNull (projects);
			});
		}

		/// <summary>
		/// Used as the shared error path. When one download fails, every project in the batch still
		/// downloading gets a download-error status with an empty message.
		/// </summary>
		private static void resetPendingDownloadProjects (List<Project> projectsFromWebList)
		{
			projectsFromWebList.ForEach ((p) => {
				if (p.isStatusDownloading ()) {
					p.setStatusToDownloadError (string.Empty);
				}
			});
		}

		public static void syncToursWithWebV2 (bool wifiOnly, Action OnInternetAvailable)
		{
			InternetConnectionHelper.isInternetAvailable (wifiOnly, (hasInternet) => {
				if (hasInternet) {
					OnInternetAvailable.InvokeIfNotNull();
					ProjectStatusManager.syncHolos ();
				} else {
					// The toast replaces the sync entirely; OnInternetAvailable is not called.
					SimpleUi.UI.Toast.show ("Can't connect. Please check internet connection", 16, 1.5f);
				}
			});
		}

		private static bool isInLocalListV2 (FilterableList<Pair<Project, bool>> localProjects, Project p)
		{
			if (localProjects.isNullOrEmpty ()) {
				return false;
			}

			// Matching is by id only, so a local copy with the same id hides the online project
			// however its other fields differ.
			foreach (var finishedDownload in localProjects) {
				if (finishedDownload.first.id == p.id) {
					return true;
				}
			}

			return false;
		}

		public static void onOnlineProjectClickedV2 (FilterableList<Pair<Project, bool>> itemList, RenraVo.SimpleUi.SimpleUiScreen ui, Action<List<Pair<Project, bool>>> OnOnlineProjectCreated)
		{
			ProgressScreen.showProgress ("hasInternet", 0, true);
			InternetConnectionHelper.hasInternet ((inetAvail) => {
				if(inetAvail)
				{

					// optimistic syncing when clicked
					ProjectStatusManager.syncHolos();

					createCheckedProjectsListsV2 (itemList, ui, (onlineProjects) => {
						OnOnlineProjectCreated.InvokeIfNotNull(onlineProjects);
					});
				}
				else {
					SimpleUi.UI.Toast.show("Please connect to the internet!", 16, 1.5f);
				}
				// Sent on both branches so the progress started under the same key is closed
				// whether or not a connection was found.
				ProgressScreen.showProgress("hasInternet", 100, true);
			}, 2.5f);
		}

		public static Action<List<Project>, bool> OnOnlineProjectSelectedV2 (FilterableList<Pair<Project, bool>> localProjects, bool forceDownloadAllAssets, Action onProjectSynced)
		{
			
			// downloadLayoutOnly comes from the caller of the returned action, while
			// forceDownloadAllAssets is fixed when the action is created. onProjectSynced runs
			// once the downloads are started, not when they finish.
			return (selectedProjects, downloadLayoutOnly) => {
				if (applySyncedProjectsChangesV2 (localProjects, selectedProjects, downloadLayoutOnly, forceDownloadAllAssets)) {
					onProjectSynced.InvokeIfNotNull();
				}
			};
		}

		public static void createCheckedProjectsListsV2 (FilterableList<Pair<Project, bool>> localSyncedProjects, RenraVo.SimpleUi.SimpleUiScreen ui, Action<List<Pair<Project, bool>>> projectPairs)
		{
			getProjectsForCurrentUser (ui, (onlineProjects) => {
				var checkedOnlineProjects = createCheckedProjectListV2 (onlineProjects, localSyncedProjects);
				projectPairs (checkedOnlineProjects);
			});
		}

		private static List<Pair<Project, bool>> createCheckedProjectListV2 (List<Project> allOnlineProjects, FilterableList<Pair<Project, bool>> localProjects)
		{
			var finalList = new List<Pair<Project, bool>> ();

			// no projects on server
			if (allOnlineProjects.isNullOrEmpty ()) {
				return finalList;
			}

			// sort projects by date
			allOnlineProjects.Sort (TourManager.compareByDateTimeV2);
			allOnlineProjects.Reverse ();

			// iterate over online projects to compared ids
			foreach (var project in allOnlineProjects) {
				if (!isInLocalListV2 (localProjects, project)) {
					finalList.Add (new Pair<Project, bool> (project, false));
				}
			}

			return finalList;
		}

		private static bool applySyncedProjectsChangesV2 (FilterableList<Pair<Project, bool>> localProjects, List<Project> projectsFromWebList, bool downloadLayoutOnly, bool forceDownloadAllAssets = false)
		{
			if (projectsFromWebList.isNullOrEmpty ()) {
				return false;
			}
			projectsFromWebList.ForEach ((proj) => {
				
				// The status is set before the local-copy check, so a project that is skipped
				// still ends up PendingDownload.
				proj.setStatus(HoloStatus.PendingDownload);
				
				if (isInLocalListV2 (localProjects, proj)) {
					Debug.LogError ("p:" + proj + " should not be in the list to download, because the local copy exists!");
					return;
				}

				// add to projectStatusManager's list
				ProjectStatusManager.addOrReplaceProject (proj);
				
				// errorCBs
				Action<string> showErrorDownloadFailedMessage = (downloadProgressUi) => {
					proj.setStatusToDownloadError ("Download failed. Can't find online project.");
					Debug.LogError ("err: downloadNeededSlideJson with resp=" + downloadProgressUi);
				};

				proj.downloadRemoteHoloProject((response) => {
					// A null response or any non-empty error marks only this project as failed,
					// and its slides and assets are not downloaded.
					if (response == null || response.error.isNotNullOrEmpty()) {
						showErrorDownloadFailedMessage (response != null ? response.error : null);
						return;
					}
					var remoteProject = response.data;
					Action appplyReset = () => {
						resetPendingDownloadProjects (projectsFromWebList);
					};
					downloadSlideJsonAndAssets (forceDownloadAllAssets, 
						downloadLayoutOnly, 
						proj, 
						remoteProject,
						OnError: appplyReset);
				});
			
			});
			
			// Returns true once the list is non-empty, before any download callback has run.
			return true;
		}

		public static void downloadSlideJsonAndAssets (bool forceDownloadAllAssets, bool downloadLayoutOnly, Project proj, Project remoteProject, Action OnError = null, Action OnAssetsDownloaded = null)
		{
			var downloadScheduler = HoloUploadHelper.instance (true).getDownloadScheduler ();
			var downloadQueue = new TaskQueue<bool> (downloadScheduler);
			// Each project gets its own queue, registered in the helper's pool under that project.
			HoloUploadHelper.instance (false).addToDownloadQueuePool (proj, downloadQueue);

			Action<Exception> onException = (e) => {
				Debug.LogException (e);
				OnError.InvokeIfNotNull ();
			};

			SyncExtensions.downloadNeededSlideJson (proj, remoteProject, downloadQueue, (OnSucc) => {
				if (OnSucc) {
					// This path only logs and returns. OnError is not called, so the project keeps
					// its current status.
					if (proj.getSlideContainer () == null) {
						Log.e ("Can't download assets, slideContainer is null, proj:" + proj);
						return;
					}

					// With forceDownloadAllAssets every asset is fetched. Otherwise a selected set
					// is fetched, limited further by downloadLayoutOnly. When the slides download
					// reports failure, neither runs.
					if (forceDownloadAllAssets) {
						SyncExtensions.downloadFullAssetsProject (proj, proj.getSlideContainer (), proj.getProjectFolder (), downloadQueue, onException, OnAssetsDownloaded);
					} else {
						SyncExtensions.downloadSelectedAssetsProject (proj, downloadQueue, onException, downloadLayoutOnly, OnAssetsDownloaded);
					}
				}
			});
		}
	}
}
