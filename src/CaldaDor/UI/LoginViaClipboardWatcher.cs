/*
 * Checks candidate login codes from the clipboard or the QR scanner against the server and passes
 * the resulting user to a callback. A code is tried only if it is longer than 10 characters,
 * contains no space and has not been rejected before. The code is installed as the JSESSIONID
 * cookie and the logged-in user is then requested. Only one check runs at a time. The busy flag is
 * cleared, and a rejected code is remembered, on an update after the server answers.
 */
using System;
using System.Collections.Generic;
using CaldaDor.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace CaldaDor.UI {
	
	/// <summary>
	/// Tries to open the URL clipboard and reports back to the server if we hit a login code.
	/// </summary>
	class LoginViaClipboardWatcher
	{
		/// <summary>
		/// Guards against overlapping server checks, and it is cleared only inside the delayed
		/// server callback.
		/// </summary>
		private bool currentlyCheckingLoginCode;
		private HashSet<string> codesRejectedByServer = new HashSet<string>();
		
		private Action<HoloUser> onLoginSuccess;
	
		public LoginViaClipboardWatcher(Action<HoloUser> onLoginSuccess)
		{
			this.onLoginSuccess = onLoginSuccess;
		}
	
		public void monitorSystemClipboard(GameObject target)
		{
			new TextEditor().Paste ();//else GUIUtility.systemCopyBuffer may return last clipboard strings
			
			target.execOnNextUpdate(() =>
			{
				var copyBuffer = GUIUtility.systemCopyBuffer;
				checkLoginCode(target, copyBuffer);
			}, -1, 2, 0f, null);
		}
	
		/// <param name="target"> Monobehaviour for executing onUpdate tasks</param>
		public bool checkLoginCode(GameObject target, string possibleLoginCode)
		{
			// On success, all event listeners on target are removed before the outer callback
			// runs. A null user removes nothing and reports nothing.
			return checkLoginCode(target, possibleLoginCode, u =>
			{
				if (u != null)
				{
					//stop monitoring clipboard -> we are going to start user session
					EventBus.RemoveAllEventListeners(target);
					onLoginSuccess(u);
				}
			});
		}
	
		private bool checkLoginCode(GameObject target, string possibleLoginCode, Action<HoloUser> onLoginWorked)
		{
			if (!looksLikeValidCode(codesRejectedByServer, possibleLoginCode))
			{
				return false;
			}
	
			// Captured so the delayed closures use the code as it was passed in.
			var localPossibleLoginCode = possibleLoginCode;
	
			// While a check is running, further codes still return true but are dropped rather
			// than queued.
			if (!currentlyCheckingLoginCode)
			{
				currentlyCheckingLoginCode = true;
				target.execOnNextUpdate(() =>
				{
					UserManager.addJsessionCookie(localPossibleLoginCode);
					HoloRestHelper.getLoggedInUser(
						(loginWorked, u) =>
						{
							target.execOnNextUpdate(() =>
							{
								if (loginWorked)
								{
									onLoginWorked(u);
								}
								else
								{
									// A rejected code goes into the set, so looksLikeValidCode
									// turns it away at once on later polls.
									codesRejectedByServer.Add(localPossibleLoginCode);
								}
	
								currentlyCheckingLoginCode = false;
							}, 1, 1, 0f, null);
						});
				}, 1, 1, 0.1f, null);
			}
	
			return true;
		}
	
		private static bool looksLikeValidCode(HashSet<string> codesRejectedByServer, string c)
		{
			if (codesRejectedByServer.Contains(c))
			{
				return false;
			}
			// Example: an 11-character string without spaces passes, while a 10-character one
			// fails.
			return c.Length > 10 && !c.Contains(" ");
		}
	}
}
