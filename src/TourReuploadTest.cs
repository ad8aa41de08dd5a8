/*
 * Waits for a logged-in user through the attached SimpleUiScreen, then on a later update takes the
 * first tour in the project status list and starts uploading its project again.
 */
using ZentaFen;
using CaldaDor;
using CaldaDor.DataModel;
using CaldaDor.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using System.Linq;
using GalroLia.TestScripts.Util;

[RequireComponent (typeof (SimpleUiScreen))]
class TourReuploadTest : MonoBehaviour {
    void Start()
    {
         SimpleUiScreen mainScreen = gameObject.aEx_GetOrAddComponent<SimpleUiScreen>();

        UserManager.Instance.getLoggedInUser(mainScreen, (HoloUser user) => 
        {
            // The reupload is scheduled through execOnNextUpdate instead of running inside the
            // login callback.
            MonoCommandFactory.execOnNextUpdate(this, reuploadFirstTourFromTourList, 1, 1, 0.0f);
        });
    }

    void reuploadFirstTourFromTourList()
    {
        FilterableList<Pair<Project, bool>> tours = ProjectStatusManager.getTours();
        // First() throws when the tour list is empty, so at least one tour must exist for this to
        // run.
        Pair<Project, bool> firstProj = tours.First();
        float startTime = Time.realtimeSinceStartup;

        firstProj.first.startUploadingJWProject();
    }

}
