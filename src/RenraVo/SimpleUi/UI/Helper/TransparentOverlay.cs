using System;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace RenraVo.SimpleUi.UI.Helper
{
    public class TransparentOverlay
    {
        /// <summary>
        /// The default sort order of 200 draws above snackbars (1) and dialog overlays (2). The
        /// close action is returned only on the main thread; otherwise the result is null.
        /// closeOnTouch closes the overlay on a click anywhere on it, hideBackButton leaves out the
        /// close icon, bottomPaddingInDP keeps the content above the bottom edge, and a
        /// non-fullscreen overlay dims only the content box instead of the whole screen.
        /// showBackButton false also leaves out the close icon, size is the content box's height,
        /// stopBlockingBackgroundUponBackpress lets input through to the app as soon as back is
        /// pressed, and checkTransparentBlockerForClicks closes the overlay on a click on it.
        /// </summary>
        public static Action showOverlay(Action<SimpleUiScreen, SimpleUiFactory, GameObject> fillOverlay, bool insertBottomCloseButton = true,
           bool blockUserInput = true, int sortOrder = 200, bool closeOnTouch = false, bool hideBackButton = false, float bottomPaddingInDP = 0, bool fullscreen = true,
           bool showBackButton = true, float size = -1, bool stopBlockingBackgroundUponBackpress = false, bool checkTransparentBlockerForClicks = false)
        {
            insertBottomCloseButton &= showBackButton && !hideBackButton;
            closeOnTouch |= checkTransparentBlockerForClicks;
            if (MainThread.isMainThread)
            {
                return showOverlayOnMainThread(fillOverlay,insertBottomCloseButton,blockUserInput,sortOrder, closeOnTouch, bottomPaddingInDP, fullscreen, size, stopBlockingBackgroundUponBackpress);
            }
            //Main thread must be used since we want to interact with unitysengine
            MainThread.InvokeAsync(() => {
                showOverlayOnMainThread(fillOverlay, insertBottomCloseButton, blockUserInput, sortOrder, closeOnTouch, bottomPaddingInDP, fullscreen, size, stopBlockingBackgroundUponBackpress);
            });
            return null;
        }
        private static Action showOverlayOnMainThread(Action<SimpleUiScreen, SimpleUiFactory, GameObject> fillOverlay, bool insertBottomCloseButton,
             bool blockUserInput, int sortOrder, bool closeOnTouch, float bottomPaddingInDP, bool fullscreen, float size, bool stopBlockingBackgroundUponBackpress)
        {
            // Reuses the screen named "TransparentOverlay" rather than adding a new one per call.
            SimpleUiScreen uiScreen = SimpleUiScreen.getOrAddScreen("TransparentOverlay");
            uiScreen.show((ui, f, target) =>
            {
                if (blockUserInput)
                {
                    //Block input to the rest of the app
                    target.GetComponent<CanvasGroup>().blocksRaycasts = true;
                }
                if (stopBlockingBackgroundUponBackpress)
                {
                    target.AddComponent<OnCancelListener>().onCancel = () => { target.GetComponent<CanvasGroup>().blocksRaycasts = false; return true; };
                }
                target.GetComponent<Canvas>().sortingOrder = sortOrder;
                f.colorButtonBg = Color.clear;
                f.colorBg = Color.clear;
                f.colorButtonText = Color.white;
                f.colorTextPrimary = Color.white;
                f.colorTextSecondary = Color.white;
                // Black backdrop at 215/255, about 0.84 alpha.
                var bg = new Color(0, 0, 0, 215f / 255f);
                var backdrop = target.aEx_GetOrAddComponent<UnityEngine.UI.Image>().aEx_setColor(bg);
                // Content goes into a middle-stretched container with padding 24. The close icon
                // is added later in its own bottom panel on the target, outside this container.
                var container = f.newDefaultVerticalContainer(target, f.defaultSpacing, 24);
                f.initTransformStretchMiddle(container);
                container.GetComponent<UnityEngine.UI.LayoutGroup>().padding.bottom += (int) (bottomPaddingInDP / 1f.PixelToDp());
                if (!fullscreen)
                {
                    backdrop.enabled = false;
                    container.aEx_GetOrAddComponent<UnityEngine.UI.Image>().aEx_setColor(bg);
                }
                if (size > 0)
                {
                    container.aEx_GetOrAddComponent<UnityEngine.UI.LayoutElement>().preferredHeight = size;
                }
                if (closeOnTouch)
                {
                    f.setOnClick(target, a => ui.saveAndCloseScreen(), false);
                }
                fillOverlay(ui, f, container);
                if (insertBottomCloseButton)
                {
                    var bottom = target.aEx_addChild(f.newHorizontalPanel());
                    f.initTransformStretchBottom(bottom);
                    // The close icon closes the screen directly, with no fade-out.
                    var closeBut = bottom.aEx_addChild(f.newIcon("RenraVo/SimpleUi/Icons/white/25179", a => { ui.saveAndCloseScreen(); }));
                }

            });

            return () => { uiScreen.saveAndCloseScreen(); };
        }
    }
}
