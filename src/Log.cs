/*
 * Static logging front end over Unity's Debug console. Debug and warning calls take an optional
 * tag and a context object, and they are compiled out unless UNITY_ASSERTIONS is defined. Error
 * calls stay in every build and wrap the message in an Exception prefixed with a tag naming the
 * calling method. Thread labels and the warning tag blacklist live on a singleton Log component
 * reached through instance.
 */
#define USE_UI_LOGCAT

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
///
///  Usage: 
///	*	Log.d("yourLogHere");
///	* 
///	* Without flags, Logging will be disabled for release builds!
///	* Unity Conditional enables logging only in builds with ASSERTIONS flag enabled in build settings
///	* why not UNITY_EDITOR? Because the Editor needs to work with console based logging which is also disabled by the UNITY_EDITOR flag with the Conditional BestAttribute
/// </summary>
public class Log : MonoBehaviour {
	
#region DEBUG
	/// <summary>
	/// Conditional removes the call itself, including the evaluation of its arguments, wherever
	/// UNITY_ASSERTIONS is undefined at the call site.
	/// </summary>
	[Conditional("UNITY_ASSERTIONS")]
	public static void d(string message, GameObject gameObject = null) {
		d(null, message, gameObject);
	}

	[Conditional("UNITY_ASSERTIONS")]
	public static void d(string LOG_TAG, string message, GameObject gameObject = null) {
		if (!LOG_TAG.isNullOrEmpty()) {
			message = LOG_TAG + ": " + message;
		}
		Debug.Log(message, gameObject);
	}
#endregion

#region WARN
	[Conditional("UNITY_ASSERTIONS")]
	public static void w(Exception e) {
		w(e.ToString());
	}

	[Conditional("UNITY_ASSERTIONS")]
	public static void w(string message, GameObject gameObject = null) {
		w(null, message, gameObject);
	}

	[Conditional("UNITY_ASSERTIONS")]
	public static void w(string LOG_TAG, string warning, GameObject gameObject = null) {
		// Only warnings consult the blacklist, so debug messages with a listed tag still print.
		if (isOnBlackList(LOG_TAG)) {
			return;
		}
		if (!LOG_TAG.isNullOrEmpty()) {
			warning = LOG_TAG + ": " + warning;
		}
		if (gameObject == null) {
			Debug.LogWarning(warning);
		} else {
			Debug.LogWarning(warning, gameObject);
		}
	}
#endregion

#region ERROR
	/// <summary>
	/// Error overloads carry no Conditional attribute, so they are logged in release builds too.
	/// </summary>
	public static void e(string error, GameObject gameObject = null) {
		Exception exception = new Exception(calcTag() + ": " + error);
		if (gameObject == null) {
			Debug.LogException(exception);
		} else {
			Debug.LogException(exception, gameObject);
		}
	}

	public static void e(string error, Exception ex, GameObject gameObject = null) {
		Exception exception = new Exception(calcTag() + ": " + error, ex);
		if (gameObject == null) {
			Debug.LogException(exception);
		} else {
			Debug.LogException(exception, gameObject);
		}
	}

	public static void e(Exception error, GameObject gameObject = null) {
		if (gameObject == null) {
			Debug.LogException(error);
		} else {
			Debug.LogException(error, gameObject);
		}
	}

#endregion

#region logger impl
	private const string orange = "#A24A03FF";
	private const string blue = "#0C009FFF";

	private static Log _instance;

	/// <summary>
	/// Builds the prefix as a thread label followed by the caller's name. A color would wrap the
	/// name in rich-text color and bold tags, but both callers here pass none.
	/// </summary>
	private static string calcTag(string color = null) {
		string tag = string.Empty;
		
		//In edit mode, we can still access Log.. but catching a warning here is only distracting
		if (RenraVo.SimpleUi.Util.SystemHelper.isExecutingScriptInEditMode()) {
			tag += "[EDIT-MODE]";
		} else if (!Singleton.isShuttingDownOrNotYetReady()) {
			tag += getCurrentThreadName();
		} else {
			Debug.LogWarning("Singletons shutting down, wont check thread");
		}
		
		// Frame 0 is calcTag, frame 1 the Log.e overload and frame 2 the code that called Log.e,
		// so the tag names that caller.
		var methodV2 = new StackTrace().GetFrame(2).GetMethodV2();
		tag += color==null ? methodV2 : "<color=" + color + "><b>" + methodV2 + "</b></color>";
		return tag;
	}

	/// <summary>
	/// The first thread asked gets an empty label. Each later unseen thread gets "[T" plus the
	/// dictionary count plus one, so the second is [T2] and the third [T3]. Labels are cached per
	/// Thread object.
	/// </summary>
	public static string getCurrentThreadName() {
		var thread = Thread.CurrentThread;
		var ts = instance.threadNames;

		var tName = ts.TryGetValue(thread);

		if (tName == null) {
			tName = ts.Count == 0 ? string.Empty : "[T" + (ts.Count + 1) + "]";
			ts.Add(thread, tName);
		}

		return tName;
	}

	public Dictionary<Thread, string> threadNames = new Dictionary<Thread, string>();
	public  HashSet<string> logTagBlacklist = new HashSet<string>();

	private static bool isOnBlackList(string LOG_TAG) {
		if (LOG_TAG.isNullOrEmpty()) {
			return false;
		}
		return instance.logTagBlacklist.Contains(LOG_TAG);
	}

	/// <summary>
	/// Lazily fetched and cached. Unity's overloaded == makes a destroyed component compare equal
	/// to null, so it is fetched again after destruction.
	/// </summary>
	public static Log instance {
		get {
			if (_instance == null) {
				_instance = Singleton.instance<Log>(true);
			}
			return _instance;
		}
	}
#endregion
}
