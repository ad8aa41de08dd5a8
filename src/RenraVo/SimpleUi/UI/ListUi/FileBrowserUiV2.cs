using System;
using System.Collections.Generic;
using System.Linq;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace RenraVo.SimpleUi.UI.ListUi {
    /// <summary>
    /// <para>
    /// A generic <code>UiScreen</code> for browsing and managing the <code>IFileItem</code>s.
    /// </para>
    /// <para>
    /// This class uses the <code>CrudList</code> internally to present its data to the user.
    /// Thus you can use all features of <code>CrudList</code>s,
    /// including filtering and searching.
    /// </para>
    /// </summary>
    /// <typeparam name="F">a class implementing <code>IFileItem</code> that is used to display the items of the filesystem</typeparam>
    public class FileBrowserUiV2<F> : UiScreen, CrudListEvents<Pair<IFileItem, bool>> where F : IFileItem {
        /// <summary>
        /// The current directory we want to display.
        /// </summary>
        IFileItem currentItem;

        /// <summary>
        /// <para>List of files we want to allow picking.</para>
        ///
        /// <para>If <code>null</code> then no extension will be filtered out.</para>
        /// </summary>
        HashSet<string> allowedExtensions;

        /// <summary>
        /// Callback to invoke if the user now has filled in all requested data and clicks the 'ok' Button.
        /// </summary>
        Func<SimpleUiScreen, IEnumerable<Pair<IFileItem, bool>>, bool> onItemsSelectedListener;

        /// <summary>
        /// Passed on unchanged to every child browser, so multi-select, create and delete stay the
        /// same as the user navigates.
        /// </summary>
        CrudListFactory.CrudListConfig config;

        /// <summary>
        /// For more configuration possibilities use
        /// <see cref="FileBrowserUiV2(F, CrudListFactory.CrudListConfig, HashSet{string}, Func{SimpleUiScreen, IEnumerable{Pair{IFileItem, bool}}, bool})"/>
        /// </summary>
        /// <param name="currentItem">The item you want to browse directly after the <code>FileBrowserUiV2</code> is opened</param>
        /// <param name="allowMultiSelect"><code>true</code> iff the user should be allowed to select multiple inner elements of this file via checkboxes</param>
        /// <param name="allowCreate"><code>true</code> iff the user should be able to create sub items (there will be a + Button)</param>
        /// <param name="allowDelete"><code>true</code> iff the user should be able to delete subfiles (there will be a trash can next to every file entry)</param>
        /// <param name="allowedExtensions">The file extensions that are displayed to the user</param>
        /// <param name="onItemsSelectedListener">if allowMultiSelect was passed as true you will get a list containing all selected items as second argument, otherwise the list will have length 1. As first argument the <code>SimpleUiScreen</code> is given. If your code determines that the file browing has ended you can call <code>ui.closeSelf</code> to close this <code>FileBrowserUiV2</code></param>
        [Obsolete("Use the other constructor instead")]
        public FileBrowserUiV2(F currentItem, bool allowMultiSelect, bool allowCreate, bool allowDelete, HashSet<string> allowedExtensions, Func<SimpleUiScreen, IEnumerable<Pair<IFileItem, bool>>, bool> onItemsSelectedListener) : this(currentItem, new CrudListFactory.CrudListConfig(allowMultiSelect, allowCreate, allowDelete), allowedExtensions, onItemsSelectedListener) {
        }

        /// <summary>
        /// <para>Creates a new <code>FileBrowserUiV2</code>.</para>
        /// </summary>
        /// <param name="currentItem">The item you want to browse directly after the <code>FileBrowserUiV2</code> is opened</param>
        /// <param name="config">The configuration object used to show a <code>CrudList</code> to display the file system.</param>
        /// <param name="allowedExtensions">The file extensions that are displayed to the user. If a folder is encountered it will always be displayed because it can contain these extensions deeper inside its directory tree.</param>
        /// <param name="onItemsSelectedListener">if allowMultiSelect was passed as true you will get a list containing all selected items as second argument, otherwise the list will have length 1. As first argument the <code>SimpleUiScreen</code> is given. If your code determines that the file browing has ended you can call <code>ui.closeSelf</code> to close this <code>FileBrowserUiV2</code></param>
        public FileBrowserUiV2(F currentItem, CrudListFactory.CrudListConfig config, HashSet<string> allowedExtensions, Func<SimpleUiScreen, IEnumerable<Pair<IFileItem, bool>>, bool> onItemsSelectedListener) {
            this.currentItem = currentItem;
            this.allowedExtensions = allowedExtensions;
            this.onItemsSelectedListener = onItemsSelectedListener;
            this.config = config;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            // The child list is built once here; later changes go through FilterableList so the
            // CrudList can refresh itself.
            target.aEx_addChild(CrudListFactory.newCrudList(f, ui, this, currentItem.getAllChildren(), currentItem.getTitle(), config.copyWithoutUi()));
        }

        //we do not need the parameter but we have to provide it because defined in crudlistevents
        public bool onAddRequest(SimpleUiScreen ui, FilterableList<Pair<IFileItem, bool>> l) {
            // Adding is delegated to the current item; FileXitem broadcasts a request and does not
            // create the file itself.
            return currentItem.createNewChild(ui);
        }

        public bool onItemsSelected(SimpleUiScreen ui, IEnumerable<Pair<IFileItem, bool>> selectedItems) {
            if (onItemsSelectedListener != null) {
                return onItemsSelectedListener(ui, selectedItems);
            }
            // With no listener, a selection reports false.
            return false;
        }

        public bool onRemoveRequest(SimpleUiScreen ui, FilterableList<Pair<IFileItem, bool>> allItems, IEnumerable<Pair<IFileItem, bool>> itemsToRemove) {
            return currentItem.removeChildren(ui, allItems, itemsToRemove);
        }

        public bool onSearchFilterRequest(Pair<IFileItem, bool> elem, string searchString) {
            // Runs for every element on each search. The extension filter applies even when the
            // search is empty, so a null search shows every allowed item. Both sides are
            // lower-cased, so "Doc" matches "mydoc".
            return elem.first.isAllowedInFileList(allowedExtensions) && (searchString == null || elem.first.getTitle().ToLower().Contains(searchString.ToLower()));
        }

        public bool onSingleItemClicked(SimpleUiScreen ui, Pair<IFileItem, bool> clickedItem) {
            return onChildClicked(ui, clickedItem, allowedExtensions, onItemsSelectedListener);
        }

        private bool onChildClicked(SimpleUiScreen ui, Pair<IFileItem, bool> clickedItem, HashSet<string> allowedExtensions, Func<SimpleUiScreen, IEnumerable<Pair<IFileItem, bool>>, bool> onItemsSelectedListener) {
            // The clicked item is cast to FileX, so this browser expects FileX-based items such as
            // FileXitem whatever F is.
            FileX fileX = clickedItem.first as FileX;
            if (fileX.isDirectory()) {
                // The child screen always uses FileXitem as its type, whatever F this screen was
                // made with.
                ui.show(new FileBrowserUiV2<FileXitem>(new FileXitem(fileX), config, allowedExtensions, onItemsSelectedListener));
                return true;
            } else {
                // A single click on a file is reported the same way as a multi-selection, as a
                // list of one item.
                List<Pair<IFileItem, bool>> list = new List<Pair<IFileItem, bool>>();
                list.Add(clickedItem);
                if (onItemsSelectedListener != null) {
                    onItemsSelectedListener(ui, list);
                }
                // The listener's result is not used; a file click always returns false.
                return false;
            }
        }
    }

    /// <summary>
    /// An implementation of the <code>IFileItem</code> that is based on <code>FileX</code>.
    /// </summary>
    public class FileXitem : FileX, IFileItem, CrudListItem {
        /// <summary>
        /// The event key that subscribers listen on to handle create requests; renaming it
        /// disconnects them.
        /// </summary>
        public const string KEY_CREATE_FILE_REQUEST = "createNewChild";
        bool isParentDir;

        /// <summary>
        /// For the parent row the item points at the parent folder's path, so opening it moves one
        /// level up.
        /// </summary>
        public FileXitem(FileX f, bool isParentDir = false) : base(isParentDir ? f.parentDir.path : f.path, true) {
            this.isParentDir = isParentDir;
        }

        public bool createNewChild(SimpleUiScreen ui) {
            return EventBus.Broadcast<SimpleUiScreen, FileX>(KEY_CREATE_FILE_REQUEST, ui, this);
        }

        public FilterableList<Pair<IFileItem, bool>> getAllChildren() {
            List<Pair<IFileItem, bool>> childList = getChildren().Map(c => new Pair<IFileItem, bool>(new FileXitem(c), false)).ToList();
            if (parentDir.isNotNullAndExists()) {
                // The parent row goes at index 0 so it stays at the top; like folders, it always
                // passes the extension filter.
                childList.Insert(0, new Pair<IFileItem, bool>(new FileXitem(this, true), false));
            }
            return new FilterableList<Pair<IFileItem, bool>>(childList);
        }

        public string getIconPath() {
            if (isParentDir) {
                return "RenraVo/SimpleUi/Icons/white/ic_folder_up_white";
            } else {
                return isDirectory() ? "RenraVo/SimpleUi/Icons/white/ic_folder_white2" : "RenraVo/SimpleUi/Icons/white/ic_file_white";
            }
        }

        public string getSubtext() {
            // The conditional operator binds looser than the +, so the empty string is joined only
            // to the date branch.
            return isParentDir ? ". . ." : string.Empty + getLastEditedTimeUtc().aEx_toReadableString();
        }

        public string getTitle() {
            return isParentDir ? "Parent Directory" : GetFileNameWithoutExtension();
        }

        public bool isAllowedInFileList(HashSet<string> allowedExtensions) {
            // The extension is lower-cased before the lookup, so the allowed set must hold
            // lower-case entries.
            return isDirectory() || allowedExtensions == null || allowedExtensions.Contains(extension.ToLower());
        }

        public bool removeChildren(SimpleUiScreen ui, FilterableList<Pair<IFileItem, bool>> allItems, IEnumerable<Pair<IFileItem, bool>> itemsToRemove) {
            foreach (Pair<IFileItem, bool> toRemove in itemsToRemove) {
                (toRemove.first as FileX).delete(false);
                // Each Remove starts a refresh, so deleting n items sends n change notifications.
                allItems.Remove(toRemove);
            }
            return true;
        }
    }
}
