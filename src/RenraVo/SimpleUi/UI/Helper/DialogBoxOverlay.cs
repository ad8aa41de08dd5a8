/*
 * Shows one dialog box at a time on a shared, named object, filled by the caller and topped with
 * up to two buttons. On the main thread, showOverlay builds it at once and returns an action that
 * closes it. From any other thread it queues the work and returns null, so those callers get no
 * close handle. An optional world object makes the box follow it and fade in.
 */
using System;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI;
using UnityEngine;
using RenraVo.SimpleUi.Controls;

namespace RenraVo.SimpleUi.UI.Helper
{
    public class DialogBoxOverlay
    {
        public static Action showOverlay(Action<SimpleUiScreen, SimpleUiFactory, GameObject> fillOverlay,
          string actionBtnText = null, Action action = null,
          string secBtnText = "Cancel", Action secAction = null, int sortOrder = 2, GameObject goToAttachTo = null, int btnCount = 2)
        {
            // With one button only the action button is shown.
            if (btnCount < 2) secBtnText = null;
            if(MainThread.isMainThread)
            {
                return showOverlayOnMainThread(fillOverlay, 
                actionBtnText, action,
                secBtnText, secAction, sortOrder, goToAttachTo);
            } 

            MainThread.InvokeAsync(() =>
            {
                showOverlayOnMainThread(fillOverlay,
                 actionBtnText, action,
                 secBtnText, secAction, sortOrder, goToAttachTo);
            });
            // Null here means the dialog is not built yet, so it must be closed by its buttons or
            // from inside fillOverlay.
            return null;

        }

        private static Action showOverlayOnMainThread(Action<SimpleUiScreen, SimpleUiFactory, GameObject> fillOverlay,
           string primaryActionText, Action onPrimaryActionCallback,
           string cancelText = "Cancel", Action onCancelCallback = null, int sortOrder = 2, GameObject goToAttachUiTo = null)
        {
            //Close old instances of this dialog box ui
            var goName = "DialogBoxOverlay";
            // Destroying the previous object before fetching a new one makes a second call replace
            // an open dialog instead of stacking on it.
            Singleton.aEx_GetGOSingleton(goName).aEx_destroy(false);
            GameObject go = Singleton.aEx_GetOrAddGOSingleton(goName);
            if (goToAttachUiTo!=null)
            {
                // Removing the old placer first makes the fresh one follow only the new target.
                go.aEx_RemoveComponent<WorldSpaceUiPlacer>(false);
                go.aEx_GetOrAddComponent<WorldSpaceUiPlacer>().targetToFollow = goToAttachUiTo;
            }
            var uiScreen = go.aEx_GetOrAddComponent<SimpleUiScreen>();
            uiScreen.setEnabled(true);

            uiScreen.show((SimpleUiScreen ui, SimpleUiFactory f, GameObject target) =>
            {
                //Block input to the rest of the app
                target.GetComponent<CanvasGroup>().blocksRaycasts = true;
                target.GetComponent<Canvas>().sortingOrder = sortOrder;
                var contentCon = f.newDefaultDialogBox(target);
                if (goToAttachUiTo != null)
                {
                    target.GetComponent<UnityEngine.UI.Image>().aEx_RemoveFromParent(false);
                }
                fillOverlay(ui, f, contentCon);
                // Both texts give an OK/Cancel pair, and only a primary text gives a single close
                // button that runs the primary callback. A null primary text adds no buttons,
                // leaving closing to fillOverlay or the returned action.
                if (primaryActionText != null && cancelText !=null)
                {
                    // Example: actionBtnText "Save" with btnCount 1 nulls the secondary text, so a
                    // single Save close button runs action. With btnCount 2 both labels are
                    // upper-cased into SAVE and CANCEL, while the single button keeps its casing.
                    contentCon.aEx_addChild(f.newCancelOkButtonsV2(ui, primaryActionText.ToUpper(), onPrimaryActionCallback, cancelText.ToUpper(), onCancelCallback));
                }
                else if (primaryActionText != null)
                {
                    contentCon.aEx_addChild(f.newCloseButton(ui, primaryActionText, onPrimaryActionCallback));
                }

            });

            //Fade in the ui
            if (goToAttachUiTo != null)
            {
                uiScreen.getCurrentUi().aEx_GetOrAddComponent<FadeInViaAlpha>();
            }
            return () => { uiScreen.saveAndCloseScreen(); }; ;

        }

    }
}
