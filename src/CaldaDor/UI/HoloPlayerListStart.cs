using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using ZentaFen.Controller;

namespace CaldaDor.UI
{
    // Start of the player's project list: ProjectMainList with the player's list controller.
    public class HoloPlayerListStart : MonoBehaviour
    {
        void OnEnable()
        {
            MainThread.getInstance();
            ProjectMainList.showProjectMainList(SimpleUiScreen.getOrAddScreen("MainScreen"), new HoloPlayerMainListEvents());
        }
    }
}
