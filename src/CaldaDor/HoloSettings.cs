using UnityEngine;

namespace CaldaDor
{
	// The player's settings, kept in PlayerPrefs: pause buttons for animations and the multi-user button.
	public static class HoloSettings
	{
		private const string SHOW_PAUSE_BUTTONS = "HoloSettings.showPauseButtons";
		private const string SHOW_NETWORK = "HoloSettings.showNetwork";

		public static bool getShowPauseButtons() { return PlayerPrefs.GetInt(SHOW_PAUSE_BUTTONS, 0) == 1; }

		public static void setShowPauseButtons(bool show) { PlayerPrefs.SetInt(SHOW_PAUSE_BUTTONS, show ? 1 : 0); }

		public static bool getShowNetwork() { return PlayerPrefs.GetInt(SHOW_NETWORK, 0) == 1; }

		public static void setShowNetwork(bool show) { PlayerPrefs.SetInt(SHOW_NETWORK, show ? 1 : 0); }
	}
}
