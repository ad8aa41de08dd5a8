/*
 * Routes the app's analytics to a Google Analytics client, TestFairy and Rollbar through static
 * entry points. AnalyticsHelper is a singleton component. Once enabled, it subscribes to event-bus
 * notifications about screens, opened URLs and finished tasks, and turns them into screen, event
 * and timing hits. Every send path first asks blockAllAnalyticsEvents, so nothing is sent in edit
 * mode, or inside the Unity editor while the editor flag is off. Custom dimensions live in one
 * static map that each Google Analytics hit carries, and user identity goes to all three services.
 */
namespace CyneZo {
	using System;
	using System.Collections.Generic;

	using UnityEngine;

	using SA.Analytics.Google;

	using RenraVo.SimpleUi;
	using RenraVo.SimpleUi.Util;


	using Rollbar;
	using TestFairyUnity;


	public class AnalyticsHelper : MonoBehaviour {

	/// <summary>
	/// Because this is false, blockAllAnalyticsEvents returns true whenever the game runs inside
	/// the Unity editor, so editor play sessions send nothing.
	/// </summary>
	const bool ALLOW_ANALYTICS_IN_UNITY_EDITOR = false;

	/// <summary>
	/// EventTaskDone durations below this are dropped: a 299 ms task sends nothing, while a 300 ms
	/// task is sent as a timing hit.
	/// </summary>
	const long MIN_DUR_IN_MS = 300;

	/// <summary>
	/// Shared by every hit sent through the Google Analytics extensions. It stays null until the
	/// first addAnalyticsCustomDimensions call, and a null map just adds no dimensions.
	/// </summary>
	private static Dictionary<int, string> customGoogleAnalyticsDimensions;

	#region instance
	public static AnalyticsHelper instance(bool createIfNull = true) {
		return Singleton.instance<AnalyticsHelper>(createIfNull);
	}
	#endregion instance

	/// <summary>
	/// Creates the singleton if needed and attaches a Manager under a child named Google Analytics.
	/// If the client is still null afterwards, that child is destroyed again. Returns whether a
	/// client is available; in edit mode it returns false without touching any objects.
	/// </summary>
	public static bool setupGoogleAnalyticsClient() {
		if(!SystemHelper.isExecutingScriptInEditMode()) {
			var thys = AnalyticsHelper.instance(true);
			var goo = thys.gameObject
				.aEx_GetOrAddChild("Google Analytics")
				.aEx_GetOrAddComponent<Manager>();
			if (googleAnalytics == null) {
				goo.aEx_destroyGameObject();
			}

			MonoCommandFactory.execOnNextFrame(thys, delegate {
			}, maxFrameCount:3, waitDurInSByFrameCount:1, maxDurationInS:3);

			return (googleAnalytics != null);
		}

		return false;
	}

	#region track analytics events
	/// <summary>
	/// Returns true in edit mode regardless of the flag. Otherwise it returns true only inside the
	/// editor while ALLOW_ANALYTICS_IN_UNITY_EDITOR is false.
	/// </summary>
	private static bool blockAllAnalyticsEvents() {
		if (SystemHelper.isExecutingScriptInEditMode()) {
			return true;
		}
		return ALLOW_ANALYTICS_IN_UNITY_EDITOR==false && SystemHelper.isRunningInUnityEditor();
	}

	/// <summary>
	/// Sends synchronously on the calling thread. Google Analytics and TestFairy are tried
	/// independently, so a failure in one still lets the other run. The result is false if either
	/// one threw or if sending is blocked.
	/// </summary>
	public static bool TrackScreen(string screenname) {
		if(blockAllAnalyticsEvents()) {
			return false;
		}

		bool success = true;

		try {
			trackScreenViaSdkV2(screenname);
		} catch (Exception e) {
			Debug.LogException(e);
			success = false;
		}

		try {
			TestFairy.setScreenName(screenname);
		} catch (Exception e) {
			Debug.LogException(e);
			success = false;
		}

		return success;
	}

	private static void trackScreenViaSdkV2(string screenname) {
		googleAnalytics.SendScreenHit(screenname, customGoogleAnalyticsDimensions);
	}

	/// <summary>
	/// The screen name serves both as the event category and as the hit's screen name.
	/// </summary>
	public static void TrackScreenEvent(string screenName, string action, string label="", int value=-1) {
		if(blockAllAnalyticsEvents()) {
			return;
		}

		TrackEvent(screenName, action, label, value, screenName);
	}

	/// <summary>
	/// Queues the hit with MainThread.InvokeAsync, so this returns before anything is sent and
	/// exceptions are only logged. An empty label and a value of -1 mean the hit carries no label
	/// or value.
	/// </summary>
	[Obsolete("use TrackScreenEvent instead if the event can be related to a certain screen")]
	public static void TrackEvent(string category, string action, string label="", int value=-1, string screenName=null) {
		if(blockAllAnalyticsEvents()) {
			return;
		}

		MainThread.InvokeAsync(delegate {
			try {
				TrackEventViaSdkV2(category, action, label, value, screenName);
			} catch (Exception e) {
				Debug.LogException(e);
			}
		});
	}

	private static void TrackEventViaSdkV2(string category, string action, string label, int value, string screenName) {
		googleAnalytics.SendEventHit(
			category, action, label, value, false, screenName, customGoogleAnalyticsDimensions);
	}
	#endregion track analytics events

	#region monobehavior
	/// <summary>
	/// Removes the listeners that OnEnable registered with this component as owner, so enabling
	/// again starts from a clean set.
	/// </summary>
	public void OnDisable() {
		EventBus.RemoveAllEventListeners(this);
	}

	public void OnEnable() {
		if(blockAllAnalyticsEvents()) {
			return;
		}

		try {
			// Example: version 1.2 with identifier com.example.app gives "1.2 (com.example.app)".
			googleAnalytics.AppVersion = Application.version+" ("+Application.identifier+")";
			googleAnalytics.AppName = Application.productName;
		} catch (Exception e) {
			Debug.LogException(e);
		}

		EventBus.AddEventListener<SimpleUiScreen, UiScreen, GameObject>(this, "EventShowScreen", delegate(SimpleUiScreen ui, UiScreen screen, GameObject generatedUi) {
			// Progress screens are skipped so they never show up as screen views.
			if(screen is ProgressScreen) {
				return;
			}

			AnalyticsHelper.TrackScreen(screen.getScreenName());
		});

		EventBus.AddEventListener<SimpleUiScreen, UiScreen, float>(this, "EventCreateScreen", delegate(SimpleUiScreen ui, UiScreen screen, float durationInS) {
			if(screen is ProgressScreen) {
				return;
			}

			// Seconds are converted to milliseconds and truncated: 0.2507 s becomes 250.
			AnalyticsHelper.TrackScreenEvent(
				screen.getScreenName(), "createUi", screen.getScreenName(), (int)(1000*durationInS));
		});

		EventBus.AddEventListener<string>(this, "openUrl", delegate(string url) {
			AnalyticsHelper.TrackEvent("share", "open url", url);
		});

		EventBus.AddEventListener<string, string, long>(this, "EventTaskDone", delegate(string taskId, string taskDescr, long durationInMs) {
			if(durationInMs >= MIN_DUR_IN_MS) {
				googleAnalytics.SendPerformanceEvent(
					"LoadingDone", taskId, (int)durationInMs, taskDescr, customGoogleAnalyticsDimensions);
			}
		});

		if(SystemHelper.isAndroid()) {
			trackAndroidPlaystoreReferrer();
		}


		RequestCache.Clear();
	}
	#endregion monobehavior

	#region userManagement

	/// <summary>
	/// see http://support.google.com/analytics/bin/answer.py?hl=en&answer=2611268
	/// </summary>
	/// <returns><c>true</c>, if logged in user was set, <c>false</c> otherwise.</returns>
	/// <param name="userId">User identifier.</param>
	/// <param name="userMail">User mail.</param>
	/// <param name="userName">User name.</param>
	public static bool setLoggedInUser(string userId, string userMail, string userName) {
		// Google Analytics and TestFairy get the user only when sending is allowed. Rollbar is
		// attempted even when sending is blocked, and it alone decides the return value.
		if(!blockAllAnalyticsEvents()) {
			setUserIdInGoogleAnalytics(userId);
			setUserInTestFairy(userId, userMail, userName);
		}
		return setUserInRollbar(userId, userMail, userName);
	}

	/// <summary>
	/// See https://sdk.testfairy.com/v1.2#Unity
	/// </summary>
	/// <param name="userId">User identifier.</param>
	/// <param name="userMail">User mail.</param>
	/// <param name="userName">User name.</param>
	private static void setUserInTestFairy(string userId, string userMail, string userName) {
		// Without an id nothing is identified. Mail and name are added only when they are
		// non-empty.
		if(userId.isNullOrEmpty()) {
			return;
		}

		try {
			var vars = new Dictionary<string, object>();
			if(!userMail.isNullOrEmpty()) {
				vars.AddOrReplace("email", userMail);
			}
			if(!userName.isNullOrEmpty()) {
				vars.AddOrReplace("name", userName);
			}
			TestFairy.identify(userId, vars);
		} catch (Exception e) {
			Debug.LogException(e);
		}
	}

	private static void setUserIdInGoogleAnalytics(string userId) {
		if(userId.isNullOrEmpty()) {
			return;
		}

		try {
			googleAnalytics.SetUserId(userId);
		} catch (Exception e) {
			Debug.LogException(e);
		}
	}

	private static bool setUserInRollbar(string userId, string userMail, string userName) {
		if(SystemHelper.isExecutingScriptInEditMode()) {
			return false;
		}

		if(userId.isNullOrEmpty()) {
			return false;
		}

		try {
			var rollbar = RollbarApi.instance(false);
			// When no Rollbar instance is returned, no user is set and the result is false.
			if (rollbar == null) {
				return false;
			}

			rollbar.user = new Person {
				id = userId,
				email = userMail,
				username = userName,
			};

			return true;
		} catch (Exception e) {
			Debug.LogException(e);
		}

		return false;
	}
	#endregion userManagement

	#region custom dimensions
	/// <summary>
	/// Adding an id that already exists overwrites its value, and the change applies to every hit
	/// sent afterwards.
	/// </summary>
	public static void addAnalyticsCustomDimensions(int dimensionId, string dimensionValue) {
		if(customGoogleAnalyticsDimensions == null) {
			customGoogleAnalyticsDimensions = new Dictionary<int, string>();
		}
		customGoogleAnalyticsDimensions.AddOrReplace(dimensionId, dimensionValue);
	}
	#endregion custom dimensions

	/// <summary>
	/// In edit mode this logs an error and returns null. Otherwise it returns the client held by
	/// Manager, which setupGoogleAnalyticsClient checks for null.
	/// </summary>
	public static Client googleAnalytics {
		get {
			if(SystemHelper.isExecutingScriptInEditMode()) {
				Log.e("AnalyticsHelper.googleAnalytics was accessed in editor mode, will return null");
				return null;
			}

			return Manager.Client;
		}
	}

	#region android playstore referrer
	public static string getAndroidPlaystoreReferrer() {
		try {
		} catch (Exception e) {
			Debug.LogWarning(string.Empty+e);
		}
		return null;
	}

	/// <summary>
	/// Reports each distinct referrer once: the last reported one is kept in PlayerPrefs, and an
	/// event is sent only when the current referrer is non-empty and differs from it. Example: with
	/// "a" stored and "b" current, it sends "b" and stores it; a later "b" sends nothing.
	/// </summary>
	private void trackAndroidPlaystoreReferrer() {
		try {
			const string PREINSTALL_REFERRER_REPORTED_KEY = "AndroidPlaystoreReferrer";
			var oldReferrer = PlayerPrefs.GetString(PREINSTALL_REFERRER_REPORTED_KEY);
			var curReferrer = getAndroidPlaystoreReferrer();

			Debug.Log("AndroidPlaystore Referrer = "+curReferrer);

			if (oldReferrer.isNullOrEmpty() || !oldReferrer.Equals(curReferrer)) {
				if (!curReferrer.isNullOrEmpty()) {
					PlayerPrefs.SetString(PREINSTALL_REFERRER_REPORTED_KEY, curReferrer);
					TrackEvent("AndroidPlaystore", "Referrer", curReferrer);
				}
			}
		} catch (Exception e) {
			Debug.LogError("checkForAndroidPlaystoreReferrer failed: "+e);
		}
	}
	#endregion android playstore referrer
	}
}
