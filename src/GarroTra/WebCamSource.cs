// The device camera: the frame source of this platform, on a child that is active while this is enabled.
using System;
using UnityEngine;

namespace GarroTra {
	public class WebCamSource : MonoBehaviour {
		/// <summary>
		/// Cached once found or created; the property below fills it.
		/// </summary>
		IWebCamSource src;

		public static WebCamSource instance(bool createIfNull = true) {
			var go = UserHead.gameObject;
			return createIfNull ? go.aEx_GetOrAddComponent<WebCamSource>() : go.GetComponent<WebCamSource>();
		}

		IWebCamSource source {
			get {
				if (src == null) {
					// true includes inactive children, since the source's child is inactive while
					// this component is disabled.
					src = GetComponentInChildren<IWebCamSource>(true);
				}
				if (src == null) {
					var go = gameObject.aEx_addChild(new GameObject("WebCamFrameSource"));
					// Created inactive so the new component does not start before its object is
					// activated, and it is activated only when this component is active and
					// enabled.
					go.SetActive(false);
					src = go.AddComponent<DefaultWebCamSource>();
					go.SetActive(isActiveAndEnabled);
				}
				return src;
			}
		}

		/// <summary>
		/// The first access to source creates the child when none exists yet.
		/// </summary>
		void OnEnable() {
			((Component)source).gameObject.SetActive(true);
		}

		void OnDisable() {
			// The cast to Component uses Unity's destroyed-object check, so a child destroyed
			// elsewhere is skipped.
			if (src != null && (Component)src != null) {
				((Component)src).gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Each call reaches the source through the property, so it creates the child if it is
		/// missing.
		/// </summary>
		public void setFrameListener(Func<IWebCamSource, WebCamSettings, bool> frameListener) {
			source.setFrameListener(frameListener);
		}

		public void removeFrameListener() {
			source.removeFrameListener();
		}

		public bool useGray() {
			return source.useGray();
		}

		public bool useColor() {
			return source.useColor();
		}

		public Color32[] getColorPixels() {
			return source.getColorPixels();
		}
	}
}
