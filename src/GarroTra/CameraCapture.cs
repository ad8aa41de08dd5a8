/*
 * Copies the main camera into this object's camera and renders into a render texture the size of
 * the background's main texture. It then makes that texture active, so each later post-render
 * reads its pixels into RenderResult. The getters below return that texture, its pixels or its raw
 * bytes.
 */
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace GarroTra {
	public class CameraCapture : MonoBehaviour {
		
		public Texture2D RenderResult;
		
		RenderTexture target;

		void Start() {
			// Setup is deferred one update, which lets the background and its texture exist first.
			MonoCommandFactory.execOnNextUpdate(gameObject, prepareCamAndTex);
		}
		
		void OnPostRender() {
			// Nothing is read until prepareCamAndTex has created the target.
			if (target == null) {
				return;
			}
			// The texture is made once and reused on every render, and ReadPixels reads from the
			// active render texture set in setup.
			if (RenderResult == null || RenderResult.width != target.width || RenderResult.height != target.height) {
				if (RenderResult != null) {
					Destroy(RenderResult);
				}
				RenderResult = new Texture2D(target.width, target.height, TextureFormat.RGBA32, true);
			}
			var rect = new Rect(0, 0, target.width, target.height);
			RenderResult.ReadPixels(rect, 0, 0, true);
		}
		
		void prepareCamAndTex() {

			GetComponent<Camera>().CopyFrom(UnityEngine.Camera.main);

			int width; 
			int height;

			ARBackground arBackground = ARBackground.instance(true);
			width = arBackground.GetComponent<Renderer>().material.mainTexture.width;
			height = arBackground.GetComponent<Renderer>().material.mainTexture.height;

			// A render texture with a 24-bit depth buffer, sized to the background frame.
			target = new RenderTexture(width, height, 24);
			GetComponent<Camera>().targetTexture = target;
			GetComponent<Camera>().Render();
			RenderTexture.active = target;
		}

		public Texture2D getBackgroundTexture() {
			return RenderResult;
		}
		
		public Color32[] getBackgroundTexturePixels32() {
			// RenderResult stays null until the first post-render after setup, so these calls need
			// that frame to have passed.
			return RenderResult.GetPixels32();
		}

		public byte[] getBackgroundTextureBytes() {
			return RenderResult.GetRawTextureData();
		}
	}
}
