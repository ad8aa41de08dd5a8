/*
 * Shows a bottom-anchored menu on a snackbar screen. It fades the screen in and adds a transparent
 * vertical panel stretched along the bottom. It then hands that panel, plus an action that fades
 * it out and closes it, to fillOverlay.
 */
using System;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.UI.Helper
{
    public class BottomMenuOverlay
    {
        public static void showOverlay(Action<SimpleUiScreen, SimpleUiFactory, GameObject, Action> fillOverlay, bool fadeOutOnFirstUserInteraction = true)
        {
            SnackBar.show((ui, f, target) =>
            {
                //Fade in ui
                AnimationHelper.fadeInFromTransparent(target, 0.5f, 0.1f);
                var bottom = target.aEx_addChild(f.newVerticalPanel(f.defaultSpacing, f.defaultPadding));
                // With fadeOutOnFirstUserInteraction, the first mouse press anywhere fades the
                // panel out and closes the screen.
                var fadeOutUiAction = SnackBar.setupMenuOverlayFadeoutLogic(bottom, ui, fadeOutOnFirstUserInteraction);

                f.initTransformStretchBottom(bottom);
                bottom.aEx_GetOrAddComponent<Image>().aEx_setColor(f.colorTransparent);


                fillOverlay(ui, f, bottom, fadeOutUiAction);

            });
        }

    }
}
