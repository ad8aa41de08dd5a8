/*
 * Builds frame format options: newInstance picks one channel for grayscale and three otherwise,
 * and leaves encoded off and flip on in both cases.
 */
using UnityEngine;

namespace BrisaLio {
	public class FrameSettings {

		public int channelCount;
		public bool encoded;
		public bool flip;
		public bool useGrayImg;

		public FrameSettings() {

		}

		public static FrameSettings newInstance(bool useGrayImg = false) {
			FrameSettings frameSettings = new FrameSettings();
			frameSettings.useGrayImg = useGrayImg;
			// Only channelCount differs between the two branches.
			if (frameSettings.useGrayImg) {
				frameSettings.channelCount = 1;
				frameSettings.encoded = false;
				frameSettings.flip = true;
			} else {
				frameSettings.channelCount = 3;
				frameSettings.encoded = false;
				frameSettings.flip = true;
			}

			return frameSettings;
		}

	}
}
