using System.Collections.Generic;

namespace CaldaDor.DataModel
{
    /// <summary>
    /// Envelope for the project list call. The list sits two levels deep, at data.data.
    /// </summary>
    [System.Serializable]
    public class HoloProjectListResponse
    {
        public string status;
        public HoloProjectList data;
    }

    [System.Serializable]
    public class HoloProjectList
    {
        public List<Project> data;
        public string status;
    }

    [System.Serializable]
    public class HoloProjectResponse
    {
        public string status;
        public Project data;
    }

    [System.Serializable]
    public class CurrentUserRights
    {
        public List<string> permissions;
        public string userId;
    }

    [System.Serializable]
    public class ProjectUpload : Project
    {
        public List<HoloUpload.ServerAsset> savedAssets;
    }

    [System.Serializable]
    public class LastEditor
    {
        public string userId;
        public string name;
        public string mailAddress;
    }

    [System.Serializable]
    public class ProjectOwner
    {
        public string email;
        public string name;
        public string profileImageUrl;
    }

    /// <summary>
    /// Server project record and list row. The field names must match the JSON keys for
    /// serialization to fill them.
    /// </summary>
    [System.Serializable]
    public class Project : RenraVo.SimpleUi.UI.ListUi.CrudListItem
    {
        /// <summary>
        /// used to trigger event when visible jsons are updated
        /// </summary>
        public const string EVENT_JSON_UPDATED = "Update Project";

        public const string EVENT_UPDATE_STATUS = "Update project status";

        /// <summary>
        /// called when online version of this project was downloaded and finsihed succesfully
        /// </summary>
        internal const string EVENT_PROJECT_SYNCED = "Project synced";

        /// <summary>
        /// This prefix lacks the slash before the bucket name. fixBrokenUrls rewrites it to
        /// validUrlPrefix.
        /// </summary>
        public const string brokenUrlPrefix = "https://storage.googleapis.comholo-files/";
        public const string validUrlPrefix = "https://storage.googleapis.com/holo-files/";

        public string id;
        /// <summary>
        /// timestamp when object was modified on server
        /// </summary>
        public long modifiedAt;
        public long awards;
        [System.Obsolete("Use views variable instead")]
        public long view;
        public long createdAt;
        /// <summary>
        /// it contains an optional text description for the Media Object.
        /// </summary>
        public string description;
        /// <summary>
        /// it contains a thumbnail link
        /// </summary>
        public string thumbnailUrl;
        /// <summary>
        /// Name of project
        /// </summary>
        public string name;

        public bool isDeleted;
        /// <summary>
        /// will always be true for daily/weekly NEW tours
        /// </summary>
        public bool isNew;
        /// <summary>
        /// filesize of a not-yet-sliced-and-zipped Zenterio project
        /// </summary>
        public double totalSize;
        /// <summary>
        /// download link for the project
        /// </summary>
        public string fileUrl;
        /// <summary>
        /// userId of project creator
        /// </summary>
        public string creatorId;
        /// <summary>
        /// To be determined, e.g. "user_role_trial"
        /// </summary>
        public string originalCreatorId;
        /// <summary>
        /// access level of project, e.g. "unlisted"
        /// </summary>
        public string accessLevel;
        /// <summary>
        /// obsolete, use Paid() instead:
        /// 1 = paid project, 0 = unpaid project
        /// </summary>
        [System.Obsolete("use getter instead")]
        public bool paid;
        /// <summary>
        /// "projectZipSize": 558,
        /// </summary>
        [System.Obsolete("use project.totalSize instead")]
        public long projectZipSize;
        /// <summary>
        /// "tags" not sure when or where this is written
        /// </summary>
        public List<string> tags;
        /// <summary>
        /// "views": 0,
        /// </summary>
        public int views;
        /// <summary>
        /// available if user has write permissions
        /// </summary>
        public CurrentUserRights currentUserRights;
        /// <summary>
        /// "featureRoles": [
        ///    "user_role_unknown"
        ///],
        /// </summary>
        public List<string> featureRoles;
        /// <summary>
        /// "creatorRoles": [
        ///    "user_role_real_estate"
        ///],
        /// </summary>
        public List<string> creatorRoles;
        /// <summary>
        /// "projectType": "COLLAB",
        /// </summary>
        public string projectType;
        /// <summary>
        /// 	"lastModifiedInDB": 1582316084261,
        /// </summary>
        public long lastModifiedInDB;
        /// <summary>
        /// "categories": [],
        /// </summary>
        public List<string> categories;
        [System.Obsolete]
        public Dictionary<string, object> authorities;
        public ProjectOwner owner;
        [System.Obsolete]
        public Dictionary<string, object> fileUrlVersions;
        public int sqrftUse;
        public string address;

        /// <summary>
        /// the state the online state of this project is in
        /// </summary>
        public string archivingState;

        public const string ACCESS_LEVEL_PUBLIC = "public";
        public const string ACCESS_LEVEL_UNLISTED = "unlisted";
        public const string ACCESS_LEVEL_PRIVATE = "private";

        public const string PERMISSION_READ = "read";
        public const string PERMISSION_WRITE = "write";
        public const string PERMISSION_OWNER = "*";

        public const string TYPE_COLLAB = "COLLAB";
        public const string TYPE_DEFAULT = "DEFAULT";

        public const string STATE_UNARCHIVED = "UNARCHIVED";
        public const string STATE_ARCHIVED = "ARCHIVED";
        public const string STATE_ARCHIVED_READY_TO_DOWNLOAD = "ARCHIVED_READY_TO_DOWNLOAD";
        public const string STATE_ARCHIVED_DOWNLOADED = "ARCHIVED_DOWNLOADED";


        /// <summary>
        /// default for main project declaration, will be merged into saved content
        /// </summary>
        public const string DEFAULT_FILE_NAME = "projectDescr.json";

        /// <summary>
        /// the version that this project was created from == the last one its in sync with
        /// </summary>
        public const string BASE_VERSION_FILE_NAME = "project_baseVersion.json";

        /// <summary>
        /// can be anything at the moment used for zenterio projects
        /// </summary>
        private string _slideContainerFileName;

        /// <summary>
        /// Meant for logs. It prints the id and name even when either is null.
        /// </summary>
        public override string ToString()
        {
            return id + " (" + name + ")";
        }

        /// <summary>
        /// the name of the project file that should be loaded, 
        /// DEFAULT_FILE_NAME is default
        /// </summary>
        public string projectFileName
        {
            // For a project with a valid id whose folder holds both the default json and
            // slides.json, any custom file name is cleared here. The getter therefore can change
            // state and touch the file system.
            get
            {

                /// workaround for some old project that should NOT have had this variable set..
                if (
                    _slideContainerFileName != null && 
                    hasValidId())
                {
                    // initMissingParentFolders may create folders just by reading this property.
                    var defJsonFile = LoadProjectExtension.getProjectFolder(this)
                                   .getChild(Project.DEFAULT_FILE_NAME, initMissingParentFolders: true);
                    var slidesJson = LoadProjectExtension.getProjectFolder(this).getChild("slides.json", initMissingParentFolders: true);
                    if (defJsonFile.exists && slidesJson.exists)
                    {
                        Log.e("Setting projectFileName from " + _slideContainerFileName + " to null, autofixing this..");
                        _slideContainerFileName = null;
                    }
                }


                return _slideContainerFileName;
            }
            set
            {
                _slideContainerFileName = value;
            }
        }

        [System.Obsolete("Dont use this!", true)]
        public bool isOnlineDetailsAvailable = true;

        /// <summary>
        /// true so far if id is not 0, -1 or null
        /// </summary>
        /// <returns></returns>
        public bool hasValidId()
        {
            if (StringExtensions.isNullOrEmpty(id))
            {
                return false;
            }

            if (id == "-1")
            {
                return false;
            }

            if (id == "0")
            {
                return false;
            }

            return true;
        }


        private bool isLongValue(string id)
        {
            return long.TryParse(id, out var val);
        }
        /// <summary>
        /// Matches exactly 24 hexadecimal characters, the MongoDB ObjectId form.
        /// </summary>
        private bool isBsonObjectId(string id)
        {
            /// https://stackoverflow.com/questions/1010938/regular-expression-for-mongodb-object-ids
            var x = System.Text.RegularExpressions.Regex.IsMatch(id, "^[0-9a-fA-F]{24}$");

            return x;
        }

        /// <summary>
        /// The icon and subtext come from status, so the list row refreshes only when status is
        /// set.
        /// </summary>
        public string getIconPath()
        {
            return getStatusImageString(status);
        }

        public string getSubtext()
        {
            return getStatusText(status);
        }

        public string getTitle()
        {
            return name;
        }

        public HoloStatus status;

        [System.NonSerialized]
        public SlideContainer _jwSlideContainer;

        /// <summary>
        /// TOUR_STATUS_FINISHED and Synced share one text. Unlisted states fall back to asking for
        /// a refresh.
        /// </summary>
        private static string getStatusText(HoloStatus status)
        {
            switch (status)
            {
                case HoloStatus.TOUR_STATUS_INIT: return "Local changes, click to edit or upload";
                case HoloStatus.TOUR_STATUS_COPYING: return "Copying photos to device..";
                case HoloStatus.PENDING_UPLOAD: return "Pending upload...";
                case HoloStatus.TOUR_STATUS_UPLOADING: return "Uploading...";
                case HoloStatus.TOUR_STATUS_FINISHED: return "Synced";
                case HoloStatus.Synced: return "Synced";
                case HoloStatus.HasOnlineChanges:
                    return "This tour has online changes. Click here to sync";
                case HoloStatus.Downloading: return "Downloading...";
                case HoloStatus.UPLOAD_FAILURE:
                    return "Upload failed, click to try again";
                case HoloStatus.IsNotFullyDownloaded:
                    return "Download failed, click to try again";
                case HoloStatus.PendingDownload: return "Pending download...";
                case HoloStatus.Merging: return "Merging local & online version. Please wait...";
                case HoloStatus.PendingMerge: return "Pending merge. Click here to merge";
                default: return "Please click Refresh";
            }
        }

        /// <summary>
        /// Only some states have their own icon. Every other state, including download and merge
        /// states, shows ic_progress1.
        /// </summary>
        public static string getStatusImageString(HoloStatus status)
        {
            switch (status)
            {
                case HoloStatus.TOUR_STATUS_INIT: return "CaldaDor/Icons/yellow/ic_progress1";
                case HoloStatus.TOUR_STATUS_COPYING: return "CaldaDor/Icons/yellow/ic_progress2";
                case HoloStatus.PENDING_UPLOAD: return "CaldaDor/Icons/yellow/ic_progress1";
                case HoloStatus.HasOnlineChanges: return "CaldaDor/Icons/yellow/ic_cloud_download";
                case HoloStatus.TOUR_STATUS_UPLOADING: return "CaldaDor/Icons/yellow/ic_progress3";
                case HoloStatus.TOUR_STATUS_FINISHED: return "CaldaDor/Icons/yellow/ic_progress4";
                case HoloStatus.Synced: return "CaldaDor/Icons/yellow/ic_progress4";
                default: return "CaldaDor/Icons/yellow/ic_progress1";
            }
        }

        /// <summary>
        /// Does nothing for a null or empty fileUrl. Otherwise it changes fileUrl in place only
        /// when the broken prefix occurs.
        /// </summary>
        public void fixBrokenUrls()
        {
            if (fileUrl.isNullOrEmpty())
            {
                return;
            }

            if (fileUrl.Contains(brokenUrlPrefix))
            {
                fileUrl = replaceBrokenUrlPrefix(fileUrl);
            }
        }

        /// <summary>
        /// Replaces every occurrence, not only a leading one. It throws on a null argument.
        /// </summary>
        public static string replaceBrokenUrlPrefix(string brokenUrl)
        {
            return brokenUrl.Replace(brokenUrlPrefix, validUrlPrefix);
        }

        /// <summary>
        /// called when the nth item in a list is reached with given n
        /// </summary>
        public System.Action onItemInListReached;

    }
}
