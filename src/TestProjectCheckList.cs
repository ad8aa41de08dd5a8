/*
 * On enable, builds a fresh list of 50 dummy projects, each paired with false, stamped with the
 * current Unix time and a fixed size, and logs the count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CaldaDor.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;

public class TestProjectCheckList : MonoBehaviour
{
    private List<Pair<Project, bool>> projList;

    public static SimpleUiScreen getMainScreen()
    {
        GameObject scrGO = Singleton.aEx_GetOrAddGOSingleton("MainScreen");
        return scrGO.aEx_GetOrAddComponent<SimpleUiScreen>();
    }

    void OnEnable()
    {
        // The list is replaced on each enable instead of appended to, so the logged count stays 50
        // after re-enabling.
        projList = new List<Pair<Project, bool>>();

        getDummyProject();
        Debug.Log("#proj: " + projList.Count);
    }

    private void getDummyProject()
    {
        for (int i = 0; i < 50; i++)
        {
            Project p = new Project();
            p.name = "dummy_" + i;
            // All 50 projects get about the same timestamp, since it is read on each pass through
            // one quick loop.
            p.modifiedAt = SimpleUiExtensions.toUnixTimestamp(DateTime.Now);
            p.totalSize = 1010;
            projList.Add(new Pair<Project, bool>(p, false));
        }
    }
}
