/*
 * Uploads an existing local project as public through UploadHoloV3.startUploadingJWProject, then
 * opens its share URL. The project folder is found under the user-facing Holobuilder folder, its
 * projectDescr.json and slides.json are loaded, and the status is set to TOUR_STATUS_UPLOADING
 * before the upload starts.
 */
using System;
using RenraVo.SimpleUi.Util;
using CaldaDor.DataModel;
using CaldaDor.UI;
using UnityEngine;
using ZentaFen;
using GalroLia.TestScripts.Util;
using GalroLia;
using CaldaDor.TestScripts;

/// <summary>
/// This is a test helper script to get quickly projects into the status 'Pending' instead of 'Published'.
/// This was introduced with JW-1643.
/// </summary>
public class UploadHoloV3Runner : MonoBehaviour {


    /// <summary>
    /// Appended by string concatenation to the base folder's full path, so it must begin with a
    /// slash.
    /// </summary>
    public string projectFolder = "/Projects/Tour-2017-01-18-10-32-46";
    public string slidesJsonFileName = "slides.json";

    private void Start() {

        MainThread.InvokeAsync(() => {
            FileX baseFolder = IO.getFolderForUserFriendlyInteraction("Holobuilder", false, true);
            FileX defaultTestDataFolder = new FileX(baseFolder.getFullPath() + projectFolder, true);
            Debug.Log("defaultTestDataFolder: " + defaultTestDataFolder);
            FileX projectDescrFile = defaultTestDataFolder.getChild("projectDescr.json", false);
            Project projectDescr = null;
            if (projectDescrFile.exists) {
                // A read failure is only logged, and projectDescr stays null.
                try {
                    projectDescr = projectDescrFile.loadJsonFile<Project>();
                } catch (Exception e) {
                    Debug.LogException(e);
                }

            }

            FileX slidesJson = defaultTestDataFolder.getChild(slidesJsonFileName, true);
            SlideContainer slideContainer = slidesJson.loadJsonFile<SlideContainer>();

            projectDescr.accessLevel = "public";
            projectDescr._jwSlideContainer = slideContainer;

            // setStatus is called only when the status differs, so a project that is already
            // uploading is passed on unchanged.
            if (projectDescr.status != HoloStatus.TOUR_STATUS_UPLOADING) {
                projectDescr.setStatus(HoloStatus.TOUR_STATUS_UPLOADING, null);
            }

            Action<Project> onSuccess = uploadedProj => {
                Debug.Log("DONE Uploading");
                uploadedProj.getShareUrlForHolo().openUrl();
            };

            UploadHoloV3.startUploadingJWProject(projectDescr, onSuccess);

        });

    }


}
