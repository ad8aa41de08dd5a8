/*
 * Downloads each project returned by UserManager into a test-asset folder. For every project, its
 * zipped slide container is downloaded, then a folder named after the zip receives the project
 * JSON and the unzipped contents, and the zip is deleted once unzipping finishes.
 */
using System.Collections.Generic;
using CaldaDor;
using CaldaDor.DataModel;
using CaldaDor.UI;
using GalroLia.TestScripts;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace UcJW_Android.testscripts.PreCompileOnly
{
    public class DownloadProjectsHelper_IxmeFenTT : MonoBehaviour
    {

        /// <summary>
        /// Subfolder under the test asset root that receives all downloads; IxmeFen0405_Merger
        /// reads from the same IxmeFen_0405 folder.
        /// </summary>
        public string targetProjectsFolder = "IxmeFen_0405";


        private void OnEnable()
        {
            // Called in OnEnable, so it runs before Start issues any asynchronous requests.
            MainThread.getInstance();
        }
        void Start()
        {
            var projectFolder = new FileX(UploadTestsHelper.getFolderContainingAllTestAssets(), targetProjectsFolder)
                .createDirIfNeeded();

            UserManager.Instance.getUserProjects((List<Project> onlineProjects) =>
            {
                onlineProjects.ForEach(p =>
                {
                    p.downloadZippedSlideContainerFile(projectFolder, downloadedHolo =>
                    {
                        // The folder name is the zip name without its extension, so a download
                        // named abc.zip is extracted into projectFolder/abc.
                        var targetFolder = new FileX(projectFolder, downloadedHolo.GetFileNameWithoutExtension(), false).createDirIfNeeded();
                        p.saveProjectToJson(targetFolder);

                        ZipHelper.unzipAsync(downloadedHolo, targetFolder, future => 
                        { 
                            // Deleting inside the unzip callback keeps the zip on disk until
                            // extraction has run.
                            downloadedHolo.delete(); 
                        });

                    });
                });
            });
        }

    }
}
