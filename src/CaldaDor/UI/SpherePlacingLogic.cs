using RenraVo.SimpleUi.Controls;
using UnityEngine;

namespace CaldaDor.UI
{
	// Marks an object for a SphereUi: its size (world units) spaces the sphere; it grows in when shown.
	public class SpherePlacingLogic : MonoBehaviour
	{
		// the world size of the 3D cards of the menus
		public const float DEFAULT_SIZE = 4f;
		public float size = DEFAULT_SIZE;

		public static GameObject wrapWithAnimation(GameObject content, float scale = DEFAULT_SIZE)
		{
			var wrapper = new GameObject("SpherePlacing " + content.name);
			wrapper.AddComponent<SpherePlacingLogic>().size = scale;
			wrapper.aEx_addChild(content);
			wrapper.AddComponent<FadeInViaScaleAnimation>();
			return wrapper;
		}
	}
}
