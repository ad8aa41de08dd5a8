/*
 * A redirect screen that, one update after being built, fetches the logged-in user and moves on to
 * the project main list. The class is marked obsolete with error set to true, so any code that
 * references it fails to compile.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using CaldaDor;
using CaldaDor.UI;
using CaldaDor.DataModel;
using JalmeRia;
using ZentaFen;
using ZentaFen.Controller;

namespace GalroLia {

  [System.Obsolete("use LoginHelper in JWHelperClass instead", true)]
  public class LoginInfoUI : UiScreen {

    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
      GameObject vMain = f.newDefaultVerticalContainer(target);
      vMain.aEx_addChild(f.newActionbar("Redirecting...", JWConstants.toolbar, ui, true));

      vMain.aEx_addChild(f.newPlaceholder(0.3f));
      vMain.aEx_addChild(f.newTextCaption("Redirecting automatically. Please wait...", 20, TextAnchor.MiddleCenter));

      target.execOnNextUpdate(() => this.loginUserAndTryToUploadAllToursAsHolos(ui));
    }

    /// <summary>
    /// The user callback is moved onto the main thread before it touches settings and UI. With a
    /// user, it turns on logout, saves the unlisted-projects permission and starts the internet
    /// check using the WiFi-only upload preference. It then clears history and opens the main list
    /// without waiting for that check. With null, it calls itself again, with no delay or retry
    /// limit here.
    /// </summary>
    private void loginUserAndTryToUploadAllToursAsHolos(SimpleUiScreen ui) {
      UserManager.Instance.getLoggedInUser(ui, (holoUser) => {
        MainThread.InvokeAsync(() =>
        {
          Debug.Log("Next checking if allowed to create and upload..");
          if (holoUser != null) {
            if (!JobWalkSettings.getLogoutEnabled())
            {
                JobWalkSettings.setLogoutEnabled(true);
            }

            Debug.Log("logged in user: " + holoUser.name);

            JobWalkSettings.saveUserIsAllowedToCreateUnlistedProjects(holoUser.isAllowedToCreateUnlistedProjects());

            InternetConnectionHelper.isInternetAvailable(JobWalkSettings.getUploadSettingsWiFiOnlyEnabled(), inetViaWifi => {
              this.checkInternetToUploadHolo(inetViaWifi);
            });

            ui.clearHistory();
            ProjectMainList.showProjectMainList(ui, new JobWalkMainListEvents());
          }
          else {
            Debug.Log("user is null, will try to login again!");
            this.loginUserAndTryToUploadAllToursAsHolos(ui);
          }
        });
      });
    }

    /// <summary>
    /// When internet is available, gathers tours whose status is PENDING_UPLOAD and returns early
    /// if there are none.
    /// </summary>
    private void checkInternetToUploadHolo(bool internetAvailable) {
      if (internetAvailable) {
        List<Project> projectsPendingUpload = ProjectStatusManager.getToursWithStatus(HoloStatus.PENDING_UPLOAD).ToList();
        if (projectsPendingUpload.isNullOrEmpty()) {
          return;
        }
      }
    }
  }
}
