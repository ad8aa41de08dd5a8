/*
 * Creates a project with a fixed id and sets its status twice in a row, first to pending upload
 * and then to synced, so both setStatus calls run on the same project.
 */
using CaldaDor;
using CaldaDor.DataModel;
using RenraVo.SimpleUi.Util;
using UnityEngine;

public class SetStatusTest : MonoBehaviour {
    private void OnEnable()
    {
        // instantiate MainThread for invokeAsync usage
        MainThread.getInstance();
    }

    private void Start ()
    {
        Project proj = new Project();
        proj.id = "blublub";

        proj.setStatus(HoloStatus.PENDING_UPLOAD);

        proj.setStatus(HoloStatus.Synced);
    }

}
