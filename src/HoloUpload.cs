using System;
using System.Collections.Generic;
using System.Linq;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

/// <summary>
/// Container for upload message types. The nested class names are referenced from other files, for
/// example ProjectUpload.savedAssets.
/// </summary>
public class HoloUpload
{
    /// <summary>
    /// holds necessary info that is returned from the server after a file is uploaded on the machine i.e. the image id, the blob key, etc
    /// </summary>
    [System.Serializable]
    public class GenerateUploadURLResponse
    {
        public string status;
        public GenerateUploadURLResponseData data;
    }

    /// <summary>
    /// holds an upload url for the media to be uploaded by the client
    /// </summary>
    [System.Serializable]
    public class GenerateUploadURLResponseData
    {
        public string uploadUrl;
        public string method;
        public string type;
    }

    /// <summary>
    /// holds necessary info that is returned from the server after a file is uploaded on the machine i.e. the image id, the blob key, etc
    /// </summary>
    [System.Serializable]
    public class UploadFileResponse
    {
        public string status;
        public string error_v2;
        public ServerAsset data;
    }


    /// <summary>
    /// Asset as stored by the server after upload. type holds one of the TYPE_ constants below.
    /// </summary>
    [Serializable]
    public class ServerAsset
    {
        public const string TYPE_SLICED_SPHERE_V3_SLICE = "TYPE_SLICED_SPHERE_V3_SLICE";

        public const string TYPE_THUMBNAIL = "Thumbnail";

        public const string TYPE_FLOORPLAN = "Floorplan";

        /// <summary>
        /// total size in bytes
        /// </summary>
        public long fileSize;
        /// <summary>
        /// url used to make the upload by holoclient app
        /// </summary>
        public string uploadUrl;
        /// <summary>
        /// only servers know about this keys and i think they save and use the blobkeys to identify the files in the blobstore
        /// </summary>
        public string blobKey;
        public string md5hash;
        /// <summary>
        /// Marked obsolete with error=true, so any code that uses it fails to compile. It stays
        /// only for the JSON shape.
        /// </summary>
        [Obsolete("use only md5hash", true)]
        public string md5hash64;
        public string type;
    }

    /// <summary>
    /// essentially the same as the GenerateUploadURLResponse
    /// </summary>
    [Serializable]
    public class SignedURLResponse
    {
        public string status;
        public string error;
        public SignedURLResponseData data;
    }
    /// <summary>
    /// essentially the same as the GenerateUploadURLResponseData
    /// </summary>
    [Serializable]
    public class SignedURLResponseData
    {
        /// <summary>
        /// The method and content type the client sends with a signed upload.
        /// </summary>
        public const  string PUT_METHOD = "PUT";
        public const string TYPE_APP_OCTETSREAM = "application/octet-stream";

        public string uploadUrl;
        public string method;
        public string type;
    }
}

/// <summary>
/// holds all the messages that has been send through the network
/// Json Objects need to match the names used here 
/// </summary>
[Serializable]
public class HoloResponse
{
    public const string STATUS_SUCCESS = "success";
    public const string STATUS_ERROR = "error";
    /// <summary>
    /// used to determin if merging must be done due to conflicts or if it can be done easily
    /// </summary>
    public const string STATUS_MERGE_NEEDED = "mergeError";
    public const string STATUS_ERR_NOT_ENOUGH_CREDITS = "not_enough_credits_error";
    public const string STATUS_ERR_NOT_ENOUGH_SQFT = "not_enough_sqrft_error";
    public const string STATUS_ERR_NO_PLAN = "no_meet_plan_was_found"; 
    public const string STATUS_ERR_NOT_FOUND = "not_found_error";
    public const string STATUS_ERR_NO_WRITE_PERMISSIONS = "no_write_permissions";
    public const string STATUS_ERR_NO_READ_PERMISSIONS = "no_read_permissions";

    public const string STATUS_WARNING = "warning";

    /// <summary>
    /// Compared against code, not status.
    /// </summary>
    public const string CODE_MERGE_REJECTED = "projectMergeRejected";
    public string status;
    /// <summary>
    /// [Obsolete] use instead error_v2
    /// </summary>
    public string error;
    /// <summary>
    /// more fine grained updated error type
    /// </summary>
    public string error_v2;
    public string message;
    public CaldaDor.DataModel.Project data;
    public MergeData mergeData;
    public string code;
}

[Serializable]
public class MergeData
{
    public bool hasBeenSaved;
    public CaldaDor.DataModel.LastEditor lastEditor;
    public HistoryEntry newHistoryEntry;
    /// <summary>
    /// the last modification happened to the online version
    /// so far only used to show a warning when diff with local*base version url
    /// is > a few milliseconds i.e. someone has changed tour in the meantime
    /// </summary>
    public long lastModified;
}

/// <summary>
/// holds some information about the edits that have been making the local/online version
/// became equal
/// </summary>
[Serializable]
public class HistoryEntry
{
    public long timestamp;
}



/// <summary>
/// holds all the messages that has been send through the network
/// but are for setting the base version info (not actual versions)
/// </summary>
[Serializable]
public class HoloBaseVersionResponse
{
    public const string STATUS_SUCCESS = "success";
    public const string STATUS_ERROR = "error";
    public string status;
    public string error;
    public string message;
    public HoloBaseVersionResponseData data;
}

/// <summary>
/// holds all the baseVersion status, this is the version that a user has currently loaded and is (usually) resting on
/// i.e. the latest merge/save version
/// </summary>
[Serializable]
public class HoloBaseVersionResponseData
{
    /// <summary>
    /// the base version/last save status
    /// this one can be used to identify the version the user has loaded before
    /// </summary>
    public BaseHistory baseHistoryEntry;
    public CaldaDor.DataModel.Project currentVersion;
}


/// <summary>
/// holds infos about the latest merge/save version (the one a user has last loaded)
/// </summary>
[Serializable]
public class BaseHistory
{
    public string slideJsonUrl;
    /// <summary>
    /// Numeric here while Project.id is a string, so comparing the two needs a conversion.
    /// </summary>
    public long id;
    public long projectId;
    public string userId;
    public long timestamp;
    /// <summary>
    /// use this if this baseversion holds a full version (not auto history version)
    /// </summary>
    public long baseVersionTimestamp;
    public string historyEntryType;
    public string userMail;
}


/// <summary>
/// holds all the versions a user has in a given project that are not auto saved
/// this version is used when loading a project from the server to allow
/// a user to jump back and forth in the version hierachy
/// </summary>
[Serializable]
public class HoloVersionListResponse
{
    public const string STATUS_SUCCESS = "success";
    public const string STATUS_ERROR = "error";
    public string status;
    public string error;
    public string error_v2;
    public string message;
    public HoloVersionListData data;
}


/// <summary>
/// holds all non auto saved versions (besides the project json itself)
/// </summary>
[Serializable]
public class HoloVersionListData
{
    public List<BaseHistory> entries;
}
