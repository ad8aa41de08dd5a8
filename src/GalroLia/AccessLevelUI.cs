/*
 * Builds a screen where the user picks a project's access level, "unlisted" or "public", from a
 * radio group, then confirms with UPLOAD or CANCEL. Each radio callback writes its level straight
 * into project.accessLevel through updateProject. Choosing unlisted is checked against a stored
 * permission flag, but only once the user is logged in and hasInternet is true. A lifecycle
 * listener sets hasInternet and refreshes that flag from the logged-in user. Until that
 * asynchronous check finishes, the unlisted choice is accepted without any permission check.
 */
using System;
using CaldaDor;
using CaldaDor.UI;
using CaldaDor.DataModel;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi;
using JalmeRia;
using Boxit2;
using UcDropbox;

namespace GalroLia
{
    class AccessLevelUI : UiScreen
    {
        Action onSaveDone;
        Project project;
        /// <summary>
        /// Starts false and is only set by the lifecycle callback in createUi, so the unlisted gate
        /// below is skipped until that callback has run with a connection.
        /// </summary>
        bool hasInternet;

        public AccessLevelUI(Project tour, Action onSaveDone)
        {
            project = tour;
            this.onSaveDone = onSaveDone;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            GameObject parent = f.newDefaultVerticalContainer(target);

            parent.aEx_addChild(f.newActionbar("Set Access Level", JWConstants.toolbar, ui));
            GameObject container = parent.aEx_addChild(f.newVerticalPanel(8f, 24));

            container.aEx_addChild(f.newTextCaption("Project: '" + project.name + "'"));

            GameObject toggleGroup = container.aEx_addChild(f.newVerticalPanel(8f, 0));
            f.setupAsToggleRadioGroup(toggleGroup);

            GameObject unlistedText = f.newTextCaption("Unlisted");
            GameObject someUnlistedText = unlistedText.aEx_addChild(f.newTextCaption("Unlisted Tours will only be accessible by users with the link", 14));

            // The callback's bool is whether this button became selected; its return value is
            // handed back to the radio button.
            toggleGroup.aEx_addChild(f.newRadioButton(unlistedText, project.isUnlistedProject(), (isUnlistedProject) =>
            {

                // Example: offline, or the connectivity check not yet finished, makes hasInternet
                // false, so this block is skipped and the level changes to "unlisted" straight
                // away.
                if (isUnlistedProject && UserManager.Instance.isUserLoggedIn() && hasInternet)
                {

                    if (!JobWalkSettings.getUserIsAllowedToCreateUnlistedProjects())
                    {
                        showYouNeedToUpgradeDialog(ui, f, () => {

                            Debug.LogError("TODO now the user has to confirm the access level ui again");

                        }, project);

                        // Returning false skips updateProject, so accessLevel keeps its previous
                        // value; every other path returns true.
                        return false;
                    }

                }

                // On deselection nothing is written; the public button's callback sets its own
                // level.
                if (isUnlistedProject)
                {
                    updateProject("unlisted");
                }


                return true;
            }));


            var publicText = f.newTextCaption("Public");
            var somePublicText = publicText.aEx_addChild(f.newTextCaption("Public Tours will be listed on ZenteRio Explore page and accessible by everyone", 14));

            toggleGroup.aEx_addChild(f.newRadioButton(publicText, project.isPublicProject(), (isPublicProject) =>
            {

                if (isPublicProject)
                {
                    updateProject("public");
                }

                return true;
            }));
            container.aEx_addChild(f.newPlaceholder(0.6f));

            container.aEx_addChild(addOKButtonV2(ui, f));

            // Runs the connectivity check from the screen's lifecycle listener. hasInternet is
            // only ever set to true here, and only when connected and logged in. The user's
            // permission is then saved into JobWalkSettings, which is the value the unlisted gate
            // reads.
            target.aEx_GetOrAddComponent<RenraVo.SimpleUi.Controls.LifecycleListener>().setup(() =>
            {
                InternetConnectionHelper.hasInternet((inetViaWifi) =>
                {
                    if (inetViaWifi && UserManager.Instance.isUserLoggedIn())
                    {
                        hasInternet = inetViaWifi;

                        UserManager.Instance.getLoggedInUser(ui, (holoUser) =>
                        {

                            if (holoUser != null)
                            {
                                // A null user leaves the previously stored permission unchanged.
                                JobWalkSettings.saveUserIsAllowedToCreateUnlistedProjects(holoUser.isAllowedToCreateUnlistedProjects(project));

                            }
                        });

                    }

                }, 2.5f);
            });
        }

        void updateProject(string newAccessLevel)
        {
            project.accessLevel = newAccessLevel;
        }


        /// <summary>
        /// The first lambda fills the dialog body. "UPGRADE NOW" marks the project's upload as
        /// failed with a refresh hint and opens the pricing page. "Cancel" is given no action.
        /// </summary>
        static void showYouNeedToUpgradeDialog(SimpleUiScreen ui, SimpleUiFactory f, Action callback, Project proj)
        {
            DialogBoxOverlay.showOverlay((dialogUi, df, vP) =>
            {
                vP.aEx_addChild(df.newTextCaption("Unlisted Tours are only available for Premium Accounts:"));
                var someGO = getMoreInfoTextGO(df);
                vP.aEx_addChild(someGO);
            }, "UPGRADE NOW", () =>
            {
                HoloManagerExtensions.setStatusToUploadError(proj, "Access level is not valid. Click refresh to try again");
                ShareHelper.openUrl(Constants.pricingPageUrl, true);
            }, "Cancel");

        }


        /// <summary>
        /// The caption opens the pricing page when clicked; this is how the dialog body links to
        /// more information.
        /// </summary>
        private static GameObject getMoreInfoTextGO(SimpleUiFactory f)
        {
            GameObject moreInfo = f.newTextCaption("More information", JWConstants.toolbar, 14, TextAnchor.MiddleLeft);

            var lowerText = moreInfo.GetComponent<Text>();

            f.setOnClick(moreInfo, (a) =>
            {
                Application.OpenURL(Constants.pricingPageUrl);
            });

            return moreInfo;
        }


        /// <summary>
        /// This variant calls onSaveDone only when saveAndCloseScreen returns true; createUi uses
        /// the V2 variant.
        /// </summary>
        [Obsolete("use v2 instead")]
        private GameObject addOKButtonV1(SimpleUiScreen ui, SimpleUiFactory f)
        {
            f.colorButtonText = JWConstants.white;

            GameObject buttons = f.newHorizontalPanel();
            buttons.aEx_addChild(f.newPlaceholder(0.7f));
            buttons.aEx_addChild(f.newButton("OK", 0.3f, JWConstants.accentColor, (a) =>
            {
                if (ui.saveAndCloseScreen())
                {
                    onSaveDone();
                }

            }));

            buttons.aEx_addChild(f.newPlaceholder(0.1f));

            return buttons;
        }

        /// <summary>
        /// UPLOAD calls onSaveDone right after saveAndCloseScreen without looking at its result.
        /// CANCEL records "Upload canceled" as the project's upload error before closing the
        /// screen.
        /// </summary>
        private GameObject addOKButtonV2(SimpleUiScreen ui, SimpleUiFactory f)
        {

            GameObject buttons = f.newHorizontalPanel();
            buttons.aEx_addChild(f.newPlaceholder(0.5f));

            buttons.aEx_addChild(f.newCancelOkButtonsV2(
                ui,
                "UPLOAD", () =>
                {
                    ui.saveAndCloseScreen();
                    onSaveDone();
                },
                "CANCEL", () =>
                {

                    HoloManagerExtensions.setStatusToUploadError(project, "Upload canceled");

                    ui.cancelAndCloseScreen();
                }
                ));

            return buttons;

        }
    }
}
