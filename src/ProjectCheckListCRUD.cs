/*
 * Shows a checkable list of online projects through a CRUD list component in which creating and
 * deleting are off. The constructor wraps each project and its flag into a CheckListItem pair held
 * in a filterable list. createUi builds that list with two footers, or, for an empty list, only an
 * action bar and a message. The single-select footer acts on the first pair whose flag is set.
 * onItemsSelected asks for confirmation in a download dialog and, once the screen closes, hands
 * the chosen projects and the dialog's answer to the selection callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.ListUi;
using CaldaDor.DataModel;
using UnityEngine;
using UnityEngine.UI;

using CyneZo;

public class ProjectCheckListCRUD : UiScreen, CrudListEvents<Pair<CheckListItem, bool>>
{
    public ProjectCheckListCRUD(List<Pair<Project, bool>> projectList, Action<List<Project>, bool> onSelectionDone,
     string ic_item_left,
     string ic_foot_right, string ic_foot_mid, string ic_foot_left)
    {
        this.ic_foot_right = ic_foot_right;
        this.ic_foot_mid = ic_foot_mid;
        this.ic_foot_left = ic_foot_left;

        this.onSelectionDone = onSelectionDone;
        // Each project keeps its incoming flag, and every CheckListItem gets the same ic_item_left
        // icon path.
        this.checkList = new FilterableList<Pair<CheckListItem, bool>>(projectList.ConvertAll(x => new Pair<CheckListItem, bool>(new CheckListItem(x.first, ic_item_left), x.second)));
    }

    /// <summary>
    /// These two fields are never assigned here, so both stay false and the config built in
    /// createUi turns off create and delete.
    /// </summary>
    bool isCreateAllowed;
    bool isDeleteAllowed;
    bool allowMultiSelect = true;
    string ic_foot_right;
    string ic_foot_mid;
    string ic_foot_left;
    FilterableList<Pair<CheckListItem, bool>> checkList;
    Action<List<Project>, bool> onSelectionDone;

    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
    {
        AnalyticsHelper.TrackScreenEvent("ProjectCheckListCRUD", "project list");
        // A list with no pairs shows the message panel instead of the CRUD list.
        if (!checkList.isNullOrEmpty())
        {
            Debug.Log("filterableList count: " + checkList.Count);
            CrudListFactory.CrudListConfig config = new CrudListFactory.CrudListConfig(allowMultiSelect, isCreateAllowed, isDeleteAllowed);
            config.confBtnIcon = ic_foot_right;
            config.confBtnText = "Download";
            setupMultiSelectFooter(f, config);
            setupSingleSelectFooter(f, config, checkList);
            target.aEx_addChild(CrudListFactory.newCrudList<CheckListItem>(f, ui, this, checkList, "Online Projects", config));

        }
        else
        {
            GameObject pan = f.newDefaultVerticalContainer(target);
            pan.aEx_addChild(f.newActionbar(ui, "Online Projects"));
            var overlayText = pan.aEx_addChild(f.newHorizontalPanel(16, 24));
            overlayText.aEx_addChild(f.newTextCaption("Currently there are no online projects that haven't been downloaded to your device", 20));
        }
    }
    void setupMultiSelectFooter(SimpleUiFactory f, CrudListFactory.CrudListConfig config)
    {
        config.multiSelectFooter = f.newHorizontalPanel();
        // Both multi-select buttons come from newDisableIconButtonWithText and get no click
        // handler here.
        config.multiSelectFooter.aEx_addChild(config.newDisableIconButtonWithText(f, ic_foot_left, "View"));
        config.multiSelectFooter.aEx_addChild(config.newDisableIconButtonWithText(f, ic_foot_mid, "Share"));
    }

    void setupSingleSelectFooter(SimpleUiFactory f, CrudListFactory.CrudListConfig config, FilterableList<Pair<CheckListItem, bool>> checkList)
    {
        config.singleSelectFooter = f.newHorizontalPanel();
        config.singleSelectFooter.aEx_addChild(config.newIconButtonWithText(f, this.ic_foot_left, "View",
        a => {
            // Filters on the flag and takes the first match, so with several checked pairs only
            // the first in list order is used.
            Pair<CheckListItem, bool> item = checkList.Filter(e => e.second).First();
            ShareHelper.openUrl(item.first.project.getShareUrlForHolo(), false);
        }));
        config.singleSelectFooter.aEx_addChild(config.newIconButtonWithText(f, ic_foot_mid, "Share",
		a => {
			Pair<CheckListItem, bool> item = checkList.Filter(e => e.second).First();
			ShareHelper.shareUrl(item.first.project.getShareUrlForHolo());
		}));
    }

    public bool onAddRequest(SimpleUiScreen ui, FilterableList<Pair<CheckListItem, bool>> l)
    {
        // Add, remove and single-click requests all answer false and change nothing.
        return false;
    }

    public bool onItemsSelected(SimpleUiScreen ui, IEnumerable<Pair<CheckListItem, bool>> selectedItems)
    {
        int totalSize = 0;
        // The cast binds before the division, so each size is truncated to int and then divided by
        // 1000 with integer division: a size of 2500 adds 2, and one of 999 adds 0.
        selectedItems.ForEach(p => totalSize += (int)p.first.project.totalSize / 1000);
        if (totalSize == 0)
        {
            totalSize = 1;
        }
        string message = "Start download of " + selectedItems.Count() + " project(s)";
        // The dialog callback receives whether only layouts are to be downloaded, and nothing
        // reaches onSelectionDone unless saveAndCloseScreen returns true.
        SyncProjectHelper.ShowDownloadWarningDialogBox(message, downloadLayoutOnly =>
        {
            if (ui.saveAndCloseScreen())
            {
                var proj = selectedItems.Map(i => i.first.project).ToList();
                onSelectionDone.InvokeIfNotNull(proj, downloadLayoutOnly);
            }
        });
        // Returns true at once, before the dialog is answered.
        return true;
    }

    public bool onRemoveRequest(SimpleUiScreen ui, FilterableList<Pair<CheckListItem, bool>> l, IEnumerable<Pair<CheckListItem, bool>> itemsToRemove)
    {
        return false;
    }

    public bool onSearchFilterRequest(Pair<CheckListItem, bool> elem, string searchString)
    {
        // A null search string matches every item.
        if(searchString == null)
        {
            return true;
        }
        // Only the project name is lowered; the search string is compared exactly as passed in.
        return elem.first.project.name.ToLower().Contains(searchString);
    }

    public bool onSingleItemClicked(SimpleUiScreen ui, Pair<CheckListItem, bool> clickedItem)
    {
        return false;
    }
}
