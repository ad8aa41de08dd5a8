/*
 * Runs the device camera through a WebCamTexture and feeds it to the background once the camera
 * delivers real frames. After that, every new frame calls the frame listener with settings built
 * once. getByteArray turns the current frame into grayscale or RGB bytes for that listener. Camera
 * setup is put off until the next update after enable, and disable stops the camera.
 */
using System;
using UnityEngine;
using RenraVo.SimpleUi.Util;

namespace GarroTra {
	/**
	 * Renders from the default WebCamTexture
	 **/
	public class DefaultWebCamSource : MonoBehaviour, IWebCamSource {

		public int requestedFrameWidth = 640;
		public int requestedFrameHeight = 480;
		public int requestedCameraFps = 30;

		/// <summary>
		/// Camera index used only on desktop; elsewhere -1 is passed to the camera selection
		/// helper.
		/// </summary>
		public int fixedCamIdDesktop = -1;

		WebCamSettings frameSettings;
		const bool FLIP_IMAGE = true;
		const bool NATIVE_RENDERING_SUPPORTED = true;

		bool useColorImg = false;
		WebCamTexture webcamTexture;
		bool webCamIsInitializing;
		
		/// <summary>
		/// Called once per new frame with this source and the frame settings; its return value is
		/// ignored.
		/// </summary>
		Func<IWebCamSource, WebCamSettings, bool> onNextFrameProcessed;

		Color32[] frameBuffer;
		byte[] frameBufferByteArray;

		bool onPause;
		
		void OnEnable() {
			// Deferred to the next update, so Update may run first with a null texture and simply
			// wait.
			MonoCommandFactory.execOnNextUpdate(this, () => { initWebCam(); });
		}

		void OnDisable() {
			stopWebcam();
		}

		void stopWebcam() {
			if (webcamTexture != null && webcamTexture.isPlaying) {
				webcamTexture.Stop();
			}
			// Clearing the texture makes the next initWebCam pick a camera again.
			webCamIsInitializing = false;
			webcamTexture = null;
		}
		
		void initWebCam() {
			Debug.Log("WebCam - initWebCam");
			if (webcamTexture == null) {
				int desktopCam = SystemHelper.isDesktop() ? fixedCamIdDesktop : -1;
				webcamTexture = WebCamSelectionHelper.getBestCamera(requestedFrameWidth, requestedFrameHeight, requestedCameraFps, desktopCam);
			}
			
			if (!webcamTexture.isPlaying) {
				webcamTexture.Play();
				// Update clears this flag once the texture reports a real size.
				webCamIsInitializing = true;
			}
		}

		public void Update() {
			if (onPause) {
				return;
			}
			if(webcamTexture == null || webCamIsInitializing) {
				//in the editor, when a webcam is available it's width is > 16px
				if (webcamTexture != null && webcamTexture.width > 16 && webcamTexture.height > 16) {
					webCamIsInitializing = false;

					ARBackground arBackground = ARBackground.instance(true);
					arBackground.setBackgroundTexture(webcamTexture);
					Debug.Log("webcamTexture.webcam.videoVerticallyMirrored=" + webcamTexture.videoVerticallyMirrored);
					arBackground.flipVertical = webcamTexture.videoVerticallyMirrored;
				}
			} else if (onNextFrameProcessed != null && webcamTexture.didUpdateThisFrame){
				// Built lazily from ARBackground's frame size. useColor and useGray clear it, so
				// it is rebuilt with the new mode.
				if (frameSettings == null) {
					frameSettings = new WebCamSettings();
					//Note: requestedFrameWidth != ARBackground.frameWidth when an aspect-matching BG is used
					frameSettings.frameWidth = (int) ARBackground.frameWidth;
					frameSettings.frameHeight = (int) ARBackground.frameHeight;
					frameSettings.colorImg = useColorImg;
					frameSettings.flipImage = FLIP_IMAGE;
					frameSettings.nativeRenderingSupported = NATIVE_RENDERING_SUPPORTED;
				}
				onNextFrameProcessed(this, frameSettings);
			}
		}

		/// <summary>
		/// While paused, Update returns at once, so neither background setup nor the listener runs.
		/// </summary>
		internal void pause(bool pauseUpdate) {
			onPause = pauseUpdate;
		}

		public void removeFrameListener() {
			onNextFrameProcessed = null;
		}
		
		public void setFrameListener(Func<IWebCamSource, WebCamSettings, bool> frameListener) {
			onNextFrameProcessed = frameListener;
		}
		
		/// <summary>
		/// Buffers are sized once from the first frame size and kept; switching color mode later
		/// resizes the byte array to match the mode.
		/// </summary>
		public byte[] getByteArray() {
			// The buffer sizes come from ARBackground's frame size, not from the requested size.
			int height = (int) ARBackground.frameHeight;
			int width = (int) ARBackground.frameWidth;
			
			if (frameBuffer == null) {
				frameBuffer = new Color32[width * height];
			}
			// For 640x480 this means 307200 bytes in grayscale or 921600 in color.
			if (frameBufferByteArray == null || frameBufferByteArray.Length != (useColorImg ? frameBuffer.Length * 3 : frameBuffer.Length)) {
				if (useColorImg) {
					frameBufferByteArray = new byte[frameBuffer.Length * 3];
				} else {
					frameBufferByteArray = new byte[frameBuffer.Length];
				}
			}
			
			if (useColorImg) {
				if (frameBufferByteArray == null) {
					frameBufferByteArray = new byte[frameBuffer.Length * 3];
				}
				TextureToByteArray.getByteArrayRGB(webcamTexture, frameBuffer, frameBufferByteArray);
				return frameBufferByteArray;
			} else {
				if (frameBufferByteArray == null) {
					frameBufferByteArray = new byte[frameBuffer.Length];
				}
				TextureToByteArray.getByteArrayGrayscale(webcamTexture, frameBuffer, frameBufferByteArray);
				return frameBufferByteArray;
			}
		}
		
		public bool useColor() {
			useColorImg = true;
			// Dropping the settings makes the next frame send colorImg as true.
			frameSettings = null;
			return true;
		}
		
		public bool useGray() {
			useColorImg = false;
			frameSettings = null;
			return true;
		}

		public Color32[] getColorPixels() {
			// Returns null before the camera starts or after it stops.
			return webcamTexture != null ? webcamTexture.GetPixels32() : null;
		}

		public void reset() {
		}

		public void setRequestedFrameSize(int width, int height) {
			requestedFrameHeight = height;
			requestedFrameWidth = width;
		}
	}
}
