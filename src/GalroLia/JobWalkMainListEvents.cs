/*
 * Supplies the project list's hooks for this app: header icons for settings and refresh, a footer
 * with a new-project button, a details screen on item click, a create-tour screen when the list is
 * empty, and a filter for online projects. Enabling the list registers a floor-plan choice
 * listener on the list object and starts a tour sync once internet is available. Disabling the
 * list removes that listener and starts the same sync. Each finished sync starts an allowed upload
 * before the list's own callback runs.
 */
using System;
using System.Collections.Generic;
using CyneZo;
using ZentaFen;
using ZentaFen.Controller;
using CaldaDor;
using CaldaDor.DataModel;
using GalroLia;
using GalroLia.Osc;
using GalroLia.UI;
using JalmeRia;
using RenraVo;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GalroLia
{
    class JobWalkMainListEvents : ProjectMainListEvents
    {
        public bool ConfigureHeader(SimpleUiScreen ui, SimpleUiFactory f, GameObject headerActionBar, bool listIsEmpty)
        {
            // The settings icon is added before the refresh icon, which fixes their order in the
            // header.
            headerActionBar.addChild(settingsIconGO(ui, f));
            headerActionBar.addChild(refreshIconGO(f, listIsEmpty));
            return true;
        }

        private GameObject refreshIconGO(SimpleUiFactory f, bool listIsEmpty)
        {
            return f.newIcon(
                "RenraVo/SimpleUi/Icons/white/toolbar/update26",
                     a =>
                     {
                         // listIsEmpty is captured when the header is built. If the list was empty
                         // then, a tap only records the analytics event and never syncs.
                         AnalyticsHelper.TrackScreenEvent("JobListUI", "reload tours", string.Empty);
                         if (!listIsEmpty)
                             SyncProjectListLogic.syncToursWithWebV2(JobWalkSettings.getUploadSettingsWiFiOnlyEnabled(), () => {
                                 TourSyncHelper.startUploadIfAllowed();
                             });
                     });
        }

        private GameObject settingsIconGO(SimpleUiScreen ui, SimpleUiFactory f)
        {
            return f.newIcon(
                "RenraVo/SimpleUi/Icons/white/toolbar/user168",
                        a =>
                        {
                            ui.show(JWSettingsScreen.newSettingsUiScreen());
                        });
        }

        public bool NextScreenToShowOnItemClicked(SimpleUiScreen ui, CaldaDor.DataModel.Project project)
        {
            return ui.show(new HoloDetailsScreen(project, new JWHoloDetailsScreenController()));
        }

        public bool OnDisableMainList(GameObject mainListGO, Action OnSyncToursWithWebDone)
        {
            // Only the listener registered on this list object is removed here.
            EventBus.RemoveEventListener(mainListGO, $"{nameof(OnChooseFloorplan)}");
            triggerTourSyncAsSoonAsInetIsReady(OnSyncToursWithWebDone);
            return true;
        }

        public bool OnEnableMainList(SimpleUiScreen ui, GameObject mainListGO, Action OnSyncToursWithWebDone)
        {
            // Every listener for the event is removed first, so only one handler is left after
            // repeated enables. A floor-plan choice is then handled once, not once per enable.
            EventBus.RemoveAllEventListenersForEvent($"{nameof(OnChooseFloorplan)}");
            EventBus.AddEventListener<string>(mainListGO, $"{nameof(OnChooseFloorplan)}",
                (intentData) => {
                    OnChooseFloorplan(intentData, ui);
                });

            triggerTourSyncAsSoonAsInetIsReady(OnSyncToursWithWebDone);
            var oscApi = OscApi.instance(false);
            return true;
        }
        
        /// <summary>
        /// Returns false without syncing when the script runs in edit mode. Otherwise it returns
        /// true at once, before the internet wait or the sync has finished.
        /// </summary>
        private static bool triggerTourSyncAsSoonAsInetIsReady(Action OnSyncToursWithWebDone)
        {
            if (SystemHelper.isExecutingScriptInEditMode())
                return false;

            // The WiFi-only setting is read separately for the internet wait and for the sync.
            InternetConnectionHelper.waitForInternet(() =>
            {
                // The upload is started before the caller's callback runs.
                Action onSyncToursWithWebDone = () => {
                    TourSyncHelper.startUploadIfAllowed();
                    OnSyncToursWithWebDone.InvokeIfNotNull();
                };
                
                SyncProjectListLogic.syncToursWithWebV2(
                    JobWalkSettings.getUploadSettingsWiFiOnlyEnabled(),
                    onSyncToursWithWebDone);
            }, JobWalkSettings.getUploadSettingsWiFiOnlyEnabled());
            return true;
        }

        private void OnChooseFloorplan(string intentData, SimpleUiScreen ui)
        {
            // The intent data is treated as a directory path, and the floor-plan chooser receives
            // it as the media to choose from.
            FileX media = new FileX(intentData, isDirectoryhint:true);
            ChooseFloorplanUI cfpUi = new ChooseFloorplanUI();
            cfpUi.chooseFloorplan(media, ui);
        }

        public bool OnProjectListEmpty(SimpleUiScreen ui)
        {
            // The HDR info-screen flag is cleared each time the list is found empty, before the
            // create-tour info screen is shown.
            JobWalkSettings.setHDRInfoscreenShown(false);
            return ui.show(new CreateTourInfoUI());
        }

        public bool forceDownloadAllAssets()
        {
            return false;
        }

        public bool fillFooterUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject footer, CrudListFactory.CrudListConfig config)
        {
            footer.addChild(config.newIconButtonWithText(
                f, "RenraVo/SimpleUi/Icons/white/ic_phone_iphone_white", "Projects On Device",
                a =>
                {
                    return;
                }));

            footer.addChild(config.newIconButtonWithText(
                f, "RenraVo/SimpleUi/Icons/white/ic_add_circle_white", "New Project",
                (a) =>
                {
                    ui.show(new ChooseFloorplanUI());
                }));

            return true;
        }

        /// <summary>
        /// Returns a new list and leaves the input unchanged; each kept pair keeps its boolean as
        /// it was. For example, if only the second of three projects grants write permission, the
        /// result has one element. hasWritePermission is called with null.
        /// </summary>
        public List<Pair<Project, bool>> filterAccessToOnlineProjects(List<Pair<Project, bool>> onlineProjects)
        {
            var filteredOnlineProject = new List<Pair<Project, bool>>();
            onlineProjects.ForEach(p =>
            {
                if(p.first.hasWritePermission(null)) {
                    filteredOnlineProject.Add(p);
                }
            });
            return filteredOnlineProject;
        }
    }
}
