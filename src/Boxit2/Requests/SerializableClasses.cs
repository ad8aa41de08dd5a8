using UnityEngine;
using System;
using System.Collections.Generic;

namespace Boxit2.Requests {
	// Args as passed to https://api.dropboxapi.com/2/files/...

	// we can not use camelCase here!
	public class CreateFolderArg {
		public string path;
	}

	// we can not use camelCase here!
	public class DeleteArg {
		public string path;
	}

	// we can not use camelCase here!
	public class DownloadArg {
		public string path;
	}

	// we can not use camelCase here!
	public class GetCopyReferenceArg {
		public string path;
	}

	// we can not use camelCase here!
	public class GetMetadataArg {
		public string path;
		public bool include_media_info;
		public bool include_deleted;
		public bool include_has_explicit_shared_members;
	}
	// we can not use camelCase here!
	public class GetTemporaryLinkArg {
		public string path;
	}

	// we can not use camelCase here!
	public class RelocationArg {
		public string from_path;
		public string to_path;
	}

	// we can not use camelCase here!
	public class GetListFolderArg {
		public string path;
		public bool recursive;
		public bool include_media_info;
		public bool include_deleted;
		public bool include_has_explicit_shared_members;
	}

	// we can not use camelCase here!
	public class SaveCopyReferenceArg {
		public string copy_reference;
		public string path;
	}

	// we can not use camelCase here!
	public class ThumbnailArg {
		public string path;
		//Optional
		public ThumbnailFormatEnum format;
		public ThumbnailSizeEnum size;
	}

	// we can not use camelCase here!
	public class UploadArg {
		public string path;
		public string mode;
		public bool autorename;

		//Optional
		public string client_modified;
		public bool mute;
	}
}

namespace Boxit2.Responses {
	// we can not use camelCase here!
	public class GetCopyReferenceResult {
		public Metadata metadata;
		public string copy_reference;
		public string expires;
		/// <summary>
		/// JsonUtility cannot emit a ".tag" key, so every "tag" substring is rewritten after
		/// serialization, including any inside names or paths.
		/// </summary>
		public override string ToString() { return JsonUtility.ToJson(this, true).Replace("tag", ".tag"); }
	}

	// we can not use camelCase here!
	public class GetTemporaryLinkResult {
		public Metadata metadata;
		public string link;
		public override string ToString() { return JsonUtility.ToJson(this, true).Replace("tag", ".tag"); }
	}

    [Serializable]
    // we can not use camelCase here!
    public class Metadata {
		/// <summary>
		/// Holds the ".tag" value; isFolder compares it to "folder", so it must be populated under
		/// this name before use.
		/// </summary>
		public string tag;
		public string name;
		public string id;
		public string client_modified;  // the last time the file was modified
		public string server_modified;  // the last time the file was saved, moved or renamed
		public string rev;
		/// <summary>
		/// Declared as int, so sizes above about 2 GB do not fit.
		/// </summary>
		public int size;                // in bytes
		public string path_lower;
		public string path_display;
		public string shared_folder_id;
		public MediaInfo media_info;
		public FileSharingInfo sharing_info;
		public PropertyGroup[] property_groups;
		public bool has_explicit_shared_members;

	    public DateTime ServerLocalTime
	    {
	        get
	        {
	            // Throws if server_modified is null or unparseable; the result's Kind depends on
	            // the string's offset suffix.
	            return DateTime.Parse(server_modified);
	        }
	    }
		public override string ToString() { return JsonUtility.ToJson(this, true).Replace("tag", ".tag"); }
	}


	[Serializable]
// we can not use camelCase here!
	public class MediaInfo {
		public bool pending;
		public MediaMetadata metadata;
	}
	[Serializable]
// we can not use camelCase here!
	public class MediaMetadata {
		public PhotoMetadata photo;
		public VideoMetadata video;
	}
	[Serializable]
// we can not use camelCase here!
	public class PhotoMetadata {
		public Dimensions dimensions;
		public GpsCoordinates location;
		public string time_taken;
	}
	[Serializable]
// we can not use camelCase here!
	public class VideoMetadata {
		public Dimensions dimensions;
		public GpsCoordinates location;
		public string time_taken;
		public UInt64 duration;
	}
	[Serializable]
// we can not use camelCase here!
	public class Dimensions {
		public UInt64 height;
		public UInt64 width;
	}
	[Serializable]
// we can not use camelCase here!
	public class GpsCoordinates {
		public double latitude;
		public double longitude;
	}
	[Serializable]
// we can not use camelCase here!
	public class FileSharingInfo {
		public bool read_only;
		public string parent_shared_folder_id;
		public string modified_by;
	}
	[Serializable]
// we can not use camelCase here!
	public class PropertyGroup {
		public string template_id;
		public PropertyField[] fields;
	}
	[Serializable]
// we can not use camelCase here!
	public class PropertyField {
		public string name;
		public string value;
	}
	[Serializable]
// we can not use camelCase here!
	public class AccountInfo {
		public string account_id;
		public DBName name;
		public string email;
		public bool email_verified;
		public bool disabled;
		public string country;
		public string locale;
		public string referral_link;
		public bool is_paired;
	}
	[Serializable]
// we can not use camelCase here!
	public class DBName {
		public string given_name;
		public string surname;
		public string familiar_name;
		public string display_name;
		public string abbreviated_name;
	}
	[Serializable]
// we can not use camelCase here!
	public class ListFolderResp {
		/// <summary>
		/// Stays null when the response has no entries array, so callers must check before
		/// iterating.
		/// </summary>
		public List<Metadata> entries = null;
		/// <summary>
		/// Only meaningful while has_more is true; further pages are fetched with it.
		/// </summary>
		public string cursor = null;
		public bool has_more = false;
	}

	// we can not use camelCase here!
	public class SaveCopyReferenceResult {
		public Metadata metadata;
		public override string ToString() { return JsonUtility.ToJson(this, true).Replace("tag", ".tag"); }
	}


	// we can not use camelCase here!
	public class Token {
		public string access_token;
		public string account_id;
	}
}


namespace UcDropbox {
	using Boxit2.Responses;
	using CaldaDor;
    using RenraVo.SimpleUi;
    using RenraVo.SimpleUi.UI.ListUi;
	using RenraVo.SimpleUi.Util;
	using UnityEngine;

/// <summary>
/// Folder browser screen; each list item is paired with a selection flag that starts false. Create
/// and delete stay off, so add and remove requests are refused.
/// </summary>
public class DropboxCRUDListV2 : UiScreen, CrudListEvents<Pair<DropboxListItemV2, bool>> {
		private bool allowMultiSelect = true;
		private HashSet<string> fileTypeFilter;
		private bool isCreateAllowed = false; //DEACTIVED BECAUSE NOT IMPLEMENTED
		private bool isDeleteAllowed = false; //DEACTIVED BECAUSE NOT IMPLEMENTED;
        private Func<SimpleUiScreen, IEnumerable<Pair<DropboxListItemV2, bool>>, bool> onDropboxItemsSelected;

		private List<Metadata> contents;
		private Metadata rootFolder;


		private string iconFilePath;
		private string iconFolderPath;
		private string iconfolderUpPath;


        public DropboxCRUDListV2(Metadata rootFolder, List<Metadata> contents, bool allowMultiSelect, string iconfolderUpPath, string iconFolderPath, string iconFilePath, Func<SimpleUiScreen, IEnumerable<Pair<DropboxListItemV2, bool>>, bool> onItemsSelected, HashSet<string> fileTypeFilter = null) {
			this.contents = contents;
			this.onDropboxItemsSelected = onItemsSelected;
			this.fileTypeFilter = fileTypeFilter;
			this.allowMultiSelect = allowMultiSelect;
			this.rootFolder = rootFolder;
			this.iconfolderUpPath = iconfolderUpPath;
			this.iconFolderPath = iconFolderPath;
			this.iconFilePath = iconFilePath;
		}


		/**
		 * This is the callback method that triggers user interface creation. 
		 */
		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
			// Throws if contents is null; the list passed in must always be non-null, even when
			// empty.
			// With a file-type filter, only folders and files of its types are listed.
			List<Pair<DropboxListItemV2, bool>> items = contents.FindAll(x => this.fileTypeFilter == null || x.tag == "folder" || this.fileTypeFilter.ContainsUsingToLower(System.IO.Path.GetExtension(x.name).TrimStart('.'))).ConvertAll(
				x => new Pair<DropboxListItemV2, bool>(new DropboxListItemV2(x, this.iconfolderUpPath, this.iconFolderPath, this.iconFilePath), false));

            // When a folder is shown rather than the root, a back link is inserted first so it
            // always sits at the top of the list.
            if (this.rootFolder != null) {
				items.Insert(0, new Pair<DropboxListItemV2, bool>(new DropboxListItemV2(rootFolder, this.iconfolderUpPath, this.iconFolderPath, this.iconFilePath, true), false));
            }

            // Shows only the current folder's name, not its full path; a null root folder means
            // the top level.
            var title = this.rootFolder == null ? "/" : "/" + this.rootFolder.name;
            var crudConfig = new CrudListFactory.CrudListConfig(this.allowMultiSelect, this.isCreateAllowed, this.isDeleteAllowed);
            // Clearing both footers leaves the screen without the default select footers.
            crudConfig.singleSelectFooter = null;
            crudConfig.multiSelectFooter = null;

            // The created list is added as a child of the target object.
            target.aEx_addChild(
				CrudListFactory.newCrudList<DropboxListItemV2>(
					f, // screen factory
					ui, // the screen into which we pass this element
					this, // method events
					new FilterableList<Pair<DropboxListItemV2, bool>>(items), // list elements
					title,
					crudConfig),
                false,
                false
            );
        }

		public bool onAddRequest(SimpleUiScreen ui, FilterableList<Pair<DropboxListItemV2, bool>> l) {
			return false;
		}

		/// <summary>
		/// Always refuses, matching isDeleteAllowed being false.
		/// </summary>
		public bool onRemoveRequest(SimpleUiScreen ui, FilterableList<Pair<DropboxListItemV2, bool>> l, IEnumerable<Pair<DropboxListItemV2, bool>> itemsToRemove) {
			return false;
		}

		/// <summary>
		/// Without a registered callback the selection is reported as not handled.
		/// </summary>
		public bool onItemsSelected(SimpleUiScreen ui, IEnumerable<Pair<DropboxListItemV2, bool>> selectedItems) {
            if (this.onDropboxItemsSelected != null) {
				return this.onDropboxItemsSelected(ui, selectedItems);
			}
			return false;
		}

		public bool onSingleItemClicked(SimpleUiScreen ui, Pair<DropboxListItemV2, bool> clickedItem) {
			// The back link closes this screen, revealing the previous folder screen underneath
			// instead of loading the parent again.
			if (clickedItem.first.isParentFolderLink) return ui.saveAndCloseScreen();
			else if (clickedItem.first.isFolder()) return showDbFolder(ui, clickedItem.first.metaData);
            else if (!clickedItem.first.isFolder()) {
                var items = new List<Pair<DropboxListItemV2, bool>>();
                items.Add(clickedItem);

                // A single file click is delivered as a one-item selection. Unlike
                // onItemsSelected, this has no null check on the callback.
                return this.onDropboxItemsSelected(ui, items);
            }
            return false;
		}

		/// <summary>
		/// Every item matches any search text, so search filtering has no effect.
		/// </summary>
		public bool onSearchFilterRequest(Pair<DropboxListItemV2, bool> elem, string searchString) {
			return true;
		}



		/// <summary>
		/// Callback for folder selection Dropbox
		/// To put in the callback server response.
		/// </summary>
		private bool showDbFolder(SimpleUiScreen ui, Metadata parentFolder) {
			// Loading is asynchronous; the new screen is pushed only when the folder list arrives,
			// and a failed request shows nothing.
			DropBoxClientV2.GetFolderList(parentFolder, (contents) => {
				ui.show(new DropboxCRUDListV2(parentFolder, contents, this.allowMultiSelect, this.iconfolderUpPath, this.iconFolderPath, this.iconFilePath, this.onDropboxItemsSelected, this.fileTypeFilter), false);
			});
			// Returns true at once, before the folder contents have loaded.
			return true;
		}
	}


	/// <summary>
	/// Dropbox metaData to DropboxListItem Model.
	/// </summary>
	public class DropboxListItemV2 :  CrudListItem {
		
		public Metadata metaData;

		/// <summary>
		/// Marks the synthetic back entry; it carries the current folder's metadata, not the
		/// parent's.
		/// </summary>
		public bool isParentFolderLink = false;

		private string folderIcon;
		private string parentIcon;
		private string fileIcon;

		public DropboxListItemV2(Metadata data, string iconfolderUpPath, string iconFolderPath, string iconFilePath, bool isParent = false) {
			this.metaData = data;
			this.isParentFolderLink = isParent;
			this.parentIcon = iconfolderUpPath;
			this.folderIcon = iconFolderPath;
			this.fileIcon = iconFilePath;
        }

        public string getIconPath() {
            if (this.isParentFolderLink) return this.parentIcon;
            else if  (isFolder()) return this.folderIcon;
            else return this.fileIcon;
        }

        public string getTitle() {
            // The back link uses a fixed label instead of the folder name.
            if (this.isParentFolderLink) return ". . .";
            else return this.metaData.name;
        }

        public string getSubtext() {
			if (this.isParentFolderLink) return "Parent Directory";
			// Shows the raw server timestamp string without formatting; folders may have none.
			return this.metaData.server_modified;
        }

		internal bool isFolder() {
			return this.metaData.tag == "folder";
		}
	}


	/// <summary>
	/// Test to load folder from dropBox with UI.
	/// </summary>
	public class TestDropBoxUI : MonoBehaviour {
		void OnEnable() {
			// Created before listening so browser callback intents have a receiver.
			IntentFilter.instance();
			// Waits for the sign-in redirect that the Authorize call below starts.
			EventBus.AddEventListener<string>(LoginCallbackIntentHandler.instance(true), "OnIntentFilter", (intent) => {
				DropBoxClientV2.handleBrowserCallbackResponseIntent( intent, () => {
					// We are paired now.
					EventBus.RemoveAllEventListeners((LoginCallbackIntentHandler.instance(true)));
					LoginCallbackIntentHandler.instance(true).aEx_destroyGameObject(true);

					// Load root folder metadata.
					DropBoxClientV2.GetFolderList(null, contents => {
					});
				}, (err) => {
					Log.e(err, null);
				});
			});
			// Registered before this call so the callback cannot arrive before the listener
			// exists.
			DropBoxClientV2.getInstance().Authorize(); // this will open the app login menu
		}

		public static SimpleUiScreen getMainScreen() {
			// Reuses the shared "MainScreen" object, creating it and its screen component only on
			// first call.
			GameObject go = Singleton.aEx_GetOrAddGOSingleton("MainScreen");
			return go.aEx_GetOrAddComponent<SimpleUiScreen>();
		}
    }
}
