/*
 * Shows the manual capture procedure for a project and its tour. The screen has two icons and an
 * instruction to take a picture and then tap its spot on the sheet. A Start button opens the
 * floor-plan HUD. The project and tour given to the constructor are kept only to be passed to that
 * HUD.
 */
using RenraVo;
using RenraVo.SimpleUi;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

namespace GalroLia
{
    public class ManualProcedureInfoUI : UiScreen
    {
        CaldaDor.DataModel.Project p;
        SlideContainer tour;

        public ManualProcedureInfoUI(CaldaDor.DataModel.Project p, SlideContainer tour)
        {
            this.p = p;
            this.tour = tour;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            var content = f.newDefaultVerticalContainer(target);
            var toolbar1 = f.newActionbar(ui, "Procedure", TextAnchor.MiddleLeft);
            content.addChild(toolbar1);

            var panel = content.addChild(f.newVerticalPanel(8, 5));
            var abstractPanel = panel.addChild(f.newHorizontalPanel());
            abstractPanel.addChild(f.newImage("UcJobWalk/Icons/ic_theta_01", imageWidth: 120));
            abstractPanel.addChild(f.newImage("UcJobWalk/Icons/ic_waypoint", imageWidth: 120));
            panel.addChild(
                f.newTextCaption(
                    "Take a picture with your 360° camera and mark its location by tapping the corresponding spot on the sheet. Repeat this until all pictures are taken",
                    20, TextAnchor.MiddleCenter));
            panel.addChild(f.newPlaceholder(1, 8));
            panel.addChild(
                f.newButton("Start >>", 0.5f, JWConstants.accentColor, a =>
                {
                    // The HUD gets the same project and tour with false as its third argument, as
                    // the WiFi procedure screen also passes.
                    ui.show(new FloorplanManagerHud(p, tour, false));
                }));
        }
    }
}
