/*
 * On enable, hooks a disable logger onto the singletons master object. It then shows TestToastUI
 * in a SimpleUiScreen on the singleton object named targetUiName. That UI has one button that
 * shows a toast, and it logs its own enable and disable events with its scene path and active
 * state.
 */
using RenraVo.SimpleUi.UI;
using UnityEngine;
using UnityEngine.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI.Animations;


public class ToastOnEnable : MonoBehaviour 
{
	public string	targetUiName = "AAA";

	void OnEnable () 
	{
		// Uses AddComponent rather than get-or-add, so each enable attaches one more listener.
		Singleton.getSingletonsMasterGo().AddComponent<LifecycleListener>().setup(null, () =>
		{
			Log.e("singletonsContainer was DISABLED!");
		});

		showToastUi();
	}

	public void showToastUi()
	{
		Singleton.aEx_GetOrAddGOSingleton(targetUiName).aEx_GetOrAddComponent<SimpleUiScreen>()
			.show(new TestToastUI(), false);
	}

	public void OnDisable()
	{
		Log.e("Toast OnDisable");
	}

	private class TestToastUI : UiScreen {
		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
		{
			var content = f.newDefaultVerticalContainer(target);
			content.aEx_addChild(f.newButton("start toast!", (GameObject b) =>
			{
				SimpleUi.UI.Toast.show("blub blub");
			}));

			target.AddComponent<LifecycleListener>().setup(()=>
			{
				Log.e("OnEnable " + target.aEx_getPathInScene() + ", target.activeSelf=" + target.activeSelf + ", target.activeInHierarchy=" + target.activeInHierarchy); 
			}, ()=>{
				Log.e("OnDisable " + target.aEx_getPathInScene() + ", target.activeSelf=" + target.activeSelf + ", target.activeInHierarchy=" + target.activeInHierarchy); 
			});

		}
	}

}
