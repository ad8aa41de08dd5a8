using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace UcAfterLife
{
    // Start of the offline viewer: the offline project list, with the login splash in front of it.
    public class AfterLifeStart : MonoBehaviour
    {
        void OnEnable()
        {
            MainThread.getInstance();
            var ui = SimpleUiScreen.getOrAddScreen("MainScreen");
            ui.show(new OfflineViewerMainScreenUI());
            ui.show(new AfterLifeLoginProcessUi(true));
        }
    }
}
