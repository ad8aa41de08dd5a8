using System;
using UnityEngine;

namespace CaldaDor.UI
{
	// Calls OnScreenChanged when the window's size or fullscreen state changes (checked each frame).
	public class WindowsResizeScreenListener : MonoBehaviour
	{
		public Action OnScreenChanged;
		private int width, height;
		private bool fullScreen;

		public void OnEnable()
		{
			remember();
		}

		public void Update()
		{
			if (Screen.width == width && Screen.height == height && Screen.fullScreen == fullScreen) return;
			remember();
			if (OnScreenChanged != null) OnScreenChanged();
		}

		private void remember()
		{
			width = Screen.width;
			height = Screen.height;
			fullScreen = Screen.fullScreen;
		}
	}
}
