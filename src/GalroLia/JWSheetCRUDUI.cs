/*
 * Lists a slide container's floorplan slides as a filterable, multi-select CRUD list and hands the
 * user's picks to a callback supplied by the caller. The constructor wraps each floorplan slide in
 * a SheetCheckListItem paired with false and stores the callback. createUi then builds the list
 * with create and delete enabled, and the list calls back into the CrudListEvents methods. Adding
 * hands off to ChooseFloorplanUI, removing detaches each chosen slide, and searching compares
 * titles case-insensitively. MultipleSheetsUI instead opens a file browser and adds each chosen
 * file as an extra sheet before showing FloorplanManagerHud.
 */
using System;
using System.Collections.Generic;
using GalroLia.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI.ListUi;

namespace GalroLia {
    using UnityEngine.UI;
    using UnityEngine;
    using ZentaFen;
    using CaldaDor.DataModel;

    public class JWSheetCRUDUI : UiScreen, CrudListEvents<Pair<SheetCheckListItem, bool>> {

        /// <summary>
        /// These three flags are fixed at true and go into the list config in createUi, turning on
        /// multi-select, create and delete.
        /// </summary>
        private bool allowMultiSelect = true;
        private bool isCreateAllowed = true;
        private bool isDeleteAllowed = true;
        /// <summary>
        /// The caller's callback, kept from the constructor; onItemsSelected returns false when it
        /// is null, otherwise whatever the callback returns.
        /// </summary>
        Func<SimpleUiScreen, IEnumerable<Pair<SheetCheckListItem, bool>>, bool> onSelectionDone;

        FilterableList<Pair<SheetCheckListItem, bool>> sheets;
        SlideContainer slideContainer;
        Project project;

        public JWSheetCRUDUI(Project project, SlideContainer slideContainer, Func<SimpleUiScreen, IEnumerable<Pair<SheetCheckListItem, bool>>, bool> onItemsSelected) {
            this.project = project;
            this.slideContainer = slideContainer;

            var slides = slideContainer.getFloorplanSlides();
            // Every slide gets the same icon path and starts paired with false.
            sheets = new FilterableList<Pair<SheetCheckListItem, bool>>(
                slides.ConvertAll<Pair<SheetCheckListItem, bool>>(
                    x => new Pair<SheetCheckListItem, bool>(
                        new SheetCheckListItem(x, "RenraVo/SimpleUi/Icons/white/toolbar/download11"), false
                        )
                    )
                );
            onSelectionDone = onItemsSelected;
        }

        #region implemented CrudListEvents
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            var listConfig = new CrudListFactory.CrudListConfig(allowMultiSelect, isCreateAllowed, isDeleteAllowed);
            var listUiFactory = CrudListFactory.newCrudList(f, ui, this, sheets, "Available Sheets", listConfig);
            target.aEx_addChild(listUiFactory);
        }

        public bool onAddRequest(SimpleUiScreen ui, FilterableList<Pair<SheetCheckListItem, bool>> l) {
            // The current screen is saved and closed before ChooseFloorplanUI is shown, and true
            // reports the add request as handled.
            ui.saveAndCloseScreen();
            ui.show(new ChooseFloorplanUI(project, slideContainer));
            return true;
        }

        public bool onItemsSelected(SimpleUiScreen ui, IEnumerable<Pair<SheetCheckListItem, bool>> selectedItems) {
            return onSelectionDone == null ? false : onSelectionDone(ui, selectedItems);
        }

        public bool onRemoveRequest(SimpleUiScreen ui, FilterableList<Pair<SheetCheckListItem, bool>> l, IEnumerable<Pair<SheetCheckListItem, bool>> itemsToRemove) {
            // Each selected item's slide is detached through removeSlideFromHolo; the list l
            // itself is not changed here, and true is returned.
            itemsToRemove.aEx_ForEach(item => item.first.rootSlide.removeSlideFromHolo());
            return true;
        }

        public bool onSearchFilterRequest(Pair<SheetCheckListItem, bool> elem, string searchString) {
            var title = elem.first.rootSlide.slideName;
            // An item passes when its title or the search string is null or empty; otherwise the
            // whole lower-cased title must equal the lower-cased search, so "Level 1" matches
            // "level 1" but not "level".
            return title.isNullOrEmpty() || searchString.isNullOrEmpty() ? true : title.ToLower().Equals(searchString.ToLower());
        }

        public bool onSingleItemClicked(SimpleUiScreen ui, Pair<SheetCheckListItem, bool> clickedItem) {
            // A single click is accepted with no further action.
            return true;
        }
        #endregion implemented CrudListEvents
    }

    public class SheetCheckListItem : CrudListItem {

        public string icon;
        public Slide rootSlide;

        public SheetCheckListItem(Slide rootSlide, string icon) {
            this.rootSlide = rootSlide;
            this.icon = icon;
        }

        public string getTitle() {
            return rootSlide.slideName;
        }

        public string getIconPath() {
            return icon;
        }

        public string getSubtext() {
            return rootSlide.slideDescription;
        }
    }

    /// <summary>
    /// Shows a file browser rather than a slide list; a null container is only logged, not
    /// rejected.
    /// </summary>
    [Obsolete("Not used at the moment, the ChooseFloorplanUI.cs allows selecting multiple sheets as well so this one here is not used anymore")]
    public class MultipleSheetsUI : UiScreen {
        Func<SimpleUiScreen, IEnumerable<Pair<IFileItem, bool>>, bool> onItemsSelectedListener;
        Project project;
        SlideContainer slideContainer;

        public MultipleSheetsUI(Project project, SlideContainer slideContainer) {
            this.project = project;
            this.slideContainer = slideContainer;

            if(slideContainer == null) {
                Log.e("the passed slideContainer was null");
            }
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {

            var listConfig = new CrudListFactory.CrudListConfig(
                allowMultiSelect: true,
                allowCreate: false,
                allowDelete: false);
            // Each item's icon is tinted with JWConstants.yellow whenever the list updates that
            // item's UI.
            listConfig.onUiForItemUpdated = (i, name, descr, uiIcon) => {
                uiIcon.color = JWConstants.yellow;
            }; // highlight the icon in yellow color

            // Browsing starts at the parent of the "temp" user-facing folder, and files are
            // filtered by the floorplan valid type.
            var uppermostTempDirForUserFriendlyInteraction = IO.getFolderForUserFriendlyInteraction("temp", false).parentDir;
            ui.show(
                new FileBrowserUiV2<FileXitem>(
                    new FileXitem(uppermostTempDirForUserFriendlyInteraction, false),
                    listConfig,
                    JWConstants.jobWalkFloorplanValidType,
                    (sui, selectedItems) => {

                        selectedItems.aEx_ForEach(fp => {
                            // Each selected item is cast to FileX, so the browser must yield FileX
                            // instances; the file name without extension becomes the sheet name.
                            var fileX = (FileX)fp.first;
                            TourManager.addAdditionalSheet(fileX, project, slideContainer, fileX.GetFileNameWithoutExtension());
                        });

                        // The browser screen is closed before FloorplanManagerHud is shown, and
                        // the result of showing it becomes the selection callback's return value.
                        sui.saveAndCloseScreen();
                        return ui.show(new FloorplanManagerHud(project, slideContainer));
                    }
                )
            );
        }
    }
}
