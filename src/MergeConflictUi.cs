/*
 * Builds a screen listing every merge conflict from the merge manager as a card that shows the
 * local (JobWalk) and online versions, with a button to keep each. Picking a version removes that
 * card from the shared panel. Every card carries a save listener that returns false, and the close
 * button only runs the resolved callback when saveAndCloseScreen succeeds. Cancelling the screen
 * sets the project back to pending merge.
 */
using System;
using System.Collections.Generic;
using CaldaDor.DataModel;
using RenraVo.SimpleUi;
using UnityEngine;
using UnityEngine.UI;

public class MergeConflictUi : UiScreen
{
    MergeManager mergeManager;
    Action onAllMergeConflictsResolved;
    CaldaDor.DataModel.LastEditor lastEditor;
    Project proj;

    public MergeConflictUi(Project proj, MergeManager mergeManager, CaldaDor.DataModel.LastEditor lastEditor, Action onAllMergeConflictsResolved)
    {
        this.mergeManager = mergeManager;
        this.lastEditor = lastEditor;
        this.onAllMergeConflictsResolved = onAllMergeConflictsResolved;
        this.proj = proj;
    }

    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
    {
        GameObject root = f.newDefaultVerticalContainer(target);
        root.aEx_addChild(f.newActionbar(ui, "Merge Conflicts"));

        GameObject card = root.aEx_addChild(f.newVerticalPanel(16, 16));

        card.aEx_addChild(f.newTextWithImage("RenraVo/SimpleUi/Icons/white/info44", "Here are all the conflicts listed, which occured during the merge. Please pick for each conflict if you want to use your JobWalk version or the online version:", padding: 8, spacing: 8));

        List<MergeConflict> mergeConflicts = mergeManager.getAllMergeConflicts();

        foreach (MergeConflict conflict in mergeConflicts)
        {
            GameObject conflictUiBox = f.newVerticalCard(card);
            // The shared panel is passed along so that removing a card stops climbing the
            // hierarchy there.
            fillUiBoxForConflixt(conflict, this.lastEditor, ui, f, conflictUiBox, card);
        }

        card.aEx_addChild(f.newButton("Close Merge UI", delegate (GameObject obj) {
			CyneZo.AnalyticsHelper.TrackScreenEvent("MergeConflictUi","Close Merge UI");
			// If closing fails, a toast asks the user to resolve the conflicts and the resolved
			// callback is not run.
			if (!ui.saveAndCloseScreen())
            {
                SimpleUi.UI.Toast.show("Please resolve all Merge conflicts");
            }
            else
            {
                this.onAllMergeConflictsResolved();
            }
        }));

        // Cancel never runs the resolved callback; it marks the project PendingMerge and returns
        // true.
        target.aEx_GetOrAddComponent<OnCancelListener>().onCancel = delegate () {
            proj.setStatus(HoloStatus.PendingMerge);
            return true;
        };
    }

    /// <summary>
    /// Fills one card for a conflict. The same lastEditor name is shown for every conflict.
    /// </summary>
    static void fillUiBoxForConflixt(MergeConflict conflict, LastEditor lastEditor, SimpleUiScreen ui, SimpleUiFactory f, GameObject uiBox, GameObject parentOfAllUiBoxes)
    {
        uiBox.aEx_addChild(f.newTextCaption(conflict.mergeCaption));
        GameObject panel = uiBox.aEx_addChild(f.newHorizontalPanel());
        panel.aEx_addChild(f.newText("JobWalk version:", 0.3f));
        panel.aEx_addChild(f.newText(conflict.localInfoText, 0.6f));

        GameObject panel2 = uiBox.aEx_addChild(f.newHorizontalPanel());
        panel2.aEx_addChild(f.newText("Online version last edited by <b>" + lastEditor.name + "</b>: ", 0.3f));
        panel2.aEx_addChild(f.newText(conflict.onlineInfoText, 0.6f));

        // Image rows are added only for non-empty URLs, so a card may show zero, one or two
        // images.
        if (!conflict.localImgUrl.isNullOrEmpty())
        {
            uiBox.aEx_addChild(f.newImage(conflict.localImgUrl, "JobWalk version", 200));
        }

        if (!conflict.onlineImgUrl.isNullOrEmpty())
        {
            uiBox.aEx_addChild(f.newImage(conflict.onlineImgUrl, "Online version", 200));
        }

        GameObject panel3 = uiBox.aEx_addChild(f.newHorizontalPanel());
        // Keeping the JobWalk version calls nothing on the conflict and only removes the card.
        panel3.aEx_addChild(f.newButton("Use JobWalk version", delegate (GameObject obj) {
			hideUiBoxAfterMergeConflictResolved(uiBox, parentOfAllUiBoxes);
        }));
        panel3.aEx_addChild(f.newButton("Use ONLINE version", delegate (GameObject obj) {
			// Applies the online version through the conflict's callback when one is set, then
			// removes the card.
			conflict.useOnlineVersion.InvokeIfNotNull();
            hideUiBoxAfterMergeConflictResolved(uiBox, parentOfAllUiBoxes);
        }));

        // A save listener that returns false, attached to every unresolved card.
        uiBox.aEx_GetOrAddComponent<OnSaveListener>().onSave = delegate () {
            return false;
        };
    }

    /// <summary>
    /// Climbs from uiBox until it reaches the direct child of the shared panel and destroys that
    /// child. For example, for a box two levels below the panel, the first call moves to its parent
    /// and the second destroys it. Passing the panel itself logs an error and returns false.
    /// </summary>
    static bool hideUiBoxAfterMergeConflictResolved(GameObject uiBox, GameObject parentOfAllUiBoxes)
    {
        if (parentOfAllUiBoxes == uiBox)
        {
            Log.e("hideUiBoxAfterMergeConflictResolved: parentOfAllUiBoxes == uiBox");
            return false;
        }

        var parent1 = uiBox.aEx_GetParent();

        if (parentOfAllUiBoxes == parent1)
        {
            return uiBox.aEx_destroy();
        }
        else
        {
            return hideUiBoxAfterMergeConflictResolved(parent1, parentOfAllUiBoxes);
        }
    }
}
