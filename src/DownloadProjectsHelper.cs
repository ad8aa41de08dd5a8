using RenraVo.SimpleUi.Util;
using CaldaDor.DataModel;
using CaldaDor;
using CaldaDor.UI;
using System.Linq;
using GalroLia.TestScripts.Util;
using UnityEngine;

/// <summary>
/// this methods will:
///     1. create a new folder for all test projects. the folder name can be customized.
///     2. loading all user projects for a given user
///     3. sort those projects according to their tags: e.g. l2 -> should be stored in the folder of level 2 ...
///     4. be able to download, save the project as the models: hmodel.json (SlideContainer) and project.json(Project)
/// </summary>
public class DownloadProjectsHelper : MonoBehaviour
{
    public string targetProjectsFolder = "SampleClient_0405";
    void OnEnable()
    {
        // Fetches the MainThread instance once on enable, ahead of the asynchronous callbacks
        // started in Start; the returned value is not kept.
        MainThread mainThread = MainThread.getInstance();
    }
    void Start()
    {
        // All downloads go under this folder inside the test assets folder, named by
        // targetProjectsFolder, and it is created when it does not exist.
        FileX projectFolder = UploadTestsHelper.getFolderContainingAllTestAssets().
            getChild(targetProjectsFolder, isDir: true).createDirIfNeeded();

        //loading all online project
        UserManager.Instance.getUserProjects(onlineProjects =>
        {
            onlineProjects.ForEach(p =>
            {
                //sort and get the folder to store this project
                FileX levelFolder = projectFolder.getChild(getProjectFolder(p), isDir: true).createDirIfNeeded();

                //use for saving and downloading the zipped .holo and extract it as a directory
                p.downloadZippedSlideContainerFile(projectFolder, downloadedHolo =>
                {
                    //create a directory with the same name as downloaded .holo file but without the file's extenstion part
                    FileX targetPrjDirectoryForUnzipping = levelFolder.getChild(downloadedHolo.GetFileNameWithoutExtension()).createDirIfNeeded();
                    // project.json is written into the target directory before extraction starts,
                    // so it sits beside the unzipped hmodel content.
                    p.saveProjectToJson(targetPrjDirectoryForUnzipping);

                    // The downloaded archive is deleted only from the unzip completion callback,
                    // so it stays on disk until extraction has finished.
                    downloadedHolo.unzipAsync(targetPrjDirectoryForUnzipping, a => downloadedHolo.delete());
                });

            });
        });
    }
    /// <summary>
    /// Tags are tested in a fixed order and the first match wins, e.g. tags {"l3","l2"} give
    /// "level_2". Both "l5" and "l05" give "level_5", and a project with no matching tag gives
    /// "level_1".
    /// </summary>
    private string getProjectFolder(Project p)
    {
        string level = "1";
        if (p.tags.Contains("l2"))
        {
            level = "2";
        }
        else if (p.tags.Contains("l3"))
        {
            level = "3";
        }
        else if (p.tags.Contains("l4"))
        {
            level = "4";
        }
        else if (p.tags.Contains("l5"))
        {
            level = "5";
        }
        else if (p.tags.Contains("l05"))
        {
            level = "5";
        }
        else if (p.tags.Contains("l6"))
        {
            level = "6";
        }
        else if (p.tags.Contains("l7"))
        {
            level = "7";
        }
        else if (p.tags.Contains("l8"))
        {
            level = "8";
        }

        // Every value assigned above has a case here, so the final return is reached only when
        // level holds none of them.
        switch (level)
        {
            case "1":
                return "level_1";
            case "2":
                return "level_2";
            case "3":
                return "level_3";
            case "4":
                return "level_4";
            case "5":
                return "level_5";
            case "6":
                return "level_6";
            case "7":
                return "level_7";
            case "8":
                return "level_8";
        }
        return "level_1";
    }
}
