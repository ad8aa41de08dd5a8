/*
 * Shows a black splash screen while it signs the user in and picks one archived project to
 * download. createUi builds the logo and caption, then defers setupLoginProcess to a later frame
 * through MonoCommandFactory. The login path asks UserManager for the logged-in user and fetches
 * archived projects from HoloRestHelper. It hands the first project whose archivingState is
 * "ARCHIVED_READY_TO_DOWNLOAD" to AfterLifeHelper.downloadProjectAssets. When no project
 * qualifies, an overlay explains why and a button to log in as another user is added to vertPanel.
 */
using System;
using System.Linq;
using System.Threading;
using CaldaDor;
using CaldaDor.DataModel;
using CaldaDor.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace UcAfterLife
{
    public class AfterLifeLoginProcessUi : UiScreen
    {
        private string jsession = null;
        /// <summary>
        /// Carried over to the screen that is recreated after a user switch.
        /// </summary>
        private bool checkLocalProjs;

        public AfterLifeLoginProcessUi(bool checkLocalProj = false)
        {
            this.checkLocalProjs = checkLocalProj;
        }

        /// <summary>
        /// Assigned in createUi and later extended by showSwitchAccountButton, so that method needs
        /// createUi to have run first.
        /// </summary>
        private GameObject vertPanel;

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            target.GetOrAddComponent<Image>().color = Color.black;
            vertPanel = f.newDefaultVerticalContainer(target, f.defaultSpacing, f.defaultPadding);

            //empty space at top
            vertPanel.addChild(f.newPlaceholder());

            //logo
            f.initTransformStretchMiddle(vertPanel.addChild(f.newImage("CaldaDor/Icons/ic_newHB", 1, null, 200)));
            //space between
            vertPanel.addChild(f.newPlaceholder());

            //text under logo
            vertPanel.addChild(f.newTextCaption("Trying to connect with ZenteRio..."));

            vertPanel.addChild(f.newPlaceholder());

            // Moves the login work out of createUi, so the screen built above exists before
            // setupLoginProcess starts.
            MonoCommandFactory.execOnNextFrame(ui, () =>
                {
                    setupLoginProcess(ui, f);
                }, 1, 1);

            
        }

        private void setupLoginProcess(SimpleUiScreen ui, SimpleUiFactory f)
        {
            // The result of registering the "holo" protocol is stored, but login starts whether or
            // not registration succeeded.
            bool success = SystemHelper.registerURLCallbackProtocolForWindows("holo");
            startLoginProcess(ui, f);

            //workaround to let UiScreen.show(ThisScreen) call something once it reopens ThisScreen, because on Android, if registered, it will close your app/open the ui from the scratch.
            new Future<bool> ().setTask (() => {
                // The returned true only keeps the future's result non-null, and nothing here
                // reads it.
                Thread.Sleep (8000);
                //do nothing, return something to be not null
                return true;
            }).startTask ();
        }

        private void startLoginProcess(SimpleUiScreen ui, SimpleUiFactory f)
        {
            // A null user ends the flow with no message on this screen.
            UserManager.Instance.getLoggedInUser(ui, user => {
                if(user != null)
                {
                    getTheProjectThatIsReadyToDownload(ui, projId => 
                    {
                        AfterLifeHelper.downloadProjectAssets(ui, projId);
                    });    
                }
            });
        }

        private void getTheProjectThatIsReadyToDownload(SimpleUiScreen ui, Action<string> OnSucc)
        {
            HoloRestHelper.getArchivedProjects(archivedProjs => {
                if(archivedProjs.isNullOrEmpty() == false)
                {
                    // Find takes the first match in list order, so with several ready projects
                    // only the earliest listed one is downloaded. Each project's archivingState
                    // must be non-null for Equals to be called.
                    Project archivedProj = archivedProjs.Find(p => {
                        return p.archivingState.Equals("ARCHIVED_READY_TO_DOWNLOAD");
                    });
                    if(archivedProj == null){
                        TransparentOverlay.showOverlay (showErrorThatUserHasNoReadyToDownloadHolos);
                        showSwitchAccountButton (ui);
                        return;
                    }
                    OnSucc.InvokeIfNotNull<string>(archivedProj.id);
                }
                else{
                    TransparentOverlay.showOverlay (showErrorThatUserHasNoArchivedProjects);
                    showSwitchAccountButton (ui);
                    return;
                }
            }, error => {
                Log.e("error retriving archived projects: " + error + ", for user: " + UserManager.Instance.loggedInUser);
                // Unlike the two empty-result cases, a request error shows its overlay without
                // adding the switch-account button.
                TransparentOverlay.showOverlay((_ui, f, target) => {
                    target.addChild(f.newTextCaption("An error happened loading your archived projects"));
                    f.initTransformStretchMiddle(target.addChild(f.newText("Error code: " + error)));
                });
            });
        }

        private void showSwitchAccountButton(SimpleUiScreen ui){
            if (vertPanel.GetChild ("Switch user") == null) {
                vertPanel.addChild (ui.uiFactory.newButton ("Login as different user", a => {
                    // After logout a new login screen is shown with the same checkLocalProjs
                    // value, which restarts the whole flow from createUi.
                    UserManager.Instance.logoutV2(b => 
                    {
                        ui.show(new AfterLifeLoginProcessUi(checkLocalProjs));
                    });
                }));
            }
        }

        /// <summary>
        /// Both overlay builders read loggedInUser.mailAddress, so they rely on a user still being
        /// logged in. That holds on the path from startLoginProcess, which only fetches projects
        /// for a non-null user.
        /// </summary>
        private static void showErrorThatUserHasNoReadyToDownloadHolos(SimpleUiScreen ui, SimpleUiFactory f, GameObject target){
            target.addChild(f.newTextCaption("None of your projects are waiting to be downloaded at the moment"));
            f.initTransformStretchMiddle(target.addChild(f.newText("Logged in as " + UserManager.Instance.loggedInUser.mailAddress)));
            f.initTransformStretchMiddle(target.addChild(f.newText("Please go to app.tours.example first and open your archived projects. There you can select a project to download.")));
        }
        private static void showErrorThatUserHasNoArchivedProjects(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            target.addChild(f.newTextCaption("None of your projects is archived yet"));
            f.initTransformStretchMiddle(target.addChild(f.newText("Logged in as " + UserManager.Instance.loggedInUser.mailAddress)));
            f.initTransformStretchMiddle(target.addChild(f.newText("Please go to app.tours.example first and archive the project you want to download.")));
        }
    }
}
