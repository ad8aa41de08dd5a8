/*
 * Takes a 360 photo through the OSC camera session and routes each outcome of the request.
 * Progress goes to one shared progress screen, JPEG bytes are saved into the current slide and the
 * container status is refreshed. Errors open overlays that either ask for photo mode or wait for
 * the camera to reconnect. Callers learn the result through the optional callbacks OnPhotoTaken,
 * OnCancel and OnPhotoRetake. cancelRequestCmd receives the request's start handle.
 */
using System;
using CaldaDor.DataModel;
using GalroLia.Osc;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi;
using UnityEngine;

namespace GalroLia
{
    public static class OscApiHelper
    {
        public static void takePhotoOscV2(SlideContainer slideContainer, Project project,
            Slide currentSlide, bool blockingProgress, Action OnPhotoTaken,
            Action<Action> cancelRequestCmd = null, Action OnCancel = null, Action OnPhotoRetake = null)
        {
            // Resets the shared progress display to 0 before the request starts.
            OscApiHelper.updateProgress(0, blockingProgress);
            OscApi oscApi = OscApi.instance(false);
            oscApi.GetSession().takePicture(
                (byte[] jpgBytes) =>
                {
                    // With null bytes, nothing is saved and OnPhotoTaken is not called, but the
                    // progress is still set to 100.
                    if (jpgBytes != null)
                    {
                        currentSlide.saveToJpg(jpgBytes, project.getProjectFolder());
                        slideContainer.updateStatus(project);
                        SimpleUiExtensions.InvokeIfNotNull(OnPhotoTaken);
                    }

                    OscApiHelper.updateProgress(100, blockingProgress);
                },
                (float progress) =>
                {
                    // The reported progress is scaled by 100, so 0.5 shows as 50. updateProgress
                    // then truncates it to an int.
                    OscApiHelper.updateProgress(progress * 100, blockingProgress);
                },
                (OscApi.OscStatusError error) =>
                {
                    OscApiHelper.updateProgress(100, blockingProgress);

                    // The codes "403" and "disabledCommand" take the wrong-mode branch, and every
                    // other error code is treated as a lost connection. Both branches call
                    // removeSlideFromHolo first and refresh the container status only when it
                    // returns true.
                    if (error.code == "403" || error.code == "disabledCommand")
                    {
                        // Camera is in the wrong mode
                        if (currentSlide.removeSlideFromHolo())
                        {
                            slideContainer.updateStatus(project);
                        }
                        // The wrong-mode dialog offers only CANCEL, which closes it and calls
                        // OnCancel. No retry is started.
                        TransparentOverlay.showOverlay((warningDialogUi, tf, v) =>
                        {
                            GameObject textView = tf.newTextCaption("Please make sure your 360 camera is in photo mode",
                                JWConstants.white, -1, TextAnchor.MiddleCenter);
                            v.aEx_addChild(textView);

                            v.aEx_addChild(tf.newButton("CANCEL", delegate
                            {
                                warningDialogUi.cancelAndCloseScreen();
                                SimpleUiExtensions.InvokeIfNotNull(OnCancel);
                            }));
                        }, false, true, 200);
                    } else
                    {
                        // Connection problem
                        if (currentSlide.removeSlideFromHolo())
                        {
                            slideContainer.updateStatus(project);
                        }
                        TransparentOverlay.showOverlay((warningDialogUi, tf, v) =>
                        {
                            GameObject textView = tf.newTextCaption("WiFi connection lost! Trying to reconnect...",
                                JWConstants.white, -1, TextAnchor.MiddleCenter);

                            v.aEx_addChild(textView);

                            // Both the CANCEL handler and the reconnect callback capture this
                            // flag. If the camera reconnects after the user cancelled, the dialog
                            // is not closed again and OnPhotoRetake does not fire.
                            bool cancelled = false;
                            v.aEx_addChild(tf.newButton("CANCEL", (a) =>
                            {
                                cancelled = true;
                                warningDialogUi.cancelAndCloseScreen();
                                SimpleUiExtensions.InvokeIfNotNull(OnCancel);
                            }));

                            // Start waiting for connection here...
                            OscApi oscApi2 = OscApi.instance(true);
                            oscApi2.setEnabled(true);
                            // On reconnection, the dialog closes and OnPhotoRetake lets the caller
                            // try again.
                            oscApi2.waitForConnection(delegate
                            {
                                if (cancelled)
                                {
                                    return;
                                }
                                warningDialogUi.cancelAndCloseScreen();
                                SimpleUiExtensions.InvokeIfNotNull(OnPhotoRetake);
                            });
                        }, false, true, 200);

                    }
                },
                (Action onRequestStarted) =>
                {
                    // Hands the request-start handle to the caller when a cancelRequestCmd was
                    // given; otherwise it is dropped.
                    cancelRequestCmd?.Invoke(onRequestStarted);
                });
        }

        /// <summary>
        /// Every call uses the same key, so all calls update one progress entry. The percent is
        /// truncated to an int, so 99.9 shows as 99.
        /// </summary>
        public static void updateProgress(float percent, bool blockingProgress = false)
        {
            // Hier ProgressScreen aktuallisieren
            ProgressScreen.showProgress("OsciApiHelper-takePhotoOscV2", (int)percent, blockingProgress);
        }
    }
}
