/*
 * Holds values read once at class load: the three hex theme colours are parsed by
 * ColorUtil.HexToColor, and accentColor is the same value as yellow, so changing yellow changes
 * the accent too.
 */
using System.Collections.Generic;
using UnityEngine;
using RenraVo.SimpleUi.Util;

namespace GalroLia
{
    // JobWalk theme colours, accepted sheet file types and shared texts.
    public static class JWConstants
    {
        public static readonly Color toolbar = ColorUtil.HexToColor("263238");
        public static readonly Color yellow = ColorUtil.HexToColor("FFC107");
        public static readonly Color bgColor = ColorUtil.HexToColor("37474F");
        public static readonly Color white = Color.white;
        public static readonly Color accentColor = yellow;
        /// <summary>
        /// A case-sensitive set of lower-case extensions without the dot, so a caller must pass
        /// "pdf", not ".PDF", to find a match.
        /// </summary>
        public static readonly HashSet<string> jobWalkFloorplanValidType = new HashSet<string> { "jpg", "jpeg", "png", "pdf" };
        public const string GDrive_waitConnectGDrive = "Connecting to Google Drive, please wait...";
        public const string GDrive_waitInternetInfo = "No Wi-Fi connection. Please connect to the internet to access your Google Drive files.";
    }
}
