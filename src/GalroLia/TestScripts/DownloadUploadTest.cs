/*
 * Logs in with the test account and stores the returned user as the logged-in user. It then
 * renames the existing projects folder and downloads one remote project: details saved as JSON,
 * full remote project fetched, and the needed slide JSON and selected assets queued on one task
 * queue. After the assets are queued, a final task logs and calls updateProj. The whole chain runs
 * only when login returns a non-null user.
 */
using System.Threading.Tasks.Schedulers;
using CaldaDor;
using CaldaDor.DataModel;
using CaldaDor.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using GalroLia.TestScripts.Util;
using System;

namespace GalroLia.TestScripts
{
    public class DownloadUploadTest : MonoBehaviour
    {
        private long projectId = 4601322701586432;
        private string projectName = "Download Upload Test - Do NOT Delete!";

        private void OnEnable()
        {
            // instantiate MainThread for invokeAsync usage
            MainThread.getInstance();
        }

        private void Start()
        {
            validateHoloplayerNotInScene();

            HoloRestHelper.loginWithEmailPw(UploadTestsHelper.getTestEmail(), UploadTestsHelper.getTestPass(), (loggedIn, user) =>
            {
                // Only the user object is checked, not the loggedIn flag; with a null user nothing
                // is logged and no download starts.
                if (user != null)
                {
                    UserManager.Instance.loggedInUser = user;

                    Debug.Log("logged in user: " + UserManager.Instance.loggedInUser);
                    Debug.Log("isUserLoggedIn: " + UserManager.Instance.isUserLoggedIn());

                    // The rename happens before the download starts, so it precedes every file the
                    // download callbacks write.
                    UnitTestsHelper.renameExistingProjectsFolder();

                    HoloRestHelper.downloadProjectDetailsForId(projectId, downloadedProj =>
                    {
                        saveProjectToZenterioFolder(downloadedProj);
                    });
                }
            });
        }

        [Obsolete]
        private void validateHoloplayerNotInScene()
        {
        }

        private void saveProjectToZenterioFolder(Project downloadedProj)
        {
            FileX projectDir = new FileX(UnitTestsHelper.getProjectsFolder(), projectId.ToString(), true).createDirIfNeeded();

            FileX projectHoloJson = new FileX(projectDir, "projectDescr.json");
            IO.saveToJsonFile(downloadedProj, projectHoloJson);


            QueuedTaskScheduler scheduler = HoloUploadHelper.instance().getDownloadScheduler();
            TaskQueue<bool> downloadQueue = new TaskQueue<bool>(scheduler);
            downloadedProj.setStatus(HoloStatus.PendingDownload);

            downloadedProj.downloadRemoteHoloProject(response =>
            {
                // A null response or a non-empty error sets the download-error status, logs, and
                // stops the chain before any slide JSON or asset work.
                if (response == null || response.error.isNullOrEmpty() == false)
                {
                    downloadedProj.setStatusToDownloadError("Download failed. Can't find online project.");

                    Debug.LogError("err: downloadNeededSlideJson with resp=" + (response == null ? "null" : response.error));
                    return;
                }

                Project proj2 = response.data;

                downloadedProj.downloadNeededSlideJson(proj2, downloadQueue, onSucc =>
                {
                    if (onSucc)
                    {
                        downloadedProj.downloadSelectedAssetsProject(downloadQueue);

                        // This task is added after downloadSelectedAssetsProject, so it sits on
                        // the queue behind whatever asset tasks that call adds; it returns true
                        // and has a null callback.
                        downloadQueue.addTask(() =>
                        {
                            Debug.LogError("start manipulating proj");

                            updateProj();

                            return true;
                        }, null);
                    }
                });
            });
        }

        private void updateProj()
        {
        }
    }
}
