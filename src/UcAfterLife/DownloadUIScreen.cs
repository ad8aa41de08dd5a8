/*
 * Builds a download progress screen for one project and runs the whole download itself. createUi
 * lays out the logo, captions, a slider and a percentage text. It subscribes to "Update project
 * status" to refresh them from a TaskQueue, starts startDownloadingProject and switches to low
 * energy mode. The download runs in this order: check the login, fetch the remote project and save
 * its JSON, fetch the slide container and save it as slides.json, download all assets through the
 * queue, mark the project completed on the server, save again and open the viewer. The Obsolete
 * attribute has its error flag set, so any use of the class fails to compile.
 */
using System;
using CaldaDor;
using CaldaDor.DataModel;
using CaldaDor.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;


namespace UcAfterLife
{
    //moved to V2
    [Obsolete("use V2", true)]
    public class DownloadUIScreen : UiScreen
    {

        private Project proj;
        public DownloadUIScreen(Project proj)
        {
            this.proj = proj;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            f.newDefaultVerticalContainer(target, -1);

            //new background for resizing panel
            GameObject resizingPanel = target.addChild(f.newVerticalPanel());

            //empty space at top
            resizingPanel.addChild(f.newPlaceholder(0.4f));

            //small logo
            resizingPanel.addChild(f.newImage("CaldaDor/Icons/ic_newHB", 1, null, 100));

            //big header
            resizingPanel.addChild(f.newTextCaption("Downloading your ZenteRio Project: " + proj.name));

            //small subtitle
            resizingPanel.addChild(f.newTextCaption("This can take a few minutes"));

            GameObject horiPanel = f.newHorizontalPanel();
            //progres bar
            GameObject progressBar = f.newProgressBar(colorUsed: f.colorAccent, progressValue: 5);
            Slider slider = progressBar.GetOrAddComponent<Slider>();
            // The bar starts at 5 while the text reads 0 %; the event handler below overwrites
            // both with the queue's percentage.
            slider.value = 5;

            horiPanel.addChild(progressBar);
            resizingPanel.addChild(horiPanel);

            //percentage text
            GameObject textGO = f.newText("Download " + 0 + " % completed");
            resizingPanel.addChild(textGO);

            var downloadScheduler = HoloUploadHelper.instance().getDownloadScheduler();
            // The queue uses the helper's shared download scheduler, and its
            // getPercentageOfTaskDone drives both progress displays.
            var downloadQueue = new TaskQueue<bool>(downloadScheduler);

            //remove duplicate listener
            EventBus.RemoveEventListener(target, "Update project status");
            // Removing the listener first means that building the screen again on the same target
            // leaves a single handler. The Equals check ignores events for other projects.
            EventBus.AddEventListener<Project, string>(target, "Update project status", (eventProj, message) => 
            {
                if(eventProj.Equals(proj)){
                    int progessInPercent = downloadQueue.getPercentageOfTaskDone ();
                    slider.value = progessInPercent;
                    textGO.GetComponent<Text>().text = "Download " + progessInPercent + " % completed";
                }
            });

            //start downloading the project
            FileX projectFolder = LoadProjectExtension.getProjectFolder (proj);
            startDownloadingProject (ui, downloadQueue, projectFolder);

            //disable computational expensive stuff that Android cannot handle anyway
            AfterLifeHelper.enableLowEnergyMode ();
        }

        private void startDownloadingProject(SimpleUiScreen ui, TaskQueue<bool> downloadQueue, FileX projectFolder){
            FileX scPath = new FileX(projectFolder, "slides.json");
            UserManager.Instance.getLoggedInUser(ui, user => {
                if(user != null){
                    LoadProjectExtension.downloadRemoteHoloProject(proj, response => {
                        // A null response or a non-empty error marks the project as failed and
                        // stops, so nothing later in this chain runs.
                        if(response == null || response.error.isNullOrEmpty() == false){
                            proj.setStatusToDownloadError("Download failed. Can't find online project.");
                            Debug.LogError("err: downloadNeededSlideJson with resp=" + (response == null ? "null" : response.error));
                            return;
                        }

                        Project remoteProject = response.data;
                        // The project JSON is written through MainThread.Invoke, while slides.json
                        // below is written through InvokeAsync.
                        MainThread.Invoke(() => 
                        {
                            LoadProjectExtension.saveProjectToJson(remoteProject, projectFolder);
                        });
                        LoadProjectExtension.downloadSlideContainer(remoteProject, projectFolder, sc => 
                        {
                            // A null slide container ends the download without setting an error
                            // status or showing anything to the user.
                            if(sc != null)
                            {
                                proj._jwSlideContainer = sc;
                                // The container is upgraded to the latest data model before the
                                // write to slides.json is queued, so the file holds the converted
                                // form.
                                HoloModelExtensions.updateToLatestDatamodel(proj._jwSlideContainer, proj);
                                MainThread.InvokeAsync(() => 
                                {
                                    IO.saveToJsonFile(proj._jwSlideContainer, scPath);
                                });
                                SyncExtensions.downloadFullAssetsProject(proj, sc, projectFolder, downloadQueue, null, OnAssetsDownloaded: () =>
                                {
                                    // Runs only after the asset download reports completion. A
                                    // failure here is only logged, so the viewer does not open.
                                    HoloRestHelper.setProjToDownloadCompleted(remoteProject, (downloadCompletedProj) => {
                                        remoteProject.updateProjectValues(downloadCompletedProj);

                                        //to actulaize values of project in projectDB
                                        LoadProjectExtension.saveProjectToJson(remoteProject, projectFolder);
                                        //now execute the same as after the download
                                        ShareHelper.openFile(LoadProjectExtension.getOuterZenterioFolder().parentDir);
                                        // The viewer receives proj; only remoteProject was updated
                                        // with the completed values from the server.
                                        AfterLifeHelper.openZenteRioViewer(ui, proj);
                                    }, e => {
                                        Log.e(e);
                                    });
                                });
                            }
                        });
                    });
                }
            });
        }
    }
}
