/*
 * Handles "OnIntentFilter" events that carry a file URI. The file is moved into the holo projects
 * folder under a timestamped name, and its new path is broadcast as "OnChooseFloorplan". If
 * nothing listens, a new tour is created from the file directly, and PDFs are converted to JPG
 * first. The LifecycleListener adds the listener on start and removes it on destroy.
 */
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;
using UnityEngine;

public class OpenFloorplanIntentHandler : MonoBehaviour {
    public const string EVENT_ON_CHOOSE_FLOORPLAN = "OnChooseFloorplan";

    public void Awake () {
        name = "OpenFloorplanIntentHandler";

        gameObject.aEx_GetOrAddComponent<LifecycleListener>().setup(
            onStart: delegate {
                Debug.Log ("OpenFloorplanIntentHandler: listen for event OnIntentFilter");
                EventBus.AddEventListener<string> (gameObject, "OnIntentFilter", OnIntentFilter);
            },
            onDestroy: delegate {
                EventBus.RemoveEventListener (gameObject, "OnIntentFilter");
            });
    }

    private void OnIntentFilter (string intentData) {
        Debug.Log ("OpenFloorplanIntentHandler: OnIntentFilter with intentData=" +
            intentData);

        if (intentData.StartsWith ("file://")) {
            FileX file = IO.uriToFilePath (intentData);
            UseFloorplan (file);
        }
    }

    private void UseFloorplan (FileX oldPath) {
        Debug.Log ("OpenFloorplanIntentHandler: UseFloorplan with path=" + oldPath.path);

        // The new name is the local time to the second, then a dot, then the old extension.
        FileX newPath = new FileX (
            LoadProjectExtension.getHoloProjectsFolder (),
            System.DateTime.Now.ToString ("yyyy-MM-dd-HH-mm-ss.") + oldPath.extension);
        // The file is moved, not copied, so after this the original path no longer holds it.
        System.IO.File.Move (oldPath.path, newPath.path);
        Debug.Log ("Floorplan moved. New path=" + newPath.path);

        var gotListener = EventBus.Broadcast (EVENT_ON_CHOOSE_FLOORPLAN, newPath.path);
        // Broadcast reports whether any listener received the event. Only when none did does this
        // handler build the tour itself.
        if (!gotListener) {
            Debug.Log ("OnChooseFloorplan: no listener");

            // no one wants our event => create a new tour manually
            if (newPath.extension.Equals ("pdf", System.StringComparison.OrdinalIgnoreCase)) {
                // convert pdf to jpg
                PdfConverter.convertToJpg (newPath, delegate (FileX jpgImage) {
                    SlideContainer container = ZentaFen.TourManager.newProject (jpgImage);
                    SimpleUi.UI.Toast.show ("new Tour created with given floorplan");
                });
            } else {
                SlideContainer container = ZentaFen.TourManager.newProject (newPath);
                SimpleUi.UI.Toast.show ("new Tour created with given floorplan");
            }
        }
    }
}
