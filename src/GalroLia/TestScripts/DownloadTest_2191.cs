/*
 * Downloads one remote project's details on start and saves them as JSON in a folder named by the
 * project id under the test projects folder. It then fetches the full remote project, its needed
 * slide JSON and its selected assets, all on one task queue. Each step starts from the previous
 * step's callback: details, then remote project, then slide JSON, then assets. A final queued task
 * only logs.
 */
using System.Threading.Tasks.Schedulers;
using CaldaDor;
using CaldaDor.DataModel;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using GalroLia.TestScripts.Util;

namespace GalroLia.TestScripts
{
    public class DownloadTest_2191 : MonoBehaviour
    {
        private long projectId = 6292967201439744;
        private string projectName = "Sample Headquarters";

        private void OnEnable()
        {
            // instantiate MainThread for invokeAsync usage
            MainThread.getInstance();
        }

        private void Start()
        {
            HoloRestHelper.downloadProjectDetailsForId(projectId, downloadedProj =>
            {
                saveProjectToZenterioFolder(downloadedProj);
            });
        }

        private void saveProjectToZenterioFolder(Project downloadedProj)
        {
            // createDirIfNeeded creates the id-named folder before the JSON file is written into
            // it.
            FileX projectDir = new FileX(UnitTestsHelper.getProjectsFolder(), projectId.ToString(), true).createDirIfNeeded();

            FileX projectHoloJson = new FileX(projectDir, "projectDescr.json");
            IO.saveToJsonFile(downloadedProj, projectHoloJson);


            QueuedTaskScheduler scheduler = HoloUploadHelper.instance().getDownloadScheduler();
            TaskQueue<bool> downloadQueue = new TaskQueue<bool>(scheduler);
            // The status is set to pending before the remote fetch, so the failure branch below
            // can move it to the download-error status.
            downloadedProj.setStatus(HoloStatus.PendingDownload);

            downloadedProj.downloadRemoteHoloProject(response =>
            {
                // Both a null response and a response with a non-empty error count as failure: the
                // status becomes a download error, the error is logged and nothing is queued.
                if (response == null || response.error.isNullOrEmpty() == false)
                {
                    downloadedProj.setStatusToDownloadError("Download failed. Can't find online project.");

                    Debug.LogError("err: downloadNeededSlideJson with resp=" + (response == null ? "null" : response.error));
                    return;
                }

                Project proj2 = response.data;

                // The asset tasks and the final logging task are added only after the slide JSON
                // step reports true; on false nothing further happens.
                downloadedProj.downloadNeededSlideJson(proj2, downloadQueue, onSucc =>
                {
                    if (onSucc)
                    {
                        downloadedProj.downloadSelectedAssetsProject(downloadQueue);

                        downloadQueue.addTask(() =>
                        {
                            Debug.LogError("start manipulating proj");

                            return true;
                        }, null);
                    }
                });
            });
        }
    }
}
