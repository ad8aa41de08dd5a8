/*
 * Shows a debug screen for one project id with three buttons: download, merge and open folder.
 * Download fetches the server's current slide container and the base version into a per-project
 * folder. Merge runs a three-way merge of the local, base and current slide files. The constructor
 * resolves the folder and loads projectDescr.json once, and all button handlers share them. The
 * merge result is written to merged_slides.json, either right away or, when there are conflicts,
 * from the conflict screen's completion callback.
 */
using CaldaDor;
using CaldaDor.DataModel;
using CaldaDor.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;
public class DownloadBaseAndCurrentSlidesJson : MonoBehaviour
{
    /// <summary>
    /// Public, so the id can be set on the component before it is enabled.
    /// </summary>
    public long projectId = 12345;

    void OnEnable()
    {
        // Builds the UI for projectId on the shared MainScreen each time the component is enabled.
        getMainScreen().show(new DownloadBaseJsonUI(projectId), false);
    }

    /// <summary>
    /// Finds or creates the singleton GameObject named "MainScreen" and makes sure it carries a
    /// SimpleUiScreen.
    /// </summary>
    public static SimpleUiScreen getMainScreen()
    {
        GameObject scrGO = Singleton.aEx_GetOrAddGOSingleton("MainScreen");
        return scrGO.aEx_GetOrAddComponent<SimpleUiScreen>();
    }

    private class DownloadBaseJsonUI : UiScreen
    {
        /// <summary>
        /// MERGE needs all three of these names in targetProjectFolder. This screen writes only
        /// currentVersionSlides.json, so the other two must already be there.
        /// </summary>
        private const string currentSlideJson = "currentVersionSlides.json";
        private const string baseSlideJson = "slides.json";
        private const string localSlideJson = "localslides.json";
        private long projId;
        private FileX targetProjectFolder;
        private Project localProject;

        public DownloadBaseJsonUI(long projId)
        {
            MainThread.getInstance();
            this.projId = projId;

            FileX downloadedSlidesJsonFolder = IO.getFolderForUserFriendlyInteraction("Zenterio/DownloadedSlidesJson");

            // A subfolder named after the project id, created if it does not yet exist.
            targetProjectFolder = new FileX(downloadedSlidesJsonFolder, "/" + projId).createDirIfNeeded();

            // projectDescr.json must already be in this folder; its modifiedAt is sent with the
            // download request, and without it the download button only logs an error.
            localProject = new FileX(targetProjectFolder, "projectDescr.json").loadJsonFile<Project>();
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            GameObject v = f.newDefaultVerticalContainer(target);

            v.aEx_addChild(f.newActionbar(ui, "Downloading base & current slides.json", TextAnchor.MiddleLeft));

            GameObject t = v.aEx_addChild(f.newVerticalPanel(3, 24));



            // First requires projectDescr.json to be loaded, then a logged-in user, then sends the
            // request with the project's modifiedAt. A null response ends the action with no log.
            t.aEx_addChild(f.newButton("Download base version proj:[<b>" + projId + "</b>]", delegate (GameObject a)
            {
                if (localProject == null)
                {
                    Debug.LogError("Can't download! can't find projectDescr.json in " + targetProjectFolder);
                    return;
                }
                UserManager.Instance.getLoggedInUser(ui, (b) =>
                {
                    HoloRestHelper.downloadRemoteBaseAndCurrentSlideJson(projId, localProject.modifiedAt, (resp) =>
                    {
                        if (resp != null)
                        {
                            // The current-version download and the base file download below start
                            // independently, so either may finish first.
                            resp.data.currentVersion.downloadSlideContainer(targetProjectFolder, (sc) =>
                            {
                                IO.saveToJsonFile(sc, new FileX(targetProjectFolder, currentSlideJson));
                                Debug.Log("DONE downloading currentVersionSlides.json");
                            });

                            // The base version is stored as <projId>.holo in the project folder.
                            FileX downloadedBaseProject = new FileX(targetProjectFolder, projId + ".holo", false);
                            downloadedBaseProject.downloadFileAsync(resp.data.baseHistoryEntry.slideJsonUrl, false, (downloadedBase) =>
                            {

                                Debug.Log("DONE downloading baseVersionSlides.json");
                            });
                        }
                    });
                });
            }));

            t.aEx_addChild(f.newButton("MERGE", delegate (GameObject a)
            {
                FileX localSlidesJson = new FileX(targetProjectFolder, localSlideJson);
                FileX baseSlidesJson = new FileX(targetProjectFolder, baseSlideJson);
                FileX currentSlidesJson = new FileX(targetProjectFolder, currentSlideJson);

                // Any missing file stops the merge with one shared error message. Containers that
                // fail to load are checked the same way just below.
                if (!localSlidesJson.isNotNullAndExists() || !baseSlidesJson.isNotNullAndExists() || !currentSlidesJson.isNotNullAndExists())
                {
                    Debug.LogError("Can't do merge! can't find slides.json");
                    return;
                }

                SlideContainer localSlideContainer = localSlidesJson.loadJsonFile<SlideContainer>();
                SlideContainer baseSlideContainer = baseSlidesJson.loadJsonFile<SlideContainer>();
                SlideContainer remoteSlideContainer = currentSlidesJson.loadJsonFile<SlideContainer>();

                if (localSlideContainer == null || baseSlideContainer == null || remoteSlideContainer == null)
                {
                    Debug.LogError("Can't do merge! can't load slide container");
                    return;
                }

                MergeManager mergeManager = new MergeManager();
                // merge is called on the local container, which is then saved as the merge result.
                // A false return only logs an error, and processing continues.
                if (!localSlideContainer.merge(baseSlideContainer, remoteSlideContainer, mergeManager))
                {
                    // Even though the merge detection on the server side found a conflict, the slideContainer-Merge
                    // code can handle this case.
                    Debug.LogError("The server reported a merge confl. but the slideContainer merge said that no merge was needed");
                }

                // With conflicts, saving is deferred to the callback of MergeConflictUi, which
                // gets the placeholder editor made below. Without conflicts, the file is written
                // at once.
                if (mergeManager.hasMergeConflicts())
                {
                    LastEditor le = new LastEditor();
                    le.name = "Test last editor";
                    SimpleUiScreen.getOrAddScreen("MergeUi").show(new MergeConflictUi(localProject, mergeManager, le, () =>
                    {
                        IO.saveToJsonFile(localSlideContainer, new FileX(targetProjectFolder, "merged_slides.json"));
                    }), false);
                }
                else
                {
                    IO.saveToJsonFile(localSlideContainer, new FileX(targetProjectFolder, "merged_slides.json"));
                }

            }));
            t.aEx_addChild(f.newButton("Open folder: " + targetProjectFolder.name, (a) =>
            {
                ShareHelper.openFile(targetProjectFolder);
            }));
        }
    }
}
