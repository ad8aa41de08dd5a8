/*
 * Extends the Google Analytics Client with send methods that also attach a custom-dimension map
 * passed in by the caller. Each method follows the same order: CreateHit starts a hit of one type,
 * setters fill its fields, custom dimensions are applied, and Send finishes the hit. Dimensions
 * are written to AnalyticsHelper.googleAnalytics, the same client that AnalyticsHelper calls these
 * methods on.
 */
using System.Collections.Generic;

using UnityEngine;

using SA.Analytics.Google;

using CyneZo;

public static class GAnalyticsExtensions {
	/// <remarks>This method replaces the default SendEventHit() method,
	/// because it allows for custom screenName registration prior to track event.
	/// </remarks>
	/// <param name="category">Category.</param>
	/// <param name="action">Action.</param>
	/// <param name="label">Label.</param>
	/// <param name="val">Value.</param>
	/// <param name="trackLevelName">If set to <c>true</c> track level name.</param>
	public static void SendEventHit(this Client self, string category, string action, string label, int val, bool trackLevelName, string screenName, Dictionary<int, string> customDimensions) {
		self.CreateHit(HitType.Event);
		self.SetEventCategory(category);
		self.SetEventAction(action);

		applyAllCustomDimensions(customDimensions);

		// The screenName setter runs after the level name, so screenName wins when both are given.
		if (trackLevelName) {
			self.SetScreenName(GA_Settings.Instance.LevelPrefix + Manager.LoadedLevelName + GA_Settings.Instance.LevelPostfix);
		}
		if (screenName != null) {
			self.SetScreenName(screenName);
		}
		if (!label.Equals(string.Empty)) {
			self.SetEventLabel(label);
		}
		// -1 is the "no value" marker, so an actual value of -1 cannot be sent.
		if (val != -1) {
			self.SetEventValue(val);
		}
		self.Send();
	}

	/// <summary>
	/// Builds the timing hit on AnalyticsHelper.googleAnalytics and logs any exception instead of
	/// throwing it, so the EventTaskDone listener never receives an exception from here.
	/// </summary>
	public static void SendPerformanceEvent(this Client self, string category, string varName, int measuredTimeInMS, string varLabel, Dictionary<int, string> customDimensions) {
		try {
			var sdk2 = AnalyticsHelper.googleAnalytics;
			sdk2.CreateHit(HitType.Timing);
			sdk2.SetUserTimingCategory(category);
			sdk2.SetUserTimingVariableName(varName);
			sdk2.SetUserTimingTime(measuredTimeInMS);
			if (varLabel != null) {
				sdk2.SetUserTimingLabel(varLabel);
			}

			applyAllCustomDimensions(customDimensions);

			sdk2.Send();
		} catch (System.Exception ex) {
			Debug.LogException(ex);
		}
	}

	public static void SendScreenHit(this Client self, string screenName, Dictionary<int, string> customDimensions) {
		self.CreateHit(HitType.Screenview);
		self.SetScreenName(screenName);

		applyAllCustomDimensions(customDimensions);

		self.Send();
	}

	public static void SendExceptionHit(this Client self, string type, string description, bool IsFatal, Dictionary<int, string> customDimensions) {
		self.CreateHit(HitType.Exception);
		self.SetDataSource(type);
		self.SetExceptionDescription(description);
		// The fatal flag is written only when it is true; otherwise the hit leaves it unset.
		if(IsFatal) {
			self.SetIsFatalException(IsFatal);
		}

		applyAllCustomDimensions(customDimensions);

		self.Send();
	}

	private static void applyAllCustomDimensions(Dictionary<int, string> customDimensions) {
		if (customDimensions != null) {
			foreach (var kp in customDimensions) {
				AnalyticsHelper.googleAnalytics.SetCustomDimension(kp.Key, kp.Value);
			}
		}
	}

	/// <summary>
	/// Adds the "ds" parameter to the hit under construction through AppendData.
	/// </summary>
	public static void SetDataSource(this Client self, string ds)
	{
		self.AppendData("ds", ds, "Data Source", 500, new HitType[]{ HitType.Event });
	}
}
