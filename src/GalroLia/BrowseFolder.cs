/*
 * Shows a dialog that lets the user pick a photo folder by hand, for photos already on the device
 * or from another camera. The picked folder and the tour list given at construction go to
 * ManualConnectCamInfoUI.matchAndCopyPhotos, which pairs the photos with the tours.
 */
using System.Collections.Generic;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace GalroLia
{
    class BrowseFolder : UiScreen {
        private List<SlideContainer> tours;
        /// <summary>
        /// Keeps a reference to the caller's list, not a copy, so tours added to it before a folder
        /// is picked are matched too.
        /// </summary>
        public BrowseFolder(List<SlideContainer> tours) {
            this.tours = tours;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            GameObject defaultDialogBox = f.newDefaultDialogBox(target, 8, 16);

            GameObject actionbar = defaultDialogBox.aEx_addChild(f.newActionbar(ui, "Pick a folder"));

            GameObject middleVPanel = defaultDialogBox.aEx_addChild(f.newVerticalPanel(10f, 10));

            middleVPanel.aEx_addChild(f.newTextCaption("If you already copied all photos to your device or you used a different camera than the Theta you can pick the folder manually:", 20, TextAnchor.MiddleCenter));

            GameObject buttonContainer = middleVPanel.aEx_addChild(f.newHorizontalPanel());
            buttonContainer.aEx_addChild(f.newButton("Pick a folder", 1f, (GameObject e) => {
                // The browser opens at the parent of the folder IO returns for "temp", not inside
                // it.
                FileX baseFolder = IO.getFolderForUserFriendlyInteraction("temp", false, true).parentDir;
                ui.show(new FileBrowserUi(baseFolder, onFolderPicked, true));
            }));
        }

        /// <summary>
        /// Called by FileBrowserUi with the chosen folder; the matching and copying happen before
        /// true is returned.
        /// </summary>
        private bool onFolderPicked(FileX photoFolderPath, SimpleUiScreen ui) {
            Debug.Log("folder path: " + photoFolderPath);

            ManualConnectCamInfoUI.matchAndCopyPhotos(tours, photoFolderPath);

            return true;
        }
    }
}
