using System;
using RenraVo.SimpleUi.UI.Animations;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.UI.Helper
{
    public class SideBar
    {
        /// <summary>
        /// !!! IMPORTANT !!!
        /// Do not use this method for changing siebar content!
        /// 
        /// In app navigation is always saved in SimpleUiScreen!
        /// Use SimpleUiScreen methods such as:
        /// - showScreen
        /// - showNextScreen
        /// </summary>
        /// <param name="fillWithSidebarUi">The action to fill the side menu with custom content.</param>
        /// <param name="widthInPixel">The width of the side bar in pixels</param>
        public static void showOverlay(Action<SimpleUiScreen, SimpleUiFactory, GameObject, Action> fillWithSidebarUi, int widthInPixel)
        {
            // This is always queued, even on the main thread, so the menu appears later and
            // nothing is returned. The close action is handed to fillWithSidebarUi instead.
            MainThread.InvokeAsync(() =>
            {
                var uiScreen = SimpleUiScreen.getOrAddScreen("SideBar");
                uiScreen.show((SimpleUiScreen ui, SimpleUiFactory f, GameObject target) =>
                {
                    var verticalContainer = f.newDefaultVerticalContainer(target);
                    var transparentBgColor = f.colorTransparent;
                    // The parent backdrop gets the transparent dim color, while the menu itself
                    // uses the background color.
                    verticalContainer.transform.parent.GetComponent<Image>().aEx_setColor(transparentBgColor);

                    verticalContainer.aEx_GetOrAddComponent<Image>().aEx_setColor(f.colorBg);

                    // Unconstrained, so the left-stretched rect keeps the full height instead of
                    // shrinking to its content.
                    verticalContainer.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.Unconstrained;

                    var rect = verticalContainer.aEx_GetOrAddComponent<RectTransform>();
                    rect.aEx_initLeftVerticalStretch();
                    rect.SetWidth(widthInPixel);

                    //Reduce width of content container if screen with is smaller then given side bar width
                    rect.execOnNextUpdate(() =>
                    {
                        // The target width is checked one update later, once layout has run. For
                        // example, a 400 px menu on a 320 px wide screen becomes 320 px.
                        if (target.GetComponent<RectTransform>().GetWidth() < widthInPixel)
                        {
                            rect.SetWidth(target.GetComponent<RectTransform>().GetWidth());

                        }

                    }, 1, 1);

                    var hor = verticalContainer.GetComponent<VerticalLayoutGroup>();
                    hor.childAlignment = TextAnchor.UpperLeft;
                    float durationInSec = 0.25f;
                    target.animateFadeViaAlpha(durationInSec, 0.05f, null); ;
                    Action fadeOutUiAction = () =>
                    {
                        // The backdrop and the menu fade together. The screen is closed only after
                        // the slide-out finishes.
                        verticalContainer.transform.parent.gameObject.animateFadeViaAlpha(durationInSec, 0.0f, null, 0, transparentBgColor.a);
                        var anim = verticalContainer.aEx_GetOrAddComponent<UiTranslateAnimation>();
                        anim.fadeDuration = durationInSec;
                        anim.setOnFadedOutListener(() =>
                        {
                            ui.saveAndCloseScreen();
                        });
                        anim.fadeOut();
                    };

                    //Setup fadeout on click
                    f.setOnClick(target, a =>
                    {
                        // A click on the target closes the menu with the same animation as the
                        // action given to the content.
                        fadeOutUiAction();
                    });

                    fillWithSidebarUi(ui, f, verticalContainer, fadeOutUiAction);



                });

            });
        }
    }
}
