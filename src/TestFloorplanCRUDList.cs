/*
 * Shows a sheet CRUD screen for a made-up project once the component is enabled. The work is
 * queued through MainThread.InvokeAsync. It fills a new slide container with 50 floorplan slides
 * and creates a project named "Blub blub". Both are handed to JWSheetCRUDUI on the singleton
 * "MainScreen" object. That UI's callback then shows FloorplanManagerHud for the same project and
 * container.
 */
using RenraVo.SimpleUi.Util;
using CaldaDor.DataModel;
using GalroLia;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using UnityEngine;

/// <summary>
/// shows the sheet CRUD ui for a dummy project whose slide container holds generated floorplan slides
/// </summary>
public class TestFloorplanCRUDList : MonoBehaviour
{
    public static SimpleUiScreen getMainScreen()
    {
        var screen = Singleton.aEx_GetOrAddGOSingleton("MainScreen");
        return screen.aEx_GetOrAddComponent<SimpleUiScreen>();
    }
    public string resourceTestDataParentDir = "/Editor/UcJobWalk/TestData";
    void OnEnable()
    {
        MainThread.InvokeAsync(
            () =>
            {
                var parentAssetsFolder = IO.getFolderForUserFriendlyInteraction("Assets", false, true);
                // The relative path in resourceTestDataParentDir is appended directly to the
                // Assets folder path, so it must start with a slash.
                FileX dirForTestDataToBeCopied = new FileX(parentAssetsFolder + resourceTestDataParentDir, true);

                var sc = getDummySlideContainer();
                var project = new Project();
                project.name = "Blub blub";
                // Project and container are shared by reference between the CRUD screen and the
                // hud, so the hud sees the same slides.
                getMainScreen().show(
                    new JWSheetCRUDUI(project, sc, (ui, _) => ui.show(new FloorplanManagerHud(project, sc, false, 0)))
                    );
            }
            );
    }

    /// <summary>
    /// create a dummy slide and add floorplanSlide for testing purpose
    /// </summary>
    /// <returns></returns>
    private SlideContainer getDummySlideContainer()
    {
        var dummySlideContainer = new SlideContainer();
        createRandomFloorplanSlide(dummySlideContainer);

        Debug.Log("created floorplanSLide: " + dummySlideContainer.getFloorplanSlides());
        return dummySlideContainer;
    }
    static string floorplanImg = "/1x1.jpg";

    internal void createRandomFloorplanSlide(SlideContainer sc)
    {
        // Indices run from 0 to 49, and each one is passed as a string, e.g. the eighth slide
        // receives "7".
        for (int i = 0; i < 50; i++)
        {
            createRandomSlide(sc, i);
        }

    }

    private void createRandomSlide(SlideContainer sc, int idx)
    {
        /* 1. create a unique slide*/

        var slide = new Slide(sc);
        // The floorplan attributes are set before the slide is added to the container, so it is
        // already configured when the container receives it.
        slide.setDefaultFloorplanSlideAttributes(idx.ToString());
        sc.addSlide(slide);
    }
}
