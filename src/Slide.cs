using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RenraVo.SimpleUi.Util;
using CaldaDor.DataModel;
using CaldaDor.UI;
using UnityEngine;
using UnityEngine.Events;

public class SlideIdEqualityComparer : IEqualityComparer<Slide> {

    public SlideIdEqualityComparer() { }

    /// <summary>
    /// Slides are equal by sId alone, unlike Slide.Equals which also compares slideName. A null on
    /// only one side throws.
    /// </summary>
    public bool Equals(Slide a, Slide b) {
        if (ReferenceEquals(a, b)) {
            return true;
        }
        return a.sId.Equals(b.sId);
    }

    public int GetHashCode(Slide obj) {
        return obj.sId.GetHashCode();
    }
}

[Serializable]
public class Slide : IEquatable<Slide> {

    public const string SLIDE_TYPE_3D           = "ar";
    public const string SLIDE_TYPE_CHECKLIST    = "checklist";
    public const string SLIDE_TYPE_HTML         = "html";
    public const string SLIDE_TYPE_FLOORPLAN_SLIDE = "floorplan";
    public const string MARKER_SPHERE           = "TYPE_SPHERE";
    public const string MARKER_TYPE_CUBE        = "TYPE_CUBE";
    public const string MARKER_2D               = "TYPE_2D";          //used at versions smaller then 2.3 when 2D markers where scanned
    public const string MARKER_3D               = "TYPE_3D";
    public const string MARKER_NO_MARKER        = "NONE";
    public const string MARKER_SELECTION_CANCELED = "-1";

    public string       slideName              ;
    public string       slideType              ;
    public long         sId                    ;
    public MeasurementTools measurementTools                    { get; set; }
    public string       markerType             ;
    public string       slideDescription       ;
    /// <summary>
    /// It starts as an empty list, so it is never null on slides built in code, though deserialized
    /// data may still set it to null.
    /// </summary>
    public List<Node>   nodes                  = new List<Node>();
    /// <summary>
    /// duration this slide should be shown when this project si played in free roaming mode
    /// </summary>
    public int          cinematicDuration;
    [Obsolete("not used anymore, should be null normally", false)] public FileX  localThumbnail          ;
    [Obsolete("use localThumbnail instead", true)] public string       thumbnail                ;
    public string       thumbnailUrl             ;
    public string       origFile                 ;
    public Float4       savedCamRot              ;
    public SlideCam     camera                   ;
    [Obsolete("Use getters and setters instead, only public for serialization")]
    public long timeStamp;

    public string       marker          ;          //name of the marker
    public string       markerUrl       ;          //url of the marker needs to be loaded from the server
    public float        markerHeight  ;          //height of the marker
    public float        markerWidth   ;          //width of the marker

    #region field for point cloud projects
    public string       pointcloudName           ;          //file name of the point cloud being displayed in the slide
    public string       pointcloudUuid           ;          //PCED uuid on the point cloud web platform
    public string       pointcloudUrl            ;          //url of the point cloud being displayed;
    #endregion

    public string       htmlPath;
    public MarkerV2     markerV2;
    public MarkerV3     markerV3;
    public GPSData      gpsData;
    /// <summary>
    /// For floorplan slides this holds the slides placed on the plan; ModelFixes expects it to be
    /// one level deep.
    /// </summary>
    public List<Slide>  slideNodes;

    [NonSerializedAttribute]
    public SlideContainer parent;
    [NonSerializedAttribute]
    internal GameObject createdSlideObject; //object associated with the slide node in OnlineSlideSwitcher.cs
    /// <summary>
    /// When the user switches to another slide, this slid is hidden. This property allows to attach callbacks that should be triggered whenever the slide is hidden.
    /// </summary>
    internal UnityAction onHideAction;

    //--- Floorplan Data
    public Floorplan         floorplanDetails;
    [NonSerializedAttribute] [Obsolete("only used for conversion, do not use!", true)]
    internal Float4          parent_floorplan_pos_temp;
    /// <summary>
    /// Helper Field to easier compute relative markerPath when building the local project structure.
    /// </summary>
    internal FileX           markerPathAbsolute;
    /// <summary>
    /// When true, enabling one layer in switchActiveGroupTo hides all the other top-level group
    /// layers.
    /// </summary>
    internal bool allowOnlyOneActiveLayer = true;

    [Obsolete("Only for serialization, use the other constructor", true)]
    public Slide(){}
    /// <summary>
    /// The parent is passed in because slides built in code are not reached by
    /// SlideContainer.slides' setter.
    /// </summary>
    public Slide(SlideContainer parent) {
        this.parent = parent;
    }

    public bool Equals(Slide other) {
        if (ReferenceEquals(other, this)) {
            return true;
        }
        // Equality uses only sId and slideName, so two slides with different content but the same
        // id and name are equal.
        return other != null && sId == other.sId && slideName == other.slideName;
    }

    internal bool hasAnimations() {
        return containsAnimations(nodes);
    }

    public static bool containsAnimations(List<Node> nodes) {
        if (nodes == null) {
            return false;
        }
        foreach (var node in nodes) {
            // Any non-null keyframe object counts, even one with empty lists.
            if (node.animationKeyFrames != null) {
                return true;
            }
            // The check on nodes here is always true; it is node.nodes that may be null, and the
            // recursive call handles that.
            if (nodes != null && containsAnimations(node.nodes)) {
                return true;
            }
        }
        return false;
    }

    public override string ToString() {
        var str = "[" + slideType + "]";
        str    += slideName == null ? string.Empty : slideName;
        str    += " (id=" + sId + ")";
        return str;
    }

    internal Node getOuterGroupNode(string groupId) {
        if (groupId.isNullOrEmpty()) {
            Debug.LogError("Passed groupId was emtpy");
            return null;
        }
        foreach (var node in nodes) {
            // Only the top level of nodes is searched, so groups nested deeper are not found.
            if (groupId.Equals(node.groupId)) {
                return node;
            }
        }
        return null;
    }

    internal List<Node> getOuterGroupNodes() {
        var nodes = new List<Node>();
        foreach (var node in this.nodes) {
            // isModelGroupNode may rewrite a node's type as a side effect, so listing layers can
            // change the model.
            if (node.isModelGroupNode()) {
                nodes.Add(node);
            }
        }
        return nodes;
    }

    public bool switchActiveGroupTo(Node targetGroup, bool layerEnabled) {
        // The target's visibility is applied first, whether or not other layers get hidden
        // afterwards.
        targetGroup.setGroupVisibility(layerEnabled);
        if (layerEnabled && allowOnlyOneActiveLayer) {
            var layers = getOuterGroupNodes();
            foreach (var layer in layers) {
                // Node.Equals compares modelGUID, displayName and type, so another layer with
                // those same values is not hidden either.
                var otherLayerButNotTheOneWehEnabled = layer.Equals(targetGroup) == false;
                if (otherLayerButNotTheOneWehEnabled) {
                    layer.setGroupVisibility(false);
                }
            }
        }
        return true;
    }

    /// <summary>
    /// The result is always a positive id within the int range, taken from a random GUID hash.
    /// </summary>
    public static long generateNewSlideId() {
        var posHashId = Guid.NewGuid().GetHashCode();
        // Zero falls through to the formula below and becomes int.MaxValue plus one minus
        // int.MaxValue, that is 1.
        if (posHashId > 0) {
            return posHashId;
        }
        // For a negative hash h, h - int.MinValue + 1 lies in 1..int.MaxValue; for example -1
        // becomes 2147483648, which fits because the result is long.
        return posHashId - Int32.MinValue + 1;
    }

    [Obsolete("Not used anymore")]
    internal void setLocalThumbnailFile(FileX localPhotoFile) {
        var tnFile = new FileX(Path.Combine(localPhotoFile.parentDir.getFullPath(),localPhotoFile.GetFileNameWithoutExtension()) + "_thumbnail.jpg", false);
        if (tnFile.exists) {
            localThumbnail = tnFile;
        }
    }

#region only for old Models we need to be still able to parse

    [Obsolete("Only for loading old serialized models, use slideName instead!", true)]
    public string name          { set { this.slideName = value; } }
    [Obsolete("Only for loading old serialized models, use getters and setters now!", true)]
    public long id              { set {
        // An id of 0 in old files is ignored, so an sId that is already set is kept.
        if (value != 0) {
            sId = value;
        }
    }}

    [Obsolete("only for serialization of old tours, Use localPhotosForMarkerV3 now!", true)]
    public List<FileX> relatedPhotos {set {
        foreach (var photo in value) {
            this.addRelatedPhoto(photo);
        }
    }}
    [Obsolete("Only for loading old serialized models, use getters and setters now!", true)]
    public DateTime timestamp {
        set {
            // DateTime.MinValue means the old file had no timestamp, so the current timeStamp is
            // kept.
            if (!value.Equals(DateTime.MinValue)) {
                this.setTimeStamp(value);
            }
        }
    }
    [Obsolete("Only for loading old serialized models, use getters and setters now!", true)]
    public Float4 position {
        set { this.setPositionOnFp(value); }
    }

#endregion
}

[Serializable]
public class GPSData : IEquatable<GPSData> {
    public float GPSLatitude;
    public float GPSLongitude;
    public float GPSAccuracy;

    public GPSData() { }

    public bool Equals(GPSData other) {
        return other != null && GPSLatitude == other.GPSLatitude && GPSLongitude == other.GPSLongitude && GPSAccuracy == other.GPSAccuracy;
    }
}

[Serializable]
public class SlideCam : IEquatable<SlideCam> {
    public float  fov;
    public Float4 position;
    public Float4 rotation;
    public Float4 center;
    public SlideCam() { }
    public override string ToString() {
        return string.Format("FOV: {0}, Position:{1}, Rotation:{2}, Center:{3}", fov, position, rotation, center);
    }

    public bool Equals(SlideCam other) {
        // position, rotation and center must not be null on this instance, or this throws.
        return other != null && fov.Equals(other.fov) && position.Equals(other.position) && rotation.Equals(other.rotation) && center.Equals(other.center);
    }
}

[Serializable]
public class MarkerV2 : IEquatable<MarkerV2> {
    public const string TYPE_SLICED_SPHERE      = "TYPE_SLICED_SPHERE"; //see markerInfos.cs

    public string       name             ;
    public string       type             ;
    public int          dimX             ;
    public int          dimY             ;
    public string       thumbnail        ;
    public bool         onServer         ;
    public List<string> slices           ;

    public MarkerV2() { }

    public bool Equals(MarkerV2 other) {
        // This throws when either slices list is null. Since it checks the count plus a set
        // difference, a permuted list counts as equal, and so can lists with different duplicate
        // counts.
        return other != null && name == other.name && type == other.type && dimX == other.dimX && dimY == other.dimY && thumbnail == other.thumbnail && onServer == other.onServer &&
               slices.Count == other.slices.Count && slices.Except(other.slices).ToList().Count == 0;
    }
}

[Serializable]
public class MarkerV3 {
    public const string TYPE_SLICED_SPHERE_V3   = "TYPE_SLICED_SPHERE_V3";
    public const string TYPE_SLICED_CUBE        = "TYPE_SLICED_CUBE";

    public string       name                ;
    public string       type                ;
    public string       thumbnail           ;
    public string       originImageUrl      ;
    public OriginalImage originalImage      ;
    public bool         onServer            ;
    public Rotation     rotation            ;
    public List<SlicePack> slices           ;

    public List<LocalMarkerV3Photo> local360PhotosToUpload;

    public ExifData exifdata;
}

[Serializable]
public class ExifData {
    public double GPSLongitude;
    public double GPSLatitude;
    public string DateTime;
    public string Model;
    public int    ISOSpeedRatings;
    public int    PixelXDimension;
    public int    PixelYDimension;
    public string Software;

    public ExifData() { }
}

[Serializable]
public class OriginalImage : IEquatable<OriginalImage> {
    public int     width;
    public int     height;
    public int     maxDimX;
    public int     maxDimY;

    public OriginalImage() { }

    public bool Equals(OriginalImage other) {
        return other != null && width == other.width && height == other.height && maxDimX == other.maxDimX && maxDimY == other.maxDimY;
    }
}

[Serializable]
public class LocalMarkerV3Photo {
    /// <summary>
    /// Original unedited photo file which should be sliced to compute all slices
    /// </summary>
    public FileX localPhotoFile;

    [Obsolete("for serialization", true)]
    public LocalMarkerV3Photo(){}
    public LocalMarkerV3Photo(FileX photoFile) {
        localPhotoFile = photoFile;
    }

    /// <summary>
    /// This reads the photo's XMP metadata each time it is accessed; it is not cached.
    /// </summary>
    public Vector3 rawXmpRotation => localPhotoFile.getHeadPitchRollFromXMP(true);

    public string name => localPhotoFile.name;
}
[Serializable]
public class Rotation : IEquatable<Rotation> {
    public float x;
    public float y;
    public float z;
    public string order;

    public Rotation() { }

    public bool Equals(Rotation other) {
        // The rotation order string must match exactly, while the angles are compared with a
        // tolerance.
        return other != null && order == other.order && Float4.isWithinMargin(x, other.x) && Float4.isWithinMargin(y, other.y) && Float4.isWithinMargin(z, other.z);
    }
}

[Serializable]
public class SlicePack : IEquatable<SlicePack> {
    public int                dimX      ;
    public int                dimY      ;
    public List<string>       sources   ;
    [NonSerializedAttribute]
    [Obsolete("not needed anymore", true)]
    public HashSet<FileX> uploadedLocalSources;

    /// <summary>
    /// In the Holoeditor, this contains the local source images which should be uploaded and are marked with a localSource key in the properterties
    /// </summary>
    public List<FileX>        localSources;

    public SlicePack() { }

    public override string ToString() {
        // This throws when sources is null.
        return "SlicePack(" + dimX + "x" + dimY + "):sources.Count=" + sources.Count;
    }

    public bool Equals(SlicePack other) {
        // The order of the sources matters, unlike MarkerV2's slices comparison.
        return other != null && other.dimX == dimX && other.dimY == dimY && sources.SequenceEqual(other.sources);
    }
}

[Serializable]
public class Node : IEquatable<Node> {
    public const string TYPE_2D_IMAGE       = "2dModel";
    public const string TYPE_3D_MODEL       = "3dModel";
    public const string TYPE_MODEL_GROUP    = "ModelGroup";
    public const string TYPE_DEFAULT_TOOL   = "ToolDefault";
    public const string SOURCE_DROPPED_2D_TOOL = "dropped_2d_tool";

    /// <summary>
    /// When the user is adding a new image  or 3D object, this set a reference to the selected file on the local device. It's set for newly uploaded models
    /// </summary>
    public FileX localSrc;
    public List<Node>  nodes;
    /// <summary>
    /// Holds reference to the active game object which is currently linked to this Node Model. This is set during runtime of the editor and holoplayer but isn't serialized
    /// </summary>
    [NonSerializedAttribute] public GameObject linkedGameObjectRef;

    [Obsolete("Don't use this field directly, only via get and set GroupVisibility!", false)] public bool showOnDefault = true;
    
    public string groupId;
    public HoloCommand command;
    public string color;
    public string type         ; //TYPE_DEFAULT_TOOL, ...
    public string modelSource  ; //SOURCE_PREMADE_MODEL, ...
    public string fileName     ; //servesPreview.png, ObjFile.obj
    public string fileUrl      ; //URL of the file on the server
    public bool storedOnServer;
    public string associatedBlobKey; //blobkey of the image on server side

    public string modelGUID; //for PREMADE_MODEL - Source: The wanted model id
    public string objFileName; //for OSC_CHAMELEON_IMAGE Source: The wanted image path
    public string ressource;   //for PREMADE_MODEL - Source: Model Path on the server
    public string mtlFileName; //for OSC_CHAMELEON_IMAGE Source: The wanted image path

    public string displayName  ; //FileName for external files otherwise something like "Tool: yellow Arrow" or "Tag: 2" or "Model: 1"
    public Float4 position  = new Float4();
    public Float4 scale     = new Float4();
    public Float4 rotation  = new Float4();
    public AnimationKeyFrames animationKeyFrames;
    /// <summary>
    /// -1 is the default set here for texSide when the data gives no value.
    /// </summary>
    public int texSide = -1;

    public bool Equals(Node other) {
        // Position, scale, command and children are ignored, so nodes that differ only in
        // transform are equal.
        return other != null && modelGUID == other.modelGUID && displayName == other.displayName  && type == other.type;
    }

    public string getID() {
        // This throws when type is null. Unknown types return "-1".
        if (type.Equals(TYPE_DEFAULT_TOOL) || type.Equals(TYPE_2D_IMAGE) || type.Equals(TYPE_3D_MODEL)) {
            return modelGUID;
        } else if (type.Equals(TYPE_MODEL_GROUP)) {
            return groupId;
        }
        return "-1";
    }

    public override string ToString() {
        return displayName + " (" + type + ")";
    }

    /// <summary>
    /// Returns the color of this object. throws a exception if the color is not a valid JS color format
    /// </summary>
    /// <returns></returns>
    public Color getColor() {
        // This throws on a null or malformed color string, as stated above.
        return ColorUtil.HexToColor(color);
    }

    /// <summary>
    /// When this is true the slide.name value is used to show a speech bubble for this node
    /// </summary>
    public bool is2dImage() {
        return TYPE_2D_IMAGE.Equals(type);
    }

    public bool is3dObject() {
        return TYPE_3D_MODEL.Equals(type);
    }

    public bool isDefaultTool() {
        return TYPE_DEFAULT_TOOL.Equals(type);
    }

    public bool isIntegratedModel() {
        // Any node that is not a user image or 3D model counts as integrated, including groups and
        // nodes with no type.
        return !(is3dObject() || is2dImage());
    }

    /// <summary>
    /// When this is true the slide is a pseudo node for the model groups table view, its node field is the table
    /// which needs to be loaded and linked to a (pseudo) 3d object in the scene node
    /// </summary>
    public bool  isModelGroupNode() {
        var primaryWayToDetectGroupNode = TYPE_MODEL_GROUP.Equals(type);
        if (primaryWayToDetectGroupNode) {
            return true;
        } else if (nodes.isNullOrEmpty() == false) {
            Debug.LogError("Node " + this + " was a group node but didn't have set type to ModelGroup but instead type='" + type + "'");
            this.type = TYPE_MODEL_GROUP;
            return true;
        }
        return false;
    }
    /// <summary>
    /// sets the group visibility to 'nodes', might overwrite hideOnSwitch
    /// </summary>
    /// <param name="groupVisible"></param>
    internal void setGroupVisibility(bool groupVisible) {
        // The flag is stored even when no GameObject is linked yet, so the visibility applies once
        // the object is created.
        showOnDefault = groupVisible;
        if (linkedGameObjectRef != null) {
            linkedGameObjectRef.aEx_SetActive(showOnDefault);
            // The event goes out only when a GameObject is linked, so listeners hear nothing for
            // model-only changes.
            EventBus.Broadcast("showLayer", displayName, groupVisible);
        }
    }
    internal bool getGroupVisibility() {
        if (linkedGameObjectRef != null) {
            // This getter also pushes the stored flag onto the linked GameObject, so reading it
            // brings the scene back in line with the model.
            linkedGameObjectRef.aEx_SetActive(showOnDefault);
        }
        return showOnDefault;
    }

    public static string generateNewNodeId() {
        return Guid.NewGuid().ToString();
    }
}

[Serializable]
public class HoloCommand : IEquatable<HoloCommand> {
    public const    string CMD_TYPE_GOTO            = "gotoSlide";
    public const    string CMD_TYPE_OPEN_URL        = "openUrl";
    public const    string CMD_TYPE_SHOW_INFO       = "showInfoText";
    public const    string CMD_TYPE_SHOW_WARNING    = "showWarningText";
    public const    string CMD_TYPE_SWITCH_VISIBILITY = "showHide";
    public const    string CMD_TYPE_ATTACH_FILE     = "attachFile";
    public const    string CMD_TYPE_SEND_MAIL       = "sendMail";
    public const    string CMD_TYPE_CALL_NUMBER     = "callNumber";
    public const string CMD_TYPE_ADD_SOUND = "addSound";

    public string    name        ; //gotoSlideCmd, openURLCmd, 
    public HoloCommandValue value;

    public HoloCommand() { }

    public override string ToString() {
        return IO.newDefaultJsonWriter().Write(this);
    }

    public bool Equals(HoloCommand other) {
        // Both values null counts as equal; if only one is null, the commands are not equal.
        return other != null && name == other.name && (value == null ? other.value == null : value.Equals(other.value));
    }
    /// <summary>
    /// Converts the value of this command to a model of the JSON InfoText object. Returns null if it isnt
    /// </summary>
    /// <returns></returns>
    internal InfoTextTables valueIsJsonInstructions() {
        try {
            // value must not be null; if it is, the exception is caught below and null is
            // returned.
            if (StringExtensions.isNullOrEmpty(value.info)) {
                return null;
            }
            return IO.newDefaultJsonReader().Read<InfoTextTables>(value.info);
        }
        catch (Exception) {
            return null;
        }
    }

    public static HoloCommand newGotoCommand(long targetForLink) {
        var ret = new HoloCommand();
        ret.name         = CMD_TYPE_GOTO;
        ret.value        = new HoloCommandValue();
        // slideNr holds the target slide's sId here, not a position in the slide list.
        ret.value.slideNr = targetForLink;
        return ret;
    }
}

[Serializable]
public class HoloCommandValue : IEquatable<HoloCommandValue> {
    public string classname   ;
    public long   slideNr     ;          //default is -1 (current slide) not the target of the start page = 0
    public string info           =null     ; //text can only be loaded for cells, not with assets
    public string warningText     ;
    public string fileName        ;
    public bool autoplay;
    public bool repeat            = false;
    public List<string> groupIDs;

    [Obsolete("use holoCommand.getUrl() helper method instead")] public string url;
    [Obsolete("use holoCommand.getUrl() helper method instead")] public string urlToAudio;
    [Obsolete("use holoCommand.getUrl() helper method instead")] public string urlToFile;
    public string fileType = null;
    public string mailAddress;
    public bool newIframe;
    public string telNumber;

    public HoloCommandValue() { }

    public long getGotoCmdTargetSlideId() {
        return slideNr;
    }

    public bool Equals(HoloCommandValue other) {
        return other != null && slideNr == other.slideNr && url == other.url && info == other.info && warningText == other.warningText && urlToAudio == other.urlToAudio &&
               fileName == other.fileName && autoplay == other.autoplay && repeat == other.repeat && urlToFile == other.urlToFile && fileType == other.fileType &&
               mailAddress == other.mailAddress && newIframe == other.newIframe && telNumber == other.telNumber &&
               (groupIDs == null ? other.groupIDs == null : other.groupIDs != null && groupIDs.SequenceEqual(other.groupIDs));
    }
}
[Serializable]
public class AnimationKeyFrames : IEquatable<AnimationKeyFrames> {
    public List<Float4> position;
    public List<Float4> rotation;
    public List<Float4> scale;

    public AnimationKeyFrames() { }
    public bool Equals(AnimationKeyFrames other) {
        return other != null && 
            other.position.SequenceEqual(position) && other.rotation.SequenceEqual(rotation) && other.scale.SequenceEqual(scale);
    }
}
