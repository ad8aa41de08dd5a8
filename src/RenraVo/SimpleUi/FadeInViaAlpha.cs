/*
 * On Start, fades its own game object in via alpha and calls aEx_RemoveFromParent on itself when
 * the fade completes.
 */
using System;
using UnityEngine;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;

namespace RenraVo.SimpleUi
{
	[Obsolete ("Use gameObject.fadeViaAlphaTransparency instead")]
	class FadeInViaAlpha : MonoBehaviour
	{
		public float	delayInSec = 0;
		public float	duration = 2;
		/// <summary>
		/// Passed on as endAlphaValue, where -1 keeps the object's current alpha as the target.
		/// </summary>
		public float	targetAlpha = -1;

		public void Start()
		{
			AnimationHelper.animateFadeViaAlpha(this.gameObject, duration, delayInSec, () =>
			{
				this.aEx_RemoveFromParent();
			}, targetAlpha);
		}
	}
}
