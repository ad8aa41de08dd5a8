/*
 * Gets frames from a native plugin that reads either a webcam or a video file and writes them into
 * a byte buffer. The buffer is pushed to the background each frame. Setup is deferred to the next
 * update after enable: it picks a camera id, installs an RGB24 texture on the background and
 * starts the native source. From then on, Update pulls a frame into frameData, notifies the
 * listener and uploads the bytes. Changing the requested size stops and re-runs the whole setup.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;
using RenraVo.SimpleUi.Util;

namespace GarroTra {
	/**
	* Renders from the native camera or video plugin
	**/
	public class NativeWebCamSource : MonoBehaviour, IWebCamSource {

		const bool ARBACKGROUND_FLIPVERTICAL = true;
		const bool FLIP_IMAGE = false;
		const bool NATIVE_RENDERING_SUPPORTED = true;

		/// <summary>
		/// Library name resolved by every DllImport below.
		/// </summary>
		const string nativeLibName = "VideoSourceNativePlugin";
		
		const string cvAssetsFolder = "../../cvAssets";
		const string s3VideosFolder = "/s3TestVideos";
		const string logitechVideosFolder = "/logitechHdC920";

		/// <summary>
		/// Chooses between the native video and webcam calls for both start and stop.
		/// </summary>
		public bool useVid;

		public string vidPath = cvAssetsFolder + logitechVideosFolder + "/Videoclip5.avi";
		const string baseballVid = cvAssetsFolder + s3VideosFolder + "/20160315_112515.mp4"; // 1280 x 720
		const string officeVid = cvAssetsFolder + s3VideosFolder + "/20160315_112515.mp4"; // 1280 x 720
		const string tableVideo = cvAssetsFolder + logitechVideosFolder + "/Videoclip5.avi"; // 640x480
		
		byte[] frameData;
		Func<IWebCamSource, WebCamSettings, bool> onNextFrameProcessed;
		
		WebCamSettings settings;
		
		public int requestedFrameWidth = 640;
		public int requestedFrameHeight = 480;
		public int requestedCameraFps = 30;
		public int cameraId = -1;
		
		ARBackground bg;
		
		/// <summary>
		/// Set inside initWebCam before startNativeCamera, so that call starts the source instead
		/// of initialising again.
		/// </summary>
		bool init;

		bool onPause;

		void OnEnable() {
			MonoCommandFactory.execOnNextUpdate(this, () => { initWebCam(); });
		}
		
		void OnDisable() {
			stopWebcam();
		}

		public void stopWebcam() {
			if(useVid) {
				native_stopVideo();
			} else {
				native_stopWebCam();
			}
		}

		void initWebCam() {
			// An empty video path stops setup only when video playback is used.
			if (useVid && (vidPath == null || vidPath.Equals(string.Empty))) {
				return;
			}
			WebCamTexture webcamTexture = WebCamSelectionHelper.getBestCamera(requestedFrameWidth, requestedFrameHeight, requestedCameraFps, cameraId);
			// Replaces any cameraId set in the Inspector with the id of the camera the helper
			// chose.
			this.cameraId = WebCamSelectionHelper.getCamIdForCam(webcamTexture);
			
			// The background starts from an empty texture of the requested size; frames arrive
			// later as bytes.
			Texture2D bgTexture = new Texture2D(requestedFrameWidth, requestedFrameHeight, TextureFormat.RGB24, false);
			
			bg = ARBackground.instance(true);
			bg.flipVertical = ARBACKGROUND_FLIPVERTICAL;
			
			bg.setBackgroundTexture(bgTexture, "nativeWebCamTexture");

			init = true;

			startNativeCamera();
			
			// Three bytes per pixel: 640x480 gives 921600.
			frameData = new byte[requestedFrameWidth * requestedFrameHeight * 3];
			// Cleared so the first frame after a restart rebuilds the settings from the current
			// frame size.
			settings = null;
			
			if (onNextFrameProcessed == null) {
				Debug.LogWarning("onNextFrameProcessed listener was null");
			}
		}
		
		public void startNativeCamera() {
			// Before setup, a start request runs the full setup, which then starts the native
			// source itself.
			if (!init) {
				initWebCam();
				return;
			}
			if(useVid) {
				native_startVideo(vidPath, requestedFrameWidth, requestedFrameHeight);
			} else {
				native_startWebCam(cameraId, requestedFrameWidth, requestedFrameHeight);
			}
		}
		
		public void removeFrameListener() {
			onNextFrameProcessed = null;
		}
		
		public void setFrameListener(Func<IWebCamSource, WebCamSettings, bool> frameListener) {
			onNextFrameProcessed = frameListener;
		}

		[DllImport (nativeLibName, EntryPoint="native_startWebCam")]
		internal static extern bool native_startWebCam(int cameraIdx, int width, int height);

		[DllImport (nativeLibName, EntryPoint="native_startVideo")]
		internal static extern bool native_startVideo(string vidpath, int width, int height);

		[DllImport (nativeLibName, EntryPoint="native_stopVideo")]
		internal static extern void native_stopVideo();

		[DllImport (nativeLibName, EntryPoint="native_stopWebCam")]
		internal static extern void native_stopWebCam();
		
		[DllImport (nativeLibName, EntryPoint="native_getFrameByteArray")]
		internal static extern bool native_getFrameByteArray(byte[] frameData, int width, int height);

		public void Update() {
			// Nothing runs until setup has finished, or while paused.
			if ( ! init || onPause) {
				return;
			}
			// The frame size comes from ARBackground, not from the requested size used to allocate
			// frameData.
			int height = (int) ARBackground.frameHeight;
			int width = (int) ARBackground.frameWidth;
			
			// Passes width then height, matching the native declaration.
			bool gotFrame = native_getFrameByteArray(frameData, width, height);
			
			// On a missed frame, nothing is sent to the listener or the background for that
			// update.
			if (gotFrame) {
				if(onNextFrameProcessed != null) {
					if (settings == null) {
						settings = new WebCamSettings();
						//Note: requestedFrameWidth != ARBackground.frameWidth when an aspect-matching BG is used
						settings.frameWidth = (int) ARBackground.frameWidth;
						settings.frameHeight = (int) ARBackground.frameHeight;
						// Always color, to match the three-byte buffer.
						settings.colorImg = true;
						settings.flipImage = FLIP_IMAGE;
						settings.nativeRenderingSupported = NATIVE_RENDERING_SUPPORTED;
					}
					onNextFrameProcessed(this, settings);
				}
				// Uploads the same bytes the listener could read through getByteArray.
				bg.setBackgroundTexture(frameData);
			} else {
				Debug.Log("frame empty!");
			}
		}
		
		public byte[] getByteArray() {
			return frameData;
		}
		
		public bool useColor() {
			// The mode cannot be changed; color is always in use, so this returns true and useGray
			// returns false.
			return true;
		}
		
		public bool useGray() {
			return false;
		}
		
		/// <summary>
		/// Stops the source and repeats setup with the current settings and requested size.
		/// </summary>
		public void reset() {
			stopWebcam();
			initWebCam();
		}

		public void pause(bool pauseVid) {
			onPause = pauseVid;
		}

		public Color32[] getColorPixels() {
			// Frames exist only as bytes here, so no Color32 pixels are available.
			Debug.LogError("Native webcam source has empty Color32[], will return null");
			return null;
		}

		public void setRequestedFrameSize(int width, int height) {
			requestedFrameHeight = height;
			requestedFrameWidth = width;
			reset();
		}
	}
}
