/*
 * Shows a warning screen on a shared main screen whenever this component is enabled. The screen
 * gets or creates one singleton "MainScreen" object that holds a SimpleUiScreen. The warning
 * screen builds an action bar and a "Waiting...." panel, then attaches a lifecycle listener. On
 * resume it leaves fullscreen, enables the OSC API and waits for a camera connection; on pause it
 * turns fullscreen back on. Once a session arrives, work is deferred to the next update before a
 * toast is shown and OSC errors are checked.
 */
using UnityEngine;

using RenraVo.SimpleUi.Util;
using GalroLia.Osc;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using SimpleUi.UI;

namespace GalroLia.TestScripts
{
    /// <summary>
    /// test OSC Api Ui
    /// </summary>
    public class OscApiUITest : MonoBehaviour
    {
        void OnEnable()
        {
            OscApiUITest.getMainScreen().show(new OscApiWarningUI());
        }

        public static SimpleUiScreen getMainScreen()
        {
            // Get-or-add on both the object and its component means repeated calls reuse one
            // screen rather than stacking new ones.
            var screen = Singleton.aEx_GetOrAddGOSingleton("MainScreen");
            return screen.aEx_GetOrAddComponent<SimpleUiScreen>();
        }
    }
    class OscApiWarningUI : UiScreen
    {
        public OscApiWarningUI()
        {
        }
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            var container = f.newDefaultVerticalContainer(target);
            container.aEx_addChild(
                f.newActionbar(ui, "WARNING", TextAnchor.MiddleLeft)
                );

            var panel = container.aEx_addChild(
               f.newVerticalPanel(spacing: 3f, padding: 64)
               );

            panel.aEx_addChild(
                f.newText("Waiting....")
                );

            // The listener is added to the target object that this UI builds into, so resume and
            // pause only drive the OSC wait while this screen's object exists.
            target.AddComponent<LifecycleListener>().setup(

                onResume: () =>
                {
                    Screen.fullScreen = false;
                    var oscapi = OscApi.instance(true);
                    oscapi.setEnabled(true);
                    oscapi.waitForConnection(
                        session =>
                        {
                            //run on mainthread
                            target.execOnNextUpdate(() =>
                            {
                                Toast.show("360 camera connected");
                                // Error screens are checked only after a connection callback,
                                // never while still waiting.
                                OscErrorScreens.checkForOscErrors(oscapi);
                            });
                        }
                    );
                },

                onPause: () =>
                {
                    Screen.fullScreen = true;
                }
                );
        }
    }
}
