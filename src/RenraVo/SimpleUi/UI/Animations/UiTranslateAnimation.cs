/*
 * Slides a RectTransform out and back with LeanTween. fadeOut records the resting position once
 * and then moves the object to a target worked out from its pivot. fadeIn moves it back to that
 * saved position, and does nothing until fadeOut has saved one. The fadingIn and fadingOut flags
 * mark running tweens and are cleared by completion callbacks.
 */
using System;
using UnityEngine;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;

namespace RenraVo.SimpleUi.UI.Animations
{
	public class UiTranslateAnimation : MonoBehaviour
	{
		public bool fadeOut()
		{
			try
			{
				if ((this == null) || (this.gameObject == null)) { return false; }

				savePosForFadeIn();

				fadingOut = true;
				var targetT = this.GetComponent<RectTransform>();

				var pivotCurrent = targetT.pivot;
				var pivotCenter = new Vector2(0.5f, 0.5f);
				var relativeMove = pivotCurrent - pivotCenter;
				var offsetX = targetT.rect.width;
				var offsetY = targetT.rect.height;
				// The target is twice the pivot's distance from the centre times the rect size.
				// Pivot (1, 0.5) on a 200 x 100 rect gives (200, 0), and a centred pivot gives (0,
				// 0).
				relativeMove.x = relativeMove.x * offsetX * 2;
				relativeMove.y = relativeMove.y * offsetY * 2;
				var ltAnim = LeanTween.move(targetT, relativeMove, fadeDuration);
				if (ltAnim == null) { return false; }
				Action listener = () => {
					fadingOut = false;
					// The listener passed to setOnFadedOutListener runs only after the slide has
					// finished.
					onFadedOutListener.InvokeIfNotNull();
				};
				ltAnim.setOnComplete(listener);
			}
			catch (Exception e)
			{
				Log.e(e);
			}
			return false;
		}

		private bool savePosForFadeIn()
		{
			if (fadeInPosSaved) { return false; }
			// The position is captured only while no fade is running, so a mid-tween position is
			// never stored. Once saved, it is not overwritten.
			if (!fadingIn && !fadingOut) { fadeInPos = GetComponent<RectTransform>().position; fadeInPosSaved = true; }
			return true;
		}

		public bool fadeIn()
		{
			try
			{
				if ((this == null) || (this.gameObject == null)) { return false; }
				if (!fadeInPosSaved) { return false; }
				fadingIn = true;
				var ltAnim = LeanTween.move(this.gameObject, fadeInPos, fadeDuration);
				if (ltAnim == null) { return false; }
				Action listener = () => {
					fadingIn = false;
				};
				ltAnim.setOnComplete(listener);
				return true;
			}
			catch (Exception e)
			{
				Log.e(e);
			}
			return false;
		}

		public float fadeDuration = .5f;
		[ReadOnly]
		public Vector3 fadeInPos;

		private bool fadeInPosSaved;
		private bool fadingIn;
		private bool fadingOut;
		private Action onFadedOutListener;

		internal void setOnFadedOutListener(Action onFadedOutListener)
		{
			this.onFadedOutListener = onFadedOutListener;
		}
	}
}
