using System;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Networking;

namespace JalmeRia
{
	// Internet checks: a request to the test domain that gets any answer in time means internet.
	// The Wi-Fi and phone-network variants also need that kind of network to be the current one.
	public class InternetConnectionHelper
	{
		static InternetConnectionHelper s_instance;

		public string domainUsedForInetTests = ZenterioWebRequest.getDomainGlobal();

		public static InternetConnectionHelper instance()
		{
			if (s_instance == null) s_instance = new InternetConnectionHelper();
			return s_instance;
		}

		public static void hasInternet(Action<bool> onResult, float seconds = 5f)
		{
			check(Application.internetReachability != NetworkReachability.NotReachable, onResult, seconds);
		}

		public static void hasInternetViaWifi(Action<bool> onResult, float seconds = 5f)
		{
			check(currentlyInWifiMode(), onResult, seconds);
		}

		public static void hasInternetViaPhoneNetwork(Action<bool> onResult, float seconds = 5f)
		{
			check(Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork, onResult, seconds);
		}

		public static bool currentlyInWifiMode()
		{
			return Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
		}

		public static void isInternetAvailable(bool wifiOnly, Action<bool> onResult)
		{
			if (wifiOnly) hasInternetViaWifi(onResult); else hasInternet(onResult);
		}

		// Checks again every 2 s until there is internet, then calls onInternet.
		public static void waitForInternet(Action onInternet, bool wifiOnly)
		{
			isInternetAvailable(wifiOnly, ok => {
				if (ok) onInternet();
				else MainThread.getInstance().execAfterXSec(2f, () => waitForInternet(onInternet, wifiOnly));
			});
		}

		static void check(bool networkOk, Action<bool> onResult, float seconds)
		{
			var req = UnityWebRequest.Get("https://" + instance().domainUsedForInetTests + "/");
			req.timeout = Math.Max(1, (int)Math.Ceiling(seconds));
			req.SendWebRequest().completed += op => {
				bool ok = networkOk && !req.isNetworkError;
				req.Dispose();
				onResult(ok);
			};
		}
	}
}
