/*
 * Supplies the holo player's hooks for the shared project list. Header and empty-list hooks return
 * false, web sync runs both when the list is enabled and when it is disabled, a clicked item opens
 * a details screen, and the online project list is returned as it came in. The footer gets a
 * user-information button. Its screen shows a logout button or generates the login UI, and keeps a
 * hidden login button that a LifecycleListener reveals while no user is logged in.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Controls;
using JalmeRia;
using RenraVo.SimpleUi;
using ZentaFen;
using ZentaFen.Controller;
using CaldaDor.Controller;
using CaldaDor.DataModel;
using CyneZo;

namespace CaldaDor.UI
{
	public class HoloPlayerMainListEvents : ProjectMainListEvents
	{
		public bool ConfigureHeader(SimpleUiScreen ui, SimpleUiFactory f, GameObject headerActionBar, bool listIsEmpty)
		{
			return false;
		}

		public bool forceDownloadAllAssets()
		{
			return true;
		}

		public bool NextScreenToShowOnItemClicked(SimpleUiScreen ui, Project project)
		{
			// Opens the details screen for the clicked project together with its controller.
			ui.show(new HoloDetailsScreen(project, new RALLARENHoloDetailsScreenController()));
			return true;
		}

		public bool OnDisableMainList(GameObject mainListGO, Action OnSyncToursWithWeb)
		{
			// Sync is triggered when the list is disabled as well as when it is enabled.
			OnSyncToursWithWeb.InvokeIfNotNull();
			return true;
		}

		public bool OnEnableMainList(SimpleUiScreen ui, GameObject mainListGO, Action OnSyncToursWithWeb)
		{
			OnSyncToursWithWeb.InvokeIfNotNull();
			return true;
		}

		public bool OnProjectListEmpty(SimpleUiScreen ui)
		{
			return false;
		}

		public bool fillFooterUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject footer, CrudListFactory.CrudListConfig config)
		{
			footer.aEx_addChild(config.newIconButtonWithText(f, "RenraVo/SimpleUi/Icons/white/toolbar/user168", "User Information", (GameObject a) =>
			{
				ui.show(newUserInfoScreen);
			}));

			return true;
		}

		public static void newUserInfoScreen(SimpleUiScreen sui, SimpleUiFactory f, GameObject starget)
		{
			GameObject container = f.newDefaultVerticalContainer(starget);
			GameObject actionbar = container.aEx_addChild(f.newActionbar(sui, "User Information", true));

			// A logged-in user gets a logout button; otherwise the login UI is generated at once,
			// and this screen is saved and closed once a user logs in.
			if (UserManager.Instance.isUserLoggedIn())
			{
				//show logout button
				container.aEx_addChild(newLogoutButton(sui, f));
			}
			else
			{
				UserManager.Instance.generateLoginUi(sui,
					(HoloUser loggedinUser) =>
					{
						sui.saveAndCloseScreen();
					});
			}

			//"Login to HoloBuilder" button should just lead to the "UserManager.Instance.generateLoginUI"
			GameObject loginToHolobuilderButt = container.aEx_addChild(f.newBorderlessButton("Login to HoloBuilder", 1, (GameObject a) =>
			{
				UserManager.Instance.generateLoginUi(sui,
					(HoloUser loggedinUser) =>
					{
						sui.saveAndCloseScreen();
					});
			}));
			// Starts hidden; the listener below shows it on enable only while nobody is logged in
			// and hides it again on disable.
			loginToHolobuilderButt.aEx_SetActive(false);

			starget.AddComponent<LifecycleListener>().setup(() =>
			{
				if (!UserManager.Instance.isUserLoggedIn())
				{
					loginToHolobuilderButt.aEx_SetActive(true);
				}
			},
			() =>
			{
				loginToHolobuilderButt.aEx_SetActive(false);
			});
		}

		private static GameObject newLogoutButton(SimpleUiScreen ui, SimpleUiFactory f)
		{
			// The label includes the logged-in user's mail address, so this button is built only
			// on the logged-in branch.
			return f.newBorderlessButton("Logout from HoloBuilder \n("+UserManager.Instance.loggedInUser.mailAddress+")", 1, (GameObject a) =>
			{
				string keyLogoutInProgress = "logoutInProgress";
				// Progress runs from 0 to 100 under one key, so both outcomes complete the same
				// indicator.
				RenraVo.SimpleUi.Util.ProgressScreen.showProgress(keyLogoutInProgress, 0, true);
				
				InternetConnectionHelper.isInternetAvailable(true,
					(bool inetViaWifi) =>
					{
						// Logout is attempted only when the connectivity check reports true;
						// otherwise the progress is completed and a toast explains why.
						if (inetViaWifi)
						{
							//only logout if we have internet available
							UserManager.Instance.logoutV2((bool logoutWorked) =>
							{
								// The screen closes whatever logoutWorked reports.
								RenraVo.SimpleUi.Util.ProgressScreen.showProgress(keyLogoutInProgress, 100, true);
								ui.saveAndCloseScreen();
							});
						}
						else
						{
							RenraVo.SimpleUi.Util.ProgressScreen.showProgress(keyLogoutInProgress, 100, true);
							global::SimpleUi.UI.Toast.show("Can't logout. Check the internet connection!");
						}
					});
			});
		}

		public List<Pair<Project, Boolean>> filterAccessToOnlineProjects(List<Pair<Project, Boolean>> onlineProjects)
		{
			// Returns the same list, so every online project stays in it.
			return onlineProjects;
		}
	}
}
