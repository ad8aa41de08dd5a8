/*
 * Explains the WiFi camera procedure: place the camera, then tap its location on the sheet to
 * trigger it. OK opens the floor-plan HUD for the project and tour. The constructor marks the tour
 * as using a 360 camera when an OSC API instance with an active session exists.
 */
using CaldaDor.DataModel;
using GalroLia.Osc;
using RenraVo;
using RenraVo.SimpleUi;
using UnityEngine;
using UnityEngine.Events;

namespace GalroLia
{
    public class StepInfoProcedureViaWiFi : UiScreen
    {
        private Project proj;
        private SlideContainer tour;
        
        public StepInfoProcedureViaWiFi(Project proj, SlideContainer tour)
        {
            this.proj = proj;
            this.tour = tour;
            
            // Both the instance and its session must be non-null. Otherwise usingCam360 is left
            // unchanged rather than set to false.
            if (OscApi.instance(false) != null && OscApi.instance(false).GetSession() != null)
                this.tour.usingCam360 = true;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            var content = f.newDefaultVerticalContainer(target);

            var toolbar = f.newActionbar(ui, "Procedure", TextAnchor.MiddleLeft);
            content.addChild(toolbar);

            var transparentPanel = content.addChild(f.newVerticalPanel(48, 48));
            transparentPanel.addChild(
                f.newImage("UcJobWalk/Icons/ic_theta_waypoint_white", 200, null, 175));

            transparentPanel.addChild(f.newTextCaption("1. Place your 360° camera"));

            transparentPanel.addChild(f.newTextCaption("2. Tap the corresponding location on your sheet. \n"
                                                       + "The tap will trigger the camera"));
            
            var horizontalPanel = transparentPanel.addChild(f.newHorizontalPanel());
            horizontalPanel.addChild(f.newPlaceholder(0.7f));
            horizontalPanel.addChild(f.newButton("OK", 0.3f, JWConstants.accentColor, a =>
            {
                // The HUD gets the project and tour stored by the constructor, including any
                // usingCam360 change made there.
                ui.show(new FloorplanManagerHud(proj, tour, false));
            }));
            horizontalPanel.addChild(f.newPlaceholder(0.1f));
            transparentPanel.addChild(horizontalPanel);
        }
    }
}
