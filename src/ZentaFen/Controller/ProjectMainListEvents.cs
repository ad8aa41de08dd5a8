/*
 * The interface declares hooks only and has no logic of its own. The header and footer hooks
 * receive the screen, a SimpleUiFactory and the GameObject they are to fill. The enable and
 * disable hooks receive a callback to run once syncing is done. filterAccessToOnlineProjects takes
 * the online projects, each paired with a flag, and returns the list to use in its place.
 */
using System;
using System.Collections.Generic;
using CaldaDor.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace ZentaFen.Controller
{
    // What the app plugs into ProjectMainList: header, footer, item click and list lifecycle.
    public interface ProjectMainListEvents
    {
        bool ConfigureHeader(SimpleUiScreen ui, SimpleUiFactory f, GameObject headerActionBar, bool listIsEmpty);
        bool fillFooterUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject footer, CrudListFactory.CrudListConfig config);
        bool OnProjectListEmpty(SimpleUiScreen ui);
        bool OnEnableMainList(SimpleUiScreen ui, GameObject mainListGO, Action onSyncDone);
        bool OnDisableMainList(GameObject mainListGO, Action onSyncDone);
        List<Pair<Project, bool>> filterAccessToOnlineProjects(List<Pair<Project, bool>> onlineProjects);
        bool forceDownloadAllAssets();
        bool NextScreenToShowOnItemClicked(SimpleUiScreen ui, Project project);
    }
}
