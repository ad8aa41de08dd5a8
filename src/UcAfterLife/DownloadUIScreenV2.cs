/*
 * Shows progress for a download that the caller runs. The constructor takes the project, the
 * TaskQueue whose completion percentage feeds the slider and the text, and a callback that
 * receives an action which closes this screen. createUi lays out the progress screen and
 * subscribes to "Update project status" for this project. It then hands the close action to the
 * callback and checks that the project folder can be written by creating and deleting a test
 * subfolder.
 */
using CaldaDor;
using CaldaDor.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace UcAfterLife
{
    public class DownloadUIScreenV2 : UiScreen
    {

        private Project proj;
        TaskQueue<bool> downloadQueue;
        /// <summary>
        /// Invoked once in createUi with an action that cancels and closes this screen; the caller
        /// decides when, if ever, to run it.
        /// </summary>
        System.Action<System.Action> closeDownloadScreenActionFactory;
        public DownloadUIScreenV2(Project p, TaskQueue<bool> downloadQueue, System.Action<System.Action> onCancelDownload)
        {
            proj = p;
            this.downloadQueue = downloadQueue;
            this.closeDownloadScreenActionFactory = onCancelDownload;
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
            slider.value = 5;

            horiPanel.addChild(progressBar);
            resizingPanel.addChild(horiPanel);

            //percentage text
            GameObject textGO = resizingPanel.addChild(f.newText("Download " + 0 + " % completed"));
            Text textComp = textGO.GetComponent<Text>();

            //remove duplicate listener
            EventBus.RemoveEventListener(target, "Update project status");
            EventBus.AddEventListener<Project, string>(target, "Update project status", (eventProj, message) => 
            {
                // Events for other projects leave the display unchanged. The percentage comes from
                // the queue, not from the event's message.
                if(eventProj.Equals(proj)){
                    int progessInPercent = downloadQueue.getPercentageOfTaskDone ();
                    slider.value = progessInPercent;
                    textComp.text = "Download " + progessInPercent + " % completed";
                }
            });

            //show "cancel" button
            closeDownloadScreenActionFactory.InvokeIfNotNull (() => {
                ui.cancelAndCloseScreen ();
            });

            // Write check: if the test folder cannot be created, the percentage text is replaced
            // with an error message. Later progress events set that text again.
            FileX projectFolder = LoadProjectExtension.getProjectFolder (proj);
            FileX testFolder = projectFolder.getChild ("deleteMeTestFolder");
            if (testFolder.exists == false) {
                if (testFolder.createDir () == false) {
                    textComp.text = "Download not possible to project folder " + projectFolder + "! Restart application with Admin permissions.";    
                }
                else {
                    testFolder.delete ();
                }
            }
            else {
                // An existing test folder is left in place, and no write check is made on this
                // run.
                Log.e("Test folder already existed: " + testFolder);
            }
        }
    }
}
