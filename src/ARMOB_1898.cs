/*
 * Loads a slides JSON test asset and upgrades it to the latest data model against a throwaway
 * project. It then runs fixSlice on every slide node and writes the result as slides.json beside
 * the source, but only when every node passed.
 */
using CaldaDor.DataModel;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

public class ARMOB_1898 : MonoBehaviour
{
    public void OnEnable()
    {
        MainThread.getInstance();
    }

    public void Start()
    {
        FileX slidesJson = new FileX(UploadTestsHelper.getFolderContainingAllTestAssets(), "ARMOB-1898/5750080694910976.json");
        SlideContainer sc = slidesJson.loadJsonFile<SlideContainer>();
        Project proj = new Project();
        proj.name = "Holo Project";
        sc.updateToLatestDatamodel(proj);
        bool success = true;
        // &= does not short-circuit, so every node is fixed even after one fails. A single false
        // keeps success false and blocks the save.
        sc.slides.ForEach(fpSlide => fpSlide.slideNodes.ForEach(sn => success &= fixSlice(sn)));

        if (success)
        {
            FileX slidesJsonNEW = new FileX(slidesJson.parentDir, "slides.json");

            IO.saveToJsonFile(sc, slidesJsonNEW);
        }

        Debug.Log("Done fixing slide");
    }

    /// <summary>
    /// A null markerV3 fails at once. A slice count other than 3 is recorded as a failure, but the
    /// first slice pack is still checked. It is removed only when it is 4x2, and the result of
    /// Remove counts toward success.
    /// </summary>
    private bool fixSlice(Slide slide)
    {
        bool success = true;

        success &= slide.markerV3 != null;
        if (!success)
            return false;

        success &= slide.markerV3.slices.Count == 3;

        SlicePack wrongSlicePack = slide.markerV3.slices[0];

        if (wrongSlicePack.dimX == 4 && wrongSlicePack.dimY == 2)
        {
            success &= slide.markerV3.slices.Remove(wrongSlicePack);
        }

        return success;
    }
}
