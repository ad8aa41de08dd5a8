using System;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.UI.Helper
{
    public class SnackBar
    {
        /// <summary>
        /// A close action is returned only on the main thread. Otherwise the snackbar is queued and
        /// null is returned.
        /// </summary>
        public static Action show(Action<SimpleUiScreen, SimpleUiFactory, GameObject> fillOverlay, int sortOrder = 1)
        {
            if(MainThread.isMainThread)
            {
                return showOverlayOnMainThread(fillOverlay, sortOrder);
            }
            //Main thread must be used since we want to interact with unitysengine
            MainThread.InvokeAsync(() => {
                showOverlayOnMainThread(fillOverlay, sortOrder);
                    });
            return null;
        }

        private static Action showOverlayOnMainThread(Action<SimpleUiScreen, SimpleUiFactory, GameObject> fillOverlay, int sortOrder = 2)
        {
            var go = Singleton.aEx_GetOrAddGOSingleton("SnackBars");
            // Each call adds a new child screen under the shared "SnackBars" object, so several
            // snackbars can be open at once.
            SimpleUiScreen uiScreen = go.aEx_addChild(new GameObject()).aEx_GetOrAddComponent<SimpleUiScreen>();
            uiScreen.show((ui, f, target) =>
            {
                target.GetComponent<Canvas>().sortingOrder = sortOrder;
                // The factory colors are set before fillOverlay so all content built inside gets
                // clear backgrounds and white text. colorTransparent becomes black at 0.58 alpha
                // and serves as the bar background.
                f.colorButtonBg = Color.clear;
                f.colorBg = Color.clear;
                f.colorButtonText = Color.white;
                f.colorTextPrimary = Color.white;
                f.colorTextSecondary = Color.white;
                f.colorTransparent = new Color(0, 0, 0, 0.58f);
                fillOverlay(ui, f, target);

            });

            return () => { uiScreen.saveAndCloseScreen(); }; ;

        }

        /// <summary>
        /// Shows a default snackbar similar to google material snackbars
        /// </summary>
        /// <param name="textToShow">The text to show on the snackbar</param>
        /// <param name="iconPath">Path tor the icon that should be shown on the snackbar</param>
        /// <param name="onSnackbarIconClicked">Returns true if the snackbar shoul close, otherwise false</param>
        public static void showDefaultSnackbar(String textToShow, String iconPath, Func<bool> onSnackbarIconClicked, bool fadeOutOnFirstUserInteraction = true)
        {
            show((ui, f, target) =>
            {

                //Fade in ui
                AnimationHelper.fadeInFromTransparent(target, 0.5f, 0.1f);
                //Add a panle for all snackbar elements
                var hor = target.aEx_addChild(f.newHorizontalPanel());
                f.initTransformStretchBottom(hor);
                var fadeOutUi = setupMenuOverlayFadeoutLogic(hor, ui, fadeOutOnFirstUserInteraction);


                //Setup ui layout and logic
                hor.aEx_GetOrAddComponent<Image>().color = f.colorTransparent;

                //Add text
                var text = hor.aEx_addChild(f.newTextCaption(textToShow));

                //Add snackbar icon, add onclick listener and close ui if callback returns true
                hor.aEx_addChild(f.newIcon(iconPath, a =>
                {
                    // The snackbar closes only when the callback returns true; false leaves it
                    // open.
                    if (onSnackbarIconClicked())
                    {
                        fadeOutUi();
                    }

                }));


            });
        }

        /// <summary>
        /// BottomMenuOverlay and showDefaultSnackbar still rely on this.
        /// </summary>
        [Obsolete("Use the method provided in AnimationHelper.cs instead")]
        public static Action setupMenuOverlayFadeoutLogic(GameObject uiGo, SimpleUiScreen ui, bool fadeOutOnFirstUserInteraction)
        {
            Action fadeOutUi = () =>
            {
                // The slide-out starts on the next update, and the screen is saved and closed only
                // when the animation completes.
                uiGo.execOnNextUpdate(() =>
                {
                    Action closeScreen = () => { ui.saveAndCloseScreen(); };
                    AnimationHelper.fadeOutToBottom(uiGo).setOnComplete(closeScreen);
                }, 1, 1);
            };

            //Fade out when user interacts with app
            if (fadeOutOnFirstUserInteraction)
            {
                // This listens for a primary mouse button or touch press anywhere on screen, not
                // just on this element.
                var updateListener = uiGo.aEx_GetOrAddComponent<UpdateListenerMono>();

                updateListener.onUpdate = () =>
                {
                    //Check if user touches the screen
                    if (Input.GetMouseButtonDown(0))
                    {
                        fadeOutUi();
                        // The listener removes itself after the first press, so this path starts
                        // the fade only once.
                        updateListener.aEx_RemoveFromParent(false);
                    }
                };
            }

            return fadeOutUi;
        }
    }
}
