using UnityEngine;

namespace RenraVo.SimpleUi.Commands {
    public class CommandDeviceVibrate : OnClickCommand {

        public CommandDeviceVibrate() {
			onClick = delegate (UnityEngine.EventSystems.PointerEventData a) {
                vibrateOnce();
            };
		}

        /// <summary>
        /// Vibrates the device; in the editor each call also shows a 1.5-second toast as a visible
        /// hint.
        /// </summary>
        internal static void vibrateOnce() {
            if (SimpleUi.Util.SystemHelper.isRunningInUnityEditor()) {
                global::SimpleUi.UI.Toast.show("*Vibration*", 16, 1.5f);
            }
            Handheld.Vibrate();
        }
        internal static void vibrateTwice() {
            vibrateOnce();
            vibrateOnce();
        }

    }
}
