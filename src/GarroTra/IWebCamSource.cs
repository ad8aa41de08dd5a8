// A source of camera frames and the settings of the frames it hands to its listener.
using System;
using UnityEngine;

namespace GarroTra {
	public interface IWebCamSource {
		void setFrameListener(Func<IWebCamSource, WebCamSettings, bool> frameListener);
		void removeFrameListener();
		byte[] getByteArray();
		Color32[] getColorPixels();
		bool useColor();
		bool useGray();
		void reset();
		void setRequestedFrameSize(int width, int height);
	}

	public class WebCamSettings {
		public int frameWidth;
		public int frameHeight;
		public bool colorImg;
		public bool flipImage;
		public bool nativeRenderingSupported;
	}
}
