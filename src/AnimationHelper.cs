/*
 * Builds LeanTween tweens for UI game objects and returns the LTDescr so callers can chain more
 * settings. The main fade, animateFadeViaAlpha, uses the first alpha carrier it finds, checking
 * CanvasGroup, then Image, then MeshRenderer. It works out the end alpha, puts the start alpha on
 * the object at once, and only then applies the shared ease, delay and optional completion
 * callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI.Animations;

public static class AnimationHelper
{
	[Obsolete ("Use UiTranslateAnimation.cs instead")]
	public static LTDescr	fadeOutToBottom(GameObject uiObject, float duration = 1) 
	{
		// Tweens the y position to minus the rect height with a quadratic ease-out. For a 300 px
		// tall rect, y goes from 0 to -300.
		return LeanTween.moveY(uiObject, -uiObject.GetComponent<RectTransform>().GetHeight(), duration).setEase (LeanTweenType.easeOutQuad);
	}

	[Obsolete ("Use .fadeAlpha() instead")]
	public static LTDescr	fadeInFromTransparent(this GameObject uiObject, float durationInSec = 0.5f, float delayInSec = 0.1f) 
	{
		var cg = uiObject.GetComponent<CanvasGroup>();
		// The end value is read from cg.alpha before the next line sets it to zero. Swapping the
		// two lines would turn this into a 0 to 0 tween.
		var ltDescr = LeanTween.value(uiObject, (float current) => { cg.alpha = current; }, 0, cg.alpha, durationInSec).setDelay (delayInSec).setEase (LeanTweenType.easeInOutQuad);
		cg.alpha = 0;
		return ltDescr;
	}

	public static LTDescr animateFadeViaAlpha(this GameObject gameObject, float durationInSec = 0.5f, float delayInSec = 0.05f, Action onComplete = null, float endAlphaValue = -1, float startAlphaValue = 0)
	{
		LTDescr	ltDescr = null;
		var easeType = LeanTweenType.easeInOutQuad;

		var canvasGroup = gameObject.GetComponent<CanvasGroup>();
		if (canvasGroup != null)
		{
			// A negative endAlphaValue, which is the default -1, means fade up to the alpha the
			// group has now.
			if (endAlphaValue < 0) { endAlphaValue = canvasGroup.alpha; }
			ltDescr = LeanTween.value(gameObject, (float current) => { canvasGroup.alpha = current; }, startAlphaValue, endAlphaValue, durationInSec); 
			canvasGroup.alpha = startAlphaValue;
		}				
		else 
		{
			var image = gameObject.GetComponent<Image>();
			if (image != null)
			{
				Color color = image.color;
				if (endAlphaValue < 0) 
				{ 
					endAlphaValue = color.a; 
					// An image that is already fully transparent would otherwise fade from 0 to 0,
					// so it fades to 1 instead.
					if(endAlphaValue == 0) { endAlphaValue = 1; }
				}
				ltDescr = LeanTween.alpha(gameObject.GetComponent<RectTransform>(), endAlphaValue, durationInSec); 
				color.a = startAlphaValue;
				image.color = color;
			}
			else
			{
				var meshRenderer = gameObject.GetComponent<MeshRenderer>();
				if (meshRenderer != null && meshRenderer.material != null)
				{
					Color color = meshRenderer.material.color;
					// only changes alpha when set in material color, not when using image color
					if (endAlphaValue < 0) { endAlphaValue = color.a == 0 ? 1 : color.a; }
					ltDescr = LeanTween.alpha(gameObject, endAlphaValue, durationInSec); 
					color.a = startAlphaValue;
					meshRenderer.material.color = color;
				}
			}
		}
		// Ease and delay are set here once, whichever component branch created the tween.
		ltDescr.setEase (easeType).setDelay(delayInSec);
		if (onComplete!=null) { ltDescr.setOnComplete (onComplete); };
		return ltDescr;
	}
}
