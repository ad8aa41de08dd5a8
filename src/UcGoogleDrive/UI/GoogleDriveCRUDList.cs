/*
 * A Unity screen that shows one Google Drive folder as a list, so the user can browse folders and
 * pick files. The constructor takes the folder's already fetched children. createUi filters them
 * by extension, adds a parent-folder row when the folder is not root, and builds the list.
 * Clicking a folder or the parent row fetches that folder and its children through
 * GoogleDriveClient, then shows a new screen of this class. A tapped file or a multi-selection
 * goes to the caller's callback. GDriveListItem supplies each row's icon, title and subtext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GoogleDrive;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace UcGoogleDrive.UI
{
	public class GoogleDriveCRUDList : UiScreen, CrudListEvents<Pair<GDriveListItem, bool>>
	{
		bool allowMultiSelect = true; //default, changes with ctor value

		GoogleDrive.File currentFolder;
		bool isCreateAllowed;
		bool isDeleteAllowed;
		Func<SimpleUiScreen, IEnumerable<Pair<GDriveListItem, bool>>, bool> onGDItemsSelected;
		HashSet<String> validFileTypeFilter;
		private List<GoogleDrive.File> allItems;

		public GoogleDriveCRUDList(List<GoogleDrive.File> allItems, GoogleDrive.File currentFolder, bool allowMultiSelect, Func<SimpleUiScreen, IEnumerable<Pair<GDriveListItem, bool>>, bool> onItemsSelected, HashSet<String> validFileTypeFilter = null)
		{
			this.currentFolder = currentFolder;
			this.allItems = allItems;
			this.onGDItemsSelected = onItemsSelected;
			this.validFileTypeFilter = validFileTypeFilter;
			this.allowMultiSelect = allowMultiSelect;
		}

		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
		{
			createContentList(ui, f, target, allItems);
		}

		private void createContentList(SimpleUiScreen ui, SimpleUiFactory f, GameObject target, List<GoogleDrive.File> allItems)
		{
			// With a null item list at the root folder, the code logs out of Google Drive before
			// closing. Any other null target or null list just cancels and closes the screen.
			if (target == null || allItems == null)
			{
				if (allItems == null && currentFolder.isRoot())
				{
					GoogleDriveClient.instance().logOutFromGoogleDrive();
				}
				ui.cancelAndCloseScreen();
				return;
			}

			//build list elements for display
			var displayItems = filterList(allItems, validFileTypeFilter);
			// A folder counts as root when it has no parents. The ".." row wraps the current
			// folder itself, so onSingleItemClicked can read its first parent as the folder to go
			// to.
			if (!currentFolder.isRoot())
			{
				//add a '..' to go one folder up
				displayItems.Insert(0, new Pair<GDriveListItem, bool>(new GDriveListItem(currentFolder, true), false));
			}

			FilterableList<Pair<GDriveListItem, bool>> page = new FilterableList<Pair<GDriveListItem, bool>>(displayItems);

			CrudListFactory.CrudListConfig cfg = new CrudListFactory.CrudListConfig(allowMultiSelect, isCreateAllowed, isDeleteAllowed);

			cfg.singleSelectFooter = null; // default footer has a text box we don't want :S
			cfg.multiSelectFooter = null; // ya these are not the flags you would expect

			// The header reads "Folder '/'" at root and otherwise uses the current folder's title.
			target.aEx_addChild(CrudListFactory.newCrudList(f, ui, this, page, "Folder '" + (currentFolder.isRoot() ? "/" : currentFolder.Title) + "'", cfg), false, false);
		}

		/// <summary>
		/// Builds a centred, wrapping text line for an empty folder.
		/// </summary>
		static GameObject getEmptyListText(SimpleUiFactory f)
		{
			GameObject obj = f.newText("There are no items to show in this folder", 1f);
			Text text = obj.GetComponent<Text>();
			text.alignment = TextAnchor.MiddleCenter;
			text.horizontalOverflow = HorizontalWrapMode.Wrap;
			return obj;
		}

		private static Converter<GoogleDrive.File, Pair<GDriveListItem, bool>> onlyHoloModelsConverter = x => new Pair<GDriveListItem, bool>(new GDriveListItem(x, x.isRoot()), false);

		private static Converter<GoogleDrive.File, Pair<GDriveListItem, bool>> allGDItemsInSelectedFolderConverter = x => new Pair<GDriveListItem, bool>(new GDriveListItem(x, x.isRoot()), false);

		/// <summary>
		/// Folders always pass the filter, and files pass only when their FileExtension is in the
		/// set. If nothing passes, or the set is null, the whole list is shown. For example, with
		/// the set {obj}, a folder holding a.obj and b.png shows only a.obj. With the set {fbx},
		/// the same folder shows both files.
		/// </summary>
		private List<Pair<GDriveListItem, bool>> filterList(List<GoogleDrive.File> unfilteredList, HashSet<string> validFileTypes)
		{
			if (unfilteredList.isNullOrEmpty())
			{
				return new List<Pair<GDriveListItem, bool>>();
			}
			else
			{
				if (validFileTypes != null)
				{
					var res = from x in unfilteredList
							  where x.IsFolder || validFileTypes.Contains(x.FileExtension)
							  select x;

					if (res != null && res.Count() > 0)
					{
						return res.ToList().ConvertAll(onlyHoloModelsConverter);
					}
				}

				return unfilteredList.ConvertAll(allGDItemsInSelectedFolderConverter);
			}
		}

		public bool onAddRequest(SimpleUiScreen ui, FilterableList<Pair<GDriveListItem, bool>> l)
		{
			return false;
		}

		public bool onItemsSelected(SimpleUiScreen ui, IEnumerable<Pair<GDriveListItem, bool>> selectedItems)
		{
			if (onGDItemsSelected != null)
			{
				onGDItemsSelected.Invoke(ui, selectedItems);
			}

			//returns false to NOT close the menu here and now. The Func invoked above needs to do that
			//In this way we can run an async operation then close the screen when the async operation is done
			return false;
		}

		public bool onRemoveRequest(SimpleUiScreen ui, FilterableList<Pair<GDriveListItem, bool>> l, IEnumerable<Pair<GDriveListItem, bool>> itemsToRemove)
		{
			return false;
		}

		public bool onSearchFilterRequest(Pair<GDriveListItem, bool> elem, string searchString)
		{
			if (searchString.isNullOrEmpty())
			{
				//when no search active, don't filter
				return true;
			}

			// Matches a case-insensitive substring of the displayed title, so the parent row
			// matches only searches found in "...".
			return elem.first.getTitle().ToLower().Contains(searchString.ToLower());
		}

		public bool onSingleItemClicked(SimpleUiScreen ui, Pair<GDriveListItem, bool> clickedItem)
		{
			if (clickedItem.first.isParentFolderLink)
			{
				// Only the first parent is followed when going up a level.
				return showSelectedGDFolder(ui, clickedItem.first.model.Parents[0]);
			}
			else if (clickedItem.first.model.IsFolder)
			{
				return showSelectedGDFolder(ui, clickedItem.first.model.ID);
			}
			else
			{
				//a tapped file goes on as a one-item selection, as in the Dropbox list
				return onItemsSelected(ui, new List<Pair<GDriveListItem, bool>> { clickedItem });
			}
		}

		/// <summary>
		/// Makes two chained requests: first the folder's metadata, then its children. The result
		/// is true at once, before either request answers. The new screen gets this screen's
		/// onItemsSelected as its callback, so selections in nested folders pass back through each
		/// earlier screen to the caller's function.
		/// </summary>
		private bool showSelectedGDFolder(SimpleUiScreen ui, string showFolderId)
		{
			GoogleDriveClient.instance().getFileFromId(showFolderId,
				delegate (GoogleDrive.File folder)
				{
					GoogleDriveClient.instance().getChildrenListFromID(showFolderId, delegate (List<GoogleDrive.File> allItems)
					{
						ui.show(new GoogleDriveCRUDList(allItems, folder, this.allowMultiSelect, this.onItemsSelected, this.validFileTypeFilter));
					});
				});

			//the callback above shows the new folder and if it fails, no changes needed
			return true;
		}
	}

	internal static class GDriveExtensions
	{
		public static bool isRoot(this GoogleDrive.File gdriveFile)
		{
			return gdriveFile.Parents.isNullOrEmpty();
		}
	}

	public class GDriveListItem : CrudListItem
	{
		public GoogleDrive.File model;
		public bool isParentFolderLink;

		public GDriveListItem(GoogleDrive.File gdriveFile, bool isParent)
		{
			model = gdriveFile;
			this.isParentFolderLink = isParent;
		}

		string folderIcon = "CaldaDor/Icons/yellow/ic_folder";
		string parentIcon = "CaldaDor/Icons/yellow/ic_folder_up";
		string fileIcon = "CaldaDor/Icons/yellow/ic_file";

		/// <summary>
		/// The parent-link check comes first, so the ".." row gets the up icon even though its
		/// model is a folder.
		/// </summary>
		public string getIconPath()
		{
			if (isParentFolderLink)
			{
				return parentIcon;
			}

			if (model.IsFolder)
			{
				return folderIcon;
			}
			else
			{
				return fileIcon;
			}
		}

		public string getSubtext()
		{
			if (isParentFolderLink)
			{
				return "Parent Directory";
			}
			else
			{
				// The date format follows the current culture's short date pattern.
				return model.ModifiedDate.ToShortDateString();
			}
		}

		public string getTitle()
		{
			if (isParentFolderLink)
			{
				return "...";
			}
			else
			{
				// Removes any path prefix from the title. For example, "models/a.obj" becomes
				// "a.obj".
				return System.IO.Path.GetFileName(model.Title);
			}
		}
	}
}
