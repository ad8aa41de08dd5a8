/*
 * Tells the user that their account cannot upload unlisted tours and offers two choices. Uploading
 * as public saves and closes the screen, sets the project's access level to public and starts the
 * upload. That upload uses the tour, connection flag and user given to the constructor. Upgrading
 * records an analytics event, opens the pricing page and closes the screen as cancelled. A cancel
 * listener on the screen's target marks the project with an upload error.
 */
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
    public class UnlistedUpgradeUI : UiScreen
    {
        /// <summary>
        /// The user, the connection flag and the tour are kept only to be passed to
        /// TourSyncHelper.uploadProject.
        /// </summary>
        private CaldaDor.DataModel.HoloUser holoUser;
        private bool iNetAvailable;
        private CaldaDor.DataModel.Project project;
        private SlideContainer slideContainer;

        public UnlistedUpgradeUI(CaldaDor.DataModel.Project project, SlideContainer slideContainer,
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

            var panel = content.addChild(f.newVerticalPanel(3, 25));
            panel.addChild(f.newTextCaption($"Project name: {project.name}"));
            panel.addChild(f.newPlaceholder(0.3f));
            panel.addChild(f.newText("It seems like your current account doesn't allow you to upload unlisted tours."));
            panel.addChild(f.newPlaceholder(0.3f));
            panel.addChild(f.newText("Please note: Public Tours will be listed on the ZenteRio Explore page and accessible by everyone"));
            panel.addChild(f.newPlaceholder(0.3f));
            var horizontalPanel = panel.addChild(f.newHorizontalPanel(10));

            var uploadPublicBtn = f.newBorderlessButton("UPLOAD AS PUBLIC", a =>
            {
                // The access level is set after the screen closes and before the upload starts, so
                // the project is uploaded as public.
                ui.saveAndCloseScreen();
                project.accessLevel = "public";
                TourSyncHelper.uploadProject(project, slideContainer, iNetAvailable,
                    holoUser);
            });
            var upgradeBtn = f.newBorderlessButton("UPGRADE NOW", a =>
            {
                // The analytics event is recorded before the pricing page opens and the screen is
                // cancelled.
                CyneZo.AnalyticsHelper.TrackScreenEvent(
                    nameof(UnlistedUpgradeUI), "upgrade", nameof(UnlistedUpgradeUI));
                ShareHelper.openUrl(CaldaDor.Constants.pricingPageUrl);
                ui.cancelAndCloseScreen();
            });
            
            horizontalPanel.addChild(uploadPublicBtn);
            horizontalPanel.addChild(upgradeBtn);

            var accessLevelListener = target.AddComponent<OnCancelListener>();
            // This handler overwrites the project's status with an upload error that asks the user
            // to refresh, then returns true.
            accessLevelListener.onCancel = () =>
            {
                project.setStatusToUploadError("Access level is not valid. Click refresh to try again");
                return true;
            };
        }
    }
}
