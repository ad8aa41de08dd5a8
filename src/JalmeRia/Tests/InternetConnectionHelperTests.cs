/*
 * When the component is enabled, it schedules a connectivity check through
 * InternetConnectionHelper and shows the result as a toast.
 */
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Assertions;

namespace JalmeRia.Tests
{
    public class InternetConnectionHelperTests : MonoBehaviour
    {
        void OnEnable()
        {

            MainThread.getInstance();

            MonoCommandFactory.execOnNextFrame(this, Ping, -1, 1f, 1f);
        }

        public void Ping()
        {
            var domainUsedForInetTests = "connectivity-check.example";
            // The domain string appears only in the message. It is not passed to the check, whose
            // boolean result is shown as-is.
            InternetConnectionHelper.hasInternet(onSucc =>
            {
                var msg = "Request to " + domainUsedForInetTests + " has onSucc="+onSucc;
                SimpleUi.UI.Toast.show(msg, 16, 1.5f);
            });
        }
    }
}
