/*
 * Holds app-wide settings as static members: colors, resource paths for backgrounds, 3D models and
 * icons, web service endpoints, local file names and a few tuning values. Most entries are const,
 * so their values are compiled into every place that reads them. Only the colors and the pricing
 * page address are static fields, set once when their class is first initialized. The pricing page
 * address is built from the secure base address and a path that gains a test query when debug mode
 * is on. A second class, ZenteRioColors, keeps a palette of colors parsed from hex strings.
 */
using UnityEngine;
using RenraVo.SimpleUi.Util;

namespace CaldaDor
{
	public class Constants
	{

		/// <summary>
		/// Each channel is a 0–255 value divided by 255 because Unity's Color takes floats from 0
		/// to 1; for example, 34 becomes about 0.133. Alpha is left at the three-argument
		/// constructor's value of 1.
		/// </summary>
		internal static Color darkBlue = new Color(34f / 255f, 49f / 255f, 63f / 255f);
		internal static Color lightBlue = new Color(131f / 255f, 194f / 255f, 246f / 255f);

		/// <summary>
		/// Paths under "CaldaDor/" are folder-relative resource paths with no file extension,
		/// so they only resolve if the assets stay at the same relative location.
		/// </summary>
		public const string fallbackZenterioImage = "CaldaDor/backgrounds/Quadrat01";
		/// <summary>
		/// Folder constants end with a slash so a file name can be appended directly; for example,
		/// iconsFolderYellow plus "ic_file" gives the same path as ic_file.
		/// </summary>
		public const string threeDModelFolder = "CaldaDor/3dModels/";
		public const string iconsFolder = "CaldaDor/Icons/";
		public const string iconsFolderYellow = "CaldaDor/Icons/yellow/";
		public const string iconsFolderWhite = "CaldaDor/Icons/white/";

		/// <summary>
		/// Resource paths have no file extension, as the summary above notes, so any change to the
		/// asset's name or folder must be mirrored here.
		/// </summary>
		public const string defaultBackgroundFor3dUi = "CaldaDor/backgrounds/bg_1";

		//main menu icons
		public const string ic_stereoMode = "CaldaDor/Icons/ic_mono_stereo";
		public const string ic_showCameraBackground = "CaldaDor/Icons/ic_ar_vr";
		public const string ic_ShowMarker = "CaldaDor/Icons/ic_show_hide_marker";
		public const string ic_useSensors = "CaldaDor/Icons/direction38";
		public const string ic_zenterioLogo = "CaldaDor/Icons/ic_newHB";
		public const string ic_layers = "CaldaDor/Icons/ic_layers";
		/// <summary>
		/// The four progress icons differ only in their trailing digit and all sit in the yellow
		/// icon folder.
		/// </summary>
		public const string ic_progress1 = "CaldaDor/Icons/yellow/ic_progress1";
		public const string ic_progress2 = "CaldaDor/Icons/yellow/ic_progress2";
		public const string ic_progress3 = "CaldaDor/Icons/yellow/ic_progress3";
		public const string ic_progress4 = "CaldaDor/Icons/yellow/ic_progress4";

		//select file UI icons
		public const string ic_folder_up = "CaldaDor/Icons/yellow/ic_folder_up";
		public const string ic_folder = "CaldaDor/Icons/yellow/ic_folder";
		public const string ic_file = "CaldaDor/Icons/yellow/ic_file";
		public const string ic_cloud_download = "CaldaDor/Icons/yellow/ic_cloud_download";
		public const string ic_mouseDrag = "CaldaDor/Icons/yellow/ic_mouseDrag";
		public const string ic_mouseClick = "CaldaDor/Icons/yellow/ic_mouseClick";
		public const string ic_floorplan_treeUI = "CaldaDor/Icons/white/ic_tree_ui_sheet_arrow";
		public const string ic_floorplan_treeUI_empty = "CaldaDor/Icons/white/ic_tree_ui_sheet";
		public const string ic_slide_treeUI = "CaldaDor/Icons/white/ic_tree_ui_scene";

		//animation UI
		public const string ic_animation_faster = "CaldaDor/Icons/faster";
		public const string ic_animation_slower = "CaldaDor/Icons/slower";
		public const string ic_animation_startpause = "CaldaDor/Icons/pause";

		//network UI related
		public const string ic_network_host = "CaldaDor/Icons/network";
		public const string ic_network_mode = "CaldaDor/Icons/connection";

		//compass mode UI
		public const string ic_compass_north = "CaldaDor/Icons/ic_compass_north";
		public const string ic_compass_calibration = "CaldaDor/Icons/ic_compass_calibration";

		//scene UI
		public const string ic_scene_back = "CaldaDor/Icons/ic_scene_back";
		public const string ic_scene_next = "CaldaDor/Icons/ic_scene_next";
		//common icons
		public const string ic_zenterio_white_logo = "CaldaDor/Icons/ic_logo-horizontal-transparent-white";
		public const string ic_hotspot_done = "CaldaDor/Icons/hotspot_check";
		public const string ic_hotspot = "CaldaDor/Icons/hotspot_empty";
		public const string ic_hotspot_full = "CaldaDor/Icons/hotspot_full";
		public const string ic_blue_clock = "CaldaDor/Icons/ic_blue_clock";

		public const string ic_timetravel_white = "CaldaDor/Icons/white/ic_timetravel_white";
		public const string ic_camera_white = "CaldaDor/Icons/white/ic_camera";
		public const string ic_cloud_upload = "CaldaDor/Icons/white/ic_cloud_upload_white";
		public const string ic_gdrive = "CaldaDor/Icons/white/ic_gdrive";
		public const string ic_logout = "CaldaDor/Icons/white/ic_logout";

		/// <summary>
		/// Unlike the other paths, this is a bare folder name with no CaldaDor prefix and no
		/// trailing slash.
		/// </summary>
		public const string outerZenterioFolder = "Zenterio";

		/// <summary>
		/// The protocol, subdomain and domain pieces compose the full base addresses: protocol +
		/// apiSubdomain + domainName equals secureURL, and protocol + appSubdomain + domainName
		/// equals secureAppURL.
		/// </summary>
		public const string protocol = "https://";
		public const string domainName = "vendor.example";

		public const string loginPageUrlForExternalWebview = "https://api.vendor.example/login";
		public const string loginPageUrl = "https://api.vendor.example/usermodule/login.html";
		/// <summary>
		/// The share address ends with an id query key, so a project id must be appended to it.
		/// </summary>
		public const string shareUrl = "https://app.vendor.example/explore?page=details&id=";
		public const string onPremiseSwitchAccountUrl = "https://vendor-eu.example/oauth?provider=azuread&prompt=true";

		public const string apiSubdomain = "api.";
		public const string appSubdomain = "app.";

		public const string secureURL = "https://api.vendor.example";
		public const string secureAppURL = "https://app.vendor.example";

		/// <summary>
		/// The details address ends with a slash for an id to follow, while projectBaseVersion and
		/// projectVersions start with a slash so they can be appended after a project path.
		/// </summary>
		public const string projectDetailsUrl = "https://api.vendor.example/v2/projects/player/";
		public const string explorePageRestUrl = "https://api.vendor.example/v2/projects/gallery";
		public const string projectsUrl = "https://api.vendor.example/v2/projects";
		public const string projectsSharedUrl = "https://api.vendor.example/v2/projects/shared";
		public const string projectBaseVersion = "/baseAndCurrentVersion";
		public const string projectVersions = "/versions";

		/// <summary>
		/// Evaluated once during static initialization: in debug mode this is secureURL followed by
		/// /pricing?test=true, otherwise by /pricing alone.
		/// </summary>
		public static string pricingPageUrl = secureURL + appendPremiumPostfix("/pricing");

		/// <summary>
		/// Scheme names only, without the colon and slashes of a full redirect address.
		/// </summary>
		public const string loginRedirectUrlSchemeForHoloPlayer = "holo";
		public const string loginRedirectUrlSchemeForJobwalkApp = "jobwalk";
		public const string signedUrl = "https://api.vendor.example/v1/file/signedUrl";
		public const string loginUrl = "https://api.vendor.example/v1/auth/basicLogin";
		public const string logoutUrl = "https://api.vendor.example/v1/users/logout";
		public const string getLoggedInUserUrl = "https://api.vendor.example/v1/users/getLoggedInUser";
		public const string applyTrialURL = "https://api.vendor.example/v2/payments/applyTrial";
		public const string archivedProjectsUrl = "https://api.vendor.example/v2/projects/archived";

		public const string userFolder = "user";
		public const string userJsonFile = "userDetails.txt";
		public const string projectListJsonFile = "projectList.txt";

		public const string MARKER_UI_TAG = "MarkerUiTag";

		/// <summary> the minimum target frame rate set to the app in case the device can't hold 60fps </summary>
		public const int MIN_FPS = 24;
		/// <summary> the maximum target frame rate for the optimization</summary>
		public const int MAX_FPS = 24;
		/// <summary> the minimum memory that has to be left on the device after loading a project otherwise low quality textures are taken </summary>
		public const int MIN_MEMORY = 600;

		public const bool hideMarkerImageWhenFound = true;

		public const bool useFilesizeForCaching = true;

		/// <summary>
		/// Adds the test query only when SystemHelper reports debug mode, and otherwise returns the
		/// input unchanged. Because pricingPageUrl calls this during static initialization, a later
		/// change of debug mode does not alter that field.
		/// </summary>
		private static string appendPremiumPostfix(string urlTobeHanged) {
			if (SystemHelper.isDebugModeEnabled()) {
				return urlTobeHanged + "?test=true";
			}

			return urlTobeHanged;
		}
	}

	/// <summary>
	/// Palette colors come from six-digit RGB hex strings through ColorUtil.HexToColor, except
	/// transparentBg, which uses eight digits.
	/// </summary>
	public class ZenteRioColors
	{
		internal static Color green = ColorUtil.HexToColor("00a24c");
		internal static Color yellow = ColorUtil.HexToColor("f4e83e");
		/// <summary>
		/// Holds the same hex value as yellow but is a separate field, so either can be changed
		/// without affecting the other.
		/// </summary>
		internal static Color accentColor = ColorUtil.HexToColor("f4e83e");

		//primary
		internal static Color greyCaption = ColorUtil.HexToColor("757575");
		internal static Color greySeparator = ColorUtil.HexToColor("e0e0e0");
		internal static Color toolbar = ColorUtil.HexToColor("5d5d5d");
		internal static Color selectedListItemColor = ColorUtil.HexToColor("e9e9e9");

		//secondary
		internal static Color bgColor = ColorUtil.HexToColor("2f3236");
		internal static Color footerColor = ColorUtil.HexToColor("222427");

		internal static Color transparentBg = ColorUtil.HexToColor("000000B2");
	}
}
