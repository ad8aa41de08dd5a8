/*
 * Attaches animation and text-box behavior to scene objects. createAnimation adds a HoloAnimation
 * only when the node has keyframes. createAnimationForJsonCommand fills a TextBox on the target
 * immediately and returns an action that later shows it.
 */
using UnityEngine;
using UnityEngine.Events;
using CaldaDor.UI;
namespace CaldaDor.Controller
{
	public class AnimationController
	{

		public static void createAnimation(GameObject go, Node n, float durationInSec)
		{
			// A non-positive duration only logs a warning; the animation is still built with it.
			if (durationInSec <= 0)
			{
				Debug.LogWarning("The durationInSec must be greater than 0!");
			}

			if (n.animationKeyFrames != null)
			{
				HoloAnimation anim = go.aEx_GetOrAddComponent<HoloAnimation>();
				anim.createAnimationFromNode(n, durationInSec);
			}
		}

		public static UnityAction createAnimationForJsonCommand(InfoTextTables tables, GameObject target)
		{
			TextBox box = target.aEx_GetOrAddChild("TextBoxUi").aEx_GetOrAddComponent<TextBox>();
			box.setContent(tables);
			return () =>
			{
                Debug.Log("show TextBox For JsonCommand"); 
                TextBox.showTextBox(box, target);
			}; 
		}
	}
}
