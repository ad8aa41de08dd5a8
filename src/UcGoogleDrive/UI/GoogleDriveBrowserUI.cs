/*
 * Lists one Google Drive folder and lets the user move through the folder tree and pick a file.
 * createUi adds a header and a loading caption, then on the next update asks GoogleDriveClient for
 * the children of "root" when isRoot is set, otherwise of currentFolder. createContentList filters
 * the result, wraps each file in a GoogleDriveItem, puts a parent link first when not at root, and
 * builds a list whose rows are GoogleDriveItemUi. Clicking a folder or the parent link fetches
 * that folder by ID and shows a new browser screen with the same callback and filter; clicking a
 * file calls onImgSelected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace UcGoogleDrive.UI {

	public class GoogleDriveBrowserUI : UiScreen {

		#region GD Item Ui

		private class GoogleDriveItemUi : RenraVo.SimpleUi.UI.ListUi.ListUiItem<GoogleDriveItem> {

			private GameObject imageGo;
			private Image image;
			private GoogleDriveBrowserUI list;
			private GameObject mainTextGo;
			private GameObject subTextGo;
			private Text mainText;
			private Text subText;
			private Button button;

			/// <summary>
			/// With a null obj it builds a new row and caches its image, texts and button in
			/// fields. Otherwise it reuses obj and updates those cached parts in place, so a
			/// recycled call relies on the first branch having run on this instance. The factory
			/// colours are reset on every call.
			/// </summary>
			public GameObject setupUi (GameObject obj, SimpleUiScreen ui, SimpleUiFactory f, GoogleDriveItem item) {
				f.colorBg = white;
				f.colorPrimary = toolbar;
				f.colorContrastToPrimary = white;
				f.colorTextPrimary = blackListColor;
				if (list == null) {
					// Looked up only once, to read textCaptionSize for the caption.
					list = ui.getCurrentUiModifier<GoogleDriveBrowserUI> ();
				}

				Sprite icon = item.getIcon ();
				if (obj == null) {
					obj = f.newHorizontalPanel ();
					imageGo = obj.aEx_addChild (f.newImage (icon, .2f));
					image = imageGo.GetComponent<Image> ();
					mainTextGo = obj.aEx_addChild (f.newTextCaption (item.getMainText (), list.textCaptionSize));
					subTextGo = mainTextGo.aEx_addChild (f.newText (item.getSubText ()));
					mainText = mainTextGo.GetComponentInChildren<Text> ();
					subText = subTextGo.GetComponent<Text> ();
					subText.color = mainText.color;

					// The RectMask2D clips the row's children to the panel's rect.
					obj.aEx_GetOrAddComponent<Image> ();
					obj.aEx_GetOrAddComponent<RectMask2D> ();
					button = f.setOnClick (obj, a => item.onClick (ui));
				} else {
					image.sprite = icon;
					mainText.text = item.getMainText ();
					subText.text = item.getSubText ();
					// Old listeners are removed so a recycled row fires only the click of the item
					// it now shows.
					button.onClick.RemoveAllListeners ();
					button.onClick.AddListener (() => item.onClick (ui));
				}
				return obj;
			}
		}

		/// <summary>
		/// Wraps a Drive file for the list. When isParentFolderLink is set, the model is the
		/// current folder, and a click goes to its first parent instead of opening it.
		/// </summary>
		private class GoogleDriveItem {

			private GoogleDriveBrowserUI gdBrowserListUi;
			public GoogleDrive.File model { get { return _data; } }
			private GoogleDrive.File _data;

			public bool isParentFolderLink { get { return _isParent; } set { _isParent = value; } }
			private bool _isParent;

			public GoogleDriveItem (GoogleDriveBrowserUI dbListUi, GoogleDrive.File data, bool isParent = false) {
				this._data = data;
				this._isParent = isParent;
				this.gdBrowserListUi = dbListUi;

			}

			internal Sprite getIcon () {
				if (_isParent) {
					return gdBrowserListUi.parentIcon;
				}
				if (model.IsFolder) {
					return gdBrowserListUi.folderIcon;
				}
				return gdBrowserListUi.fileIcon;
			}

			internal string getMainText () {
				if (isParentFolderLink) {
					return "...";
				}
				// Keeps only the part after the last path separator, e.g. "a/b.png" gives "b.png".
				return Path.GetFileName (model.Title);
			}

			internal string getSubText () {
				if (isParentFolderLink) {
					return "Parent Directory";
				}
				return model.ModifiedDate.ToShortDateString ();
			}

			public bool onClick (SimpleUiScreen ui) {
				if (isParentFolderLink) {
					// With no parents there is nowhere to go up to, so a toast is shown and the
					// click reports false.
					if (model.Parents == null || model.Parents.Count == 0) {
						SimpleUi.UI.Toast.show ("Parent folder doesn't exist!", 16, 1.5f);
						return false;
					}
					return showSelectedGDFolder (ui, model.Parents [0]);
				}
				if (model.IsFolder) {
					return showSelectedGDFolder (ui, model.ID);
				}
				gdBrowserListUi.onImgSelected (model, ui);
				return true;
			}

			/// <summary>
			/// Returns true at once; the new screen appears only when the lookup calls back. The
			/// new screen counts as root when the fetched folder has no parents.
			/// </summary>
			private bool showSelectedGDFolder (SimpleUiScreen ui, string showFolderId) {
				GoogleDriveClient.instance ().getFileFromId (showFolderId, folder => {
					ui.show (new GoogleDriveBrowserUI (folder, gdBrowserListUi.onImgSelected, folder.Parents.Count == 0 ? true : false, gdBrowserListUi.fileTypeFilter), false);
				});
				return true;
			}
		}

		#endregion
		internal static Color toolbar = ColorUtil.HexToColor ("2e90c3");
		internal static Color white = new Color (1f, 1f, 1f);
		internal static Color blackListColor = ColorUtil.HexToColor ("212121");

		private GoogleDrive.File currentFolder;
		private int textCaptionSize = 20;
		private Action<GoogleDrive.File, SimpleUiScreen> onImgSelected;
		private Sprite fileIcon;
		private Sprite folderIcon;
		private Sprite parentIcon;
		private bool isRoot;
		/// <summary>
		/// Null means no filtering; folders pass whatever it holds.
		/// </summary>
		private HashSet<string> fileTypeFilter;
		private GameObject pleaseWaitGO;

		/// <summary>
		/// isRoot makes createUi load the "root" children instead of currentFolder's and leaves out
		/// the parent link.
		/// </summary>
		public GoogleDriveBrowserUI (GoogleDrive.File currentFolder, Action<GoogleDrive.File, SimpleUiScreen> onImgSelected, bool isRoot = false, HashSet<string> validFileTypeFilter = null) {
			this.currentFolder = currentFolder;
			this.onImgSelected = onImgSelected;
			this.folderIcon = "RenraVo/SimpleUi/Icons/white/ic_folder_white2".loadAsset<Sprite> ();
			this.parentIcon = "RenraVo/SimpleUi/Icons/white/ic_folder_up_white".loadAsset<Sprite> ();
			this.fileIcon = "RenraVo/SimpleUi/Icons/white/ic_file_white".loadAsset<Sprite> ();
			this.isRoot = isRoot;
			this.fileTypeFilter = validFileTypeFilter;
		}

		public void createUi (SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
			GameObject header = f.newActionbar (ui, "Folder '/" + currentFolder.Title + "'", TextAnchor.MiddleLeft);
			GameObject container = f.newDefaultVerticalContainer (target);
			container.aEx_addChild (header);
			container.aEx_addChild (f.newPlaceholder ());
			pleaseWaitGO = f.newTextCaption ("Loading list, please wait...", anchor: TextAnchor.MiddleCenter);
			container.aEx_addChild (pleaseWaitGO);

			// Deferred to the next update so the header and loading caption are in place before
			// the fetch starts.
			target.execOnNextUpdate (() => {
				if (isRoot) {
					Debug.Log ("trying to retrive children from root");
					GoogleDriveClient.instance ().getChildrenListFromID ("root", (List<GoogleDrive.File> allItems) => {
						createContentList (ui, f, target, allItems, header);
					});
				} else {
					GoogleDriveClient.instance ().getItemsList (currentFolder, (List<GoogleDrive.File> allItems) => {
						createContentList (ui, f, target, allItems, header);
					});
				}
			});
		}

		private List<GoogleDrive.File> filterList (List<GoogleDrive.File> unfilteredList, HashSet<string> filterTypes) {
			// With a null list or a null filter, the list is returned unchanged.
			if (unfilteredList != null && filterTypes != null) {
				return unfilteredList.Where (x => x.IsFolder || filterTypes.ContainsUsingToLower (x.FileExtension)).ToList ();
			}
			return unfilteredList;
		}

		private void createContentList (SimpleUiScreen ui, SimpleUiFactory f, GameObject target, List<GoogleDrive.File> allItems, GameObject header) {
			// A null list counts as a failed fetch; at root this also logs out of Google Drive. In
			// either case the screen is cancelled and closed.
			if (target == null || allItems == null) {
				if (allItems == null && isRoot) {
					GoogleDriveClient.instance ().logOutFromGoogleDrive ();
				} 
				ui.cancelAndCloseScreen ();
				return;
			}
			pleaseWaitGO.aEx_SetActive (false);
			List<GoogleDriveItem> fileList = filterList (allItems, fileTypeFilter).ConvertAll (x => new GoogleDriveItem (this, x));
			if (!isRoot) {
				// Index 0 keeps the parent link as the first row; it wraps currentFolder itself.
				fileList.Insert (0, new GoogleDriveItem (this, currentFolder, true));
			}
			target.aEx_addChild (f.createListUi<GoogleDriveItem, GoogleDriveItemUi> (ui, fileList, header));
		}
	}
}
