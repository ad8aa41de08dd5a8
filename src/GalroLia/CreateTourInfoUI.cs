/*
 * Shows the introductory screen for creating a tour: an icon, two captions and a START button that
 * saves and closes the screen. It also clears handlers for the "OnChooseFloorplan" event. Whenever
 * the screen resumes, every listener of that event is removed, and on destroy the target's own
 * listener is removed, so no floorplan handler is left registered while this screen is active.
 */
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI.Helper;
using CaldaDor.UI;
using ZentaFen.Controller;
using UnityEngine;
using UnityEngine.Events;
using CaldaDor.DataModel;

namespace GalroLia {
  public class CreateTourInfoUI : UiScreen {
    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
      GameObject vMain = f.newDefaultVerticalContainer(target);
      GameObject obj = f.newActionbar("JobWalk App", JWConstants.toolbar, ui);
      vMain.aEx_addChild(obj);

      GameObject verticalPanel = vMain.aEx_addChild(f.newVerticalPanel(40f));
      GameObject gameObject = verticalPanel.aEx_addChild(f.newImage("GalroLia/Icons/ic_theta_waypoint_white", 200f, iconSize: 175f));
      verticalPanel.aEx_addChild(f.newTextCaption("Easily create virtual tours on site while you are there."));
      verticalPanel.aEx_addChild(f.newTextCaption("Take 360° images, mark their positions on a sheet and lean back while your virtual tour is created automatically."));
      verticalPanel.aEx_addChild(f.newButton("START", 0.6f, (_) => ui.saveAndCloseScreen()));

      target.aEx_GetOrAddComponent<RenraVo.SimpleUi.Controls.LifecycleListener>().setup(onResume: () =>
        {
          EventBus.RemoveAllEventListenersForEvent("OnChooseFloorplan");
        },
        onDestroy: () =>
        {
        EventBus.RemoveEventListener(target, "OnChooseFloorplan");
        });
    }
  }

}
