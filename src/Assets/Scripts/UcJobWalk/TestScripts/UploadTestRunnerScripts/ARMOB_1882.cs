/*
 * Loads a slides.json from a folder beside the placeholder photo into a new test project, whose
 * own container is cleared first, then updates the loaded container's status against that project
 * and validates its local files, all once in Start.
 */
using RenraVo.SimpleUi.Util;
using CaldaDor.DataModel;
using CaldaDor.Controller;

namespace Assets.Scripts.UcJobWalk.TestScripts.UploadTestRunnerScripts
{
    public class ARMOB_1882 : UnityEngine.MonoBehaviour
    {
        void Start()
        {
            var file = new FileX(global::GalroLia.TestScripts.Util.ReplaceHelper.getPlaceholderPhotoFile().parentDir, "/ARMOB-1881/slides.json");
            Project project;
            SlideContainer slideContainer = new SlideContainer();
            ZentaFen.TourManager.newTestProject(out project, slideContainer);
            project._jwSlideContainer = null;
            var container = ZentaFen.TourManager.loadSlideContainerFromJson(project, file);
            container.updateStatus(project);
            ValidationVisitors.validateLocalFiles(container);
        }
    }
}
