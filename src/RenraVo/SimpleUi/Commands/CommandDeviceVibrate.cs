/*
 * Click command whose click handler calls vibrateOnce. As shown, vibrateOnce acts only in the
 * Unity editor, where it shows a short toast.
 */
using UnityEngine;

namespace RenraVo.SimpleUi.Commands {
    public class CommandDeviceVibrate : OnClickCommand {

        public CommandDeviceVibrate() {
			onClick = delegate (UnityEngine.EventSystems.PointerEventData a) {
                vibrateOnce();
            };
		}

        internal static void vibrateOnce() {
            if (SimpleUi.Util.SystemHelper.isRunningInUnityEditor()) {
                global::SimpleUi.UI.Toast.show("*Vibration*", 16, 1.5f);
            }
        }
        /// <summary>
        /// The two calls are back to back with no pause between them.
        /// </summary>
        internal static void vibrateTwice() {
            vibrateOnce();
            vibrateOnce();
        }

    }
}
