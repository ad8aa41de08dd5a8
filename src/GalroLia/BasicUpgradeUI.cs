/*
 * Builds a screen telling the user that their account cannot upload projects. It shows the project
 * name, a message and one button. The button records an analytics event, opens the pricing page
 * and closes the screen as cancelled. A cancel listener on the screen's target marks the project
 * with an upload error.
 */
using RenraVo.SimpleUi.UI.ListUi;
using ZentaFen.Controller;
using CaldaDor;
using CaldaDor.DataModel;
using GalroLia;
using JalmeRia;
using RenraVo;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GalroLia {
    public class BasicUpgradeUI : UiScreen
    {
        private CaldaDor.DataModel.HoloUser holoUser;
        private bool iNetAvailable;
        private CaldaDor.DataModel.Project project;
        private SlideContainer slideContainer;

        public BasicUpgradeUI(CaldaDor.DataModel.Project project, SlideContainer slideContainer,
            bool iNetAvail, CaldaDor.DataModel.HoloUser holoUser)
        {
            this.project = project;
            this.slideContainer = slideContainer;
            iNetAvailable = iNetAvail;
            this.holoUser = holoUser;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            var content = f.newDefaultVerticalContainer(target);
            var actionbar = f.newActionbar("Upgrade Plan", JWConstants.toolbar, ui);
            content.addChild(actionbar);

            // The panel values 3 and 25 go straight to the factory. The 0.3 placeholders add gaps
            // between the caption, the message and the button row.
            var panel = content.addChild(f.newVerticalPanel(3, 25));
            panel.addChild(f.newTextCaption($"Project name: {project.name}"));
            panel.addChild(f.newPlaceholder(0.3f));
            panel.addChild(f.newText("It seems like your current account doesn't allow you to upload any projects."));
            panel.addChild(f.newPlaceholder(0.3f));
            var horizontalPanel = panel.addChild(f.newHorizontalPanel(10));

            // The analytics event is recorded before the pricing page opens, and the screen is
            // then closed by cancelling rather than saving.
            var upgradeBtn = f.newBorderlessButton("UPGRADE NOW", a =>
            {
                CyneZo.AnalyticsHelper.TrackScreenEvent(
                    nameof(BasicUpgradeUI), "upgrade", nameof(BasicUpgradeUI));
                ShareHelper.openUrl(CaldaDor.Constants.pricingPageUrl);
                ui.cancelAndCloseScreen();
            });
            horizontalPanel.addChild(upgradeBtn);

            // This handler is attached to the screen's target object. It overwrites the project's
            // status with an upload error that asks the user to refresh, then returns true.
            var accessLevelListener = target.AddComponent<OnCancelListener>();
            accessLevelListener.onCancel = () =>
            {
                project.setStatusToUploadError("Access level is not valid. Click refresh to try again");
                return true;
            };
        }
    }
}
