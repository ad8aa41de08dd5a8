/*
 * Serializable models for the container's premium, branding, floorplan sheet and settings data,
 * most of them with an Equals that compares every field. Floorplan also hands out file names built
 * from the clock and kept unique within the process.
 */
using System;
using System.Collections.Generic;
using RenraVo.SimpleUi.Util;
using UnityEngine;

[Serializable]
public class Premium : IEquatable<Premium> {
    public bool removeEditButton;
    public Branding branding;
    public Premium() { }

    public bool Equals(Premium other) {
        // A null branding is equal only to another null branding.
        return other != null && EqualityComparer<Branding>.Default.Equals(branding, other.branding) && removeEditButton == other.removeEditButton;
    }
}

[Serializable]
public class Branding : IEquatable<Branding> {
    public bool isBranded;
    public bool useWhiteLabel;
    public string brandingWebsiteUrl;
    public string brandingLogoUrl;

    public Branding() { }

    /// <summary>
    /// Strings are compared by value with ==, so two null URLs count as equal.
    /// </summary>
    public bool Equals(Branding other) {
        return other != null && isBranded == other.isBranded && useWhiteLabel == other.useWhiteLabel && brandingWebsiteUrl == other.brandingWebsiteUrl &&
               brandingLogoUrl == other.brandingLogoUrl;
    }
}

[Serializable]
public class Floorplan {
    public string url;
    public string blobKey;
    public string md5hash;
    /// <summary>
    /// should alway be null outside of the datamodel.fixes package, because normal slides can now have
    /// floorplans too
    /// </summary>
    public List<FloorplanItem> hotspotsV2;
    public FileX localPathToFloorplanImg;

    public FloorplanSize size;

    [NonSerializedAttribute] public List<Vector2> northDirections;

    public Floorplan() { }
    /// <summary>
    /// Last number handed out, shared by every call in the process; it starts at zero, so the first
    /// call takes the clock value.
    /// </summary>
    private static long lastUniqueName;
    internal static string generateNewUniqueName() {
        // The timestamp, moved on by one when two calls come within the same millisecond, so
        // sheets added together get files of their own.
        lastUniqueName = Math.Max(DateTime.Now.toUnixTimestamp(), lastUniqueName + 1);
        // Two calls at the same timestamp 1000 return fp_1000 and then fp_1001; a call at 1001
        // after that returns fp_1002.
        return "fp_" + lastUniqueName;
    }
}

[Serializable]
public class FloorplanSize {
    public int x;
    public int y;
    public FloorplanSize() { }
}

/// <summary>
/// Something placed at a position on a sheet.
/// </summary>
public interface IQuadTreeObject {
    Vector2 GetPosition();
}

[Serializable]
public class FloorplanItem : IQuadTreeObject, IEquatable<FloorplanItem> {
    public long sId;
    public float x;
    public float y;

    public FloorplanItem() { }

    public bool Equals(FloorplanItem other) {
        // The id must match exactly while the coordinates only need to be within Float4's margin,
        // so tiny float drift after a save and reload still compares equal.
        return other != null && sId.Equals(other.sId) && Float4.isWithinMargin(x, other.x) && Float4.isWithinMargin(y, other.y);
    }

    /// <summary>
    /// Gives the item's sheet coordinates as a plain 2D vector for the IQuadTreeObject interface.
    /// </summary>
    public Vector2 GetPosition() {
        return new Vector2(x, y);
    }

    public Float4 GetPositionF4() {
        // The z and w parts are zero, since an item only has a position on the sheet.
        return new Float4(x, y, 0f, 0f);
    }

    public override string ToString() {
        return "(" + x + ", " + y + ")";
    }
}

[Serializable]
public class Settings : IEquatable<Settings> {
    public bool showStatistics;
    public string opcuaServerUrl;
    public bool opcuaEnabled;
    public string projectFormatVersion;
    public string jwAppVersion;
    public string unitSystem { get; set; }
    public const string v2_3 = "2.3";
    public const string v2_4  = "2.4";

    public Settings() {  }

    /// <summary>
    /// Always returns the 2.4 constant, which is the newest of the two format versions defined
    /// here.
    /// </summary>
    public static string getLatestProjVersion () {
        return v2_4;
    }

    /// <summary>
    /// Compares all six fields, including the unitSystem property; strings are compared by value.
    /// </summary>
    public bool Equals(Settings other) {
        return other != null && unitSystem == other.unitSystem && jwAppVersion == other.jwAppVersion && projectFormatVersion == other.projectFormatVersion &&
               opcuaEnabled == other.opcuaEnabled && opcuaServerUrl == other.opcuaServerUrl && showStatistics == other.showStatistics;
    }
}
