/*
 * Builds a file-browser screen for one folder. createUi reads the folder's children, keeps
 * directories and any file whose extension passes the optional filter, and wraps each one in a
 * FileItem. It puts a parent-directory entry first when the parent exists, then hands the list to
 * the factory's list UI with a header and an optional footer. FileItemUi renders each row.
 * Clicking a folder or the parent entry shows a fresh FileBrowserUi that carries the same
 * callback, browse mode and filter, and clicking a file calls the pick callback. Each FileItem
 * reaches the icons and settings through a back reference to its screen.
 */
using System.Collections.Generic;
using System.Linq;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.UI.ListUi {
    /**
     * A list ui for browsing files.
     */
    [System.Obsolete("Use FileBrowserUiV2 instead")]
    public class FileBrowserUi : UiScreen {
        Sprite fileIcon;
        Sprite folderIcon;
        Sprite parentIcon;

        /// <summary>
        /// Every child screen copies these four values, so browse mode, filter and callback stay
        /// the same while the user navigates.
        /// </summary>
        FileX folderToDisplay;
        System.Func<FileX, SimpleUiScreen, bool> onItemPicked;
        bool browseFolder;
        HashSet<string> fileTypeFilter;

        /**
         * You can specify a set of file types to make only a subset of the files in the given folder
         * appear in the list itself.
         */
        public FileBrowserUi(FileX folderToDisplay, System.Func<FileX, SimpleUiScreen, bool> onItemPicked, bool browseFolder = false, HashSet<string> fileTypeFilter = null) {
            this.folderToDisplay = folderToDisplay;
            this.onItemPicked = onItemPicked;
            this.browseFolder = browseFolder;
            this.fileTypeFilter = fileTypeFilter;

            // Icons are loaded per instance, so each navigation step loads them again for its new
            // screen.
            folderIcon = IO.loadAsset<Sprite>("RenraVo/SimpleUi/Icons/white/ic_folder_white2");
            parentIcon = IO.loadAsset<Sprite>("RenraVo/SimpleUi/Icons/white/ic_folder_up_white");
            fileIcon = IO.loadAsset<Sprite>("RenraVo/SimpleUi/Icons/white/ic_file_white");
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            List<FileX> unFilteredList = folderToDisplay.getChildren();
            List<FileItem> allFileItemsMinusOptionalParent =
                    filterList(unFilteredList, fileTypeFilter)
                    .ConvertAll(x => new FileItem(this, x));

            // The parent entry is added after filtering, so the filter never drops it, and
            // inserting at index 0 keeps it at the top.
            FileX parentDir = folderToDisplay.parentDir;
            if (parentDir != null && parentDir.exists) {
                allFileItemsMinusOptionalParent.Insert(0, new FileItem(this, parentDir, true));
            }

            GameObject header = f.newActionbar(ui, "Folder '" + folderToDisplay.name + "'", TextAnchor.MiddleLeft);

            GameObject footer = null;
            // In folder-browsing mode a footer holds a right-aligned pick button; otherwise footer
            // stays null and the list is built without one.
            if (browseFolder) {
                footer = f.newHorizontalPanel();
                HorizontalLayoutGroup hlg = footer.GetComponent<HorizontalLayoutGroup>();
                hlg.padding.bottom = 15;

                GameObjectExtensions.aEx_addChild(footer, f.newPlaceholder(0.8f));
                GameObject pickButton = footer.aEx_addChild(f.newButton("Pick this folder",
                    command: (go => {
                        // This passes the displayed folder itself, not a child, so a folder with
                        // no children can still be picked.
                        onItemPicked(this.folderToDisplay, ui);
                    })));
                f.addShadow(pickButton, 1.7f, 1.7f);
            }

            GameObjectExtensions.aEx_addChild(target, f.createListUi<FileItem, FileItemUi>(ui, allFileItemsMinusOptionalParent, header, footer));
        }

        List<FileX> filterList(List<FileX> unfilteredList, HashSet<string> validFileTypes) {
            // A null set disables filtering. Directories always pass so the user can still
            // navigate into them. For the set {"png"}, the children a.png, b.txt and sub/ reduce
            // to a.png and sub/, given that ContainsUsingToLower matches "png".
            if (validFileTypes != null) {
                return unfilteredList
                       .Where(x => x.isDirectory() || validFileTypes.ContainsUsingToLower(x.extension))
                       .ToList();
            } else {
                return unfilteredList;
            }
        }

        public interface FileFilter {
            bool filterOut(FileX fileItem);
        }

        class FileItem {
            FileBrowserUi listUi;

            public bool isPlaceholder = false;
            public int textCaptionSize = 20;
            public FileX file;

            public FileItem(FileBrowserUi listUi, FileX file, bool isPlaceholder = false) {
                this.listUi = listUi;
                this.file = file;
                this.isPlaceholder = isPlaceholder;
            }

            internal Sprite getIcon() {
                // The placeholder check must come first, because the parent is itself a directory
                // and would otherwise get the plain folder icon.
                if (isPlaceholder) {
                    return listUi.parentIcon;
                } else {
                    if (file.isDirectory()) {
                        return listUi.folderIcon;
                    } else {
                        return listUi.fileIcon;
                    }
                }
            }

            internal string getMainText() {
                if (isPlaceholder) {
                    return "...";
                } else {
                    return file.name;
                }
            }

            internal string getSubText() {
                if (isPlaceholder) {
                    return "Parent Directory";
                } else {
                    // The time is the last edit in UTC, reduced to a date in the current culture's
                    // short format.
                    return file.getLastEditedTimeUtc().ToShortDateString();
                }
            }

            internal bool onClick(SimpleUiScreen ui) {
                //item can either be:
                // a) the parent placholder -> clicking it will cause the ui to navigate back to the parent
                if (isPlaceholder) {
                    // The placeholder's file is the parent folder, so opening it as a new screen
                    // moves up one level.
                    return ui.show(new FileBrowserUi(file, listUi.onItemPicked, listUi.browseFolder, listUi.fileTypeFilter));
                }
                // b) a folder -> clicking it will open that folder
                else if (file.isDirectory()) {
                    return ui.show(new FileBrowserUi(file, listUi.onItemPicked, listUi.browseFolder, listUi.fileTypeFilter));
                }
                // c) a file -> clicking it will select it and return as a result of the activity
                else {
                    // The callback's boolean becomes the click result, so the caller decides what
                    // picking a file does.
                    return listUi.onItemPicked(file, ui);
                }
            }
        }

        class FileItemUi : ListUiItem<FileItem> {
            GameObject imageGo;
            GameObject mainTextGo;
            GameObject subTextGo;
            Image image;
            Text mainText;
            Text subText;
            Button button;

            public GameObject setupUi(GameObject obj, SimpleUiScreen ui, SimpleUiFactory f, FileItem fileItem) {
                Sprite icon = fileItem.getIcon();

                // A null obj means a new row must be built. Otherwise obj is a row this FileItemUi
                // built earlier, and its cached components are reused.
                if (obj == null) {
                    obj = f.newHorizontalPanel();

                    imageGo = obj.aEx_addChild(f.newImage(icon, 0.2f));
                    image = imageGo.GetComponent<Image>();

                    mainTextGo = obj.aEx_addChild(f.newTextCaption(fileItem.getMainText(),
                            fileItem.textCaptionSize));

                    // The subtext is a child of the caption object, and its color is then copied
                    // from the caption's Text.
                    subTextGo = mainTextGo.aEx_addChild(f.newText(fileItem.getSubText()));
                    mainText = mainTextGo.GetComponentInChildren<Text>();

                    subText = subTextGo.GetComponent<Text>();
                    subText.color = mainText.color;

                    obj.aEx_GetOrAddComponent<Image>();
                    // RectMask2D clips the row's children to the row's own rectangle.
                    obj.aEx_GetOrAddComponent<RectMask2D>();

                    button = f.setOnClick(obj, (a => {
                        fileItem.onClick(ui);
                    }), true);
                } else {
                    image.sprite = icon;
                    mainText.text = fileItem.getMainText();
                    subText.text = fileItem.getSubText();

                    // Clearing the listeners first means a recycled row calls only the newly bound
                    // item, not every item it has shown before.
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(() => {
                        fileItem.onClick(ui);
                    });
                }

                return obj;
            }
        }
    }
}
