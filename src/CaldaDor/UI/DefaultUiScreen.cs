using RenraVo.SimpleUi;
using UnityEngine;

namespace CaldaDor.UI
{
	// A screen filled before it is shown: getVerticalPanel gives the panel to fill (made with the given
	// factory), createUi puts it on the screen.
	public class DefaultUiScreen : UiScreen
	{
		private GameObject panel;

		public GameObject getVerticalPanel(SimpleUiFactory f)
		{
			if (panel == null) panel = f.newVerticalPanel();
			return panel;
		}

		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
		{
			target.aEx_addChild(getVerticalPanel(f));
		}
	}
}
