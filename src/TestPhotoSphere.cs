/*
 * On enable, adds a TestPhotoSphereUI to the shared MainScreen object. Its createUi opens the
 * camera-connection screen ConnectCamInfoUIV2 with a null argument on that same screen.
 */
using CaldaDor.DataModel;
using GalroLia;
using GalroLia.Osc;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;

public class MainTestPhotoSphere : MonoBehaviour
{
    void OnEnable()
    {
        getMainScreen().gameObject.aEx_GetOrAddComponent<TestPhotoSphereUI>();
    }

    /// <summary>
    /// Finds or creates the "MainScreen" singleton object with its SimpleUiScreen.
    /// </summary>
    public static SimpleUiScreen getMainScreen()
    {
        GameObject scrGO = Singleton.aEx_GetOrAddGOSingleton("MainScreen");
        return scrGO.aEx_GetOrAddComponent<SimpleUiScreen>();
    }
}

public class TestPhotoSphereUI : MonoBehaviour, UiScreen
{
    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
    {
        ui.show(new ConnectCamInfoUIV2(null), false);
    }
}
