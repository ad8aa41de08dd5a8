/*
 * Merges every slides.json found under one test-data folder into a single slide container and
 * writes it back as JSON. When the component is enabled, the work is posted through
 * MainThread.InvokeAsync: the containers are gathered, ordered newest first and merged into an
 * empty container using the distMethod setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZentaFen;
using CaldaDor.DataModel;
using CaldaDor.TestScripts;
using GalroLia;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;
using CaldaDor;

public class IxmeFenTimeTravel : MonoBehaviour {

    /// <summary>
    /// Paths are joined to Application.dataPath by plain string concatenation, so each one must
    /// begin with a slash.
    /// </summary>
    public string projectFolder = "/Editor/UcJobWalk/TestData/IxmeFenTimeTravelProjects";
    public string LEVEL_7 = "/level_7";
    public string LEVEL_8 = "/level_8";
    public int expectedProjectsTobeFound = 67;
    string slidesJsonFileName = "slides.json";
    FileX ixmeFenFolder;
    public string outputJson = "slides_lvl7.json";
    public string distMethod = "min";

    private void OnEnable() {

        MainThread.InvokeAsync(() => {
            string assetsFolder = Application.dataPath;
            Debug.Log("assetsFolder: " + assetsFolder);
            ixmeFenFolder = new FileX(assetsFolder + projectFolder + LEVEL_8, true); //LEVEL_8
            Debug.Log("ixmeFenFolder: " + ixmeFenFolder);

            List<SlideContainer> allContainer = new List<SlideContainer>();
            MergeTestsHelper.getAllSlidesJsonInChildren(ixmeFenFolder, allContainer, slidesJsonFileName);

            // Sorting ascending by containerCreationDate and then reversing hands the merge the
            // newest container first.
            allContainer = allContainer.OrderBy(sc => sc.containerCreationDate).ToList();

            allContainer.Reverse();
            SlideContainer result = new SlideContainer();

            MergingHelperExtensions.startMergingProject(result, allContainer, this.distMethod);

            // The output goes into projectFolder itself, one level above level_8, under the name
            // in outputJson.
            FileX timeTravelJson = new FileX(new FileX(assetsFolder + projectFolder, false), outputJson, true);
            IO.saveToJsonFile(result, timeTravelJson);

            Debug.LogError("DONE");

        });

    }

}
