/*
 * Presents a choice between HDR on and off for captured images, stored through JobWalkSettings.
 * showHDRInfoScreen keeps the caller's callback in a static field and attaches this component to a
 * named singleton game object; the required SimpleUiScreen then calls createUi. Two radio buttons
 * write the setting only when selected. OK marks the screen as seen, closes it, runs the callback
 * and destroys the singleton.
 */
using System;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;

namespace GalroLia
{
    [RequireComponent(typeof(SimpleUiScreen))]
    class HDRInfoScreenUI : MonoBehaviour, UiScreen
    {
        /// <summary>
        /// Static, so a second showHDRInfoScreen call replaces the first caller's callback. Null is
        /// allowed, since it is run with InvokeIfNotNull.
        /// </summary>
        static Action m_onSaved = null;

        public static void showHDRInfoScreen(Action onSaved)
        {
            m_onSaved = onSaved;
            // Using GetOrAdd on both the object and the component means repeated calls reuse one
            // screen instead of stacking copies.
            GameObject hdrInfoScreen = Singleton.aEx_GetOrAddGOSingleton("HDRInfoScreen");
            hdrInfoScreen.aEx_GetOrAddComponent<HDRInfoScreenUI>();
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            GameObject vContainer = f.newDefaultVerticalContainer(target);
            vContainer.aEx_addChild(f.newActionbar("Image Quality", JWConstants.toolbar, ui));

            UIHelperClass.addRowOnVerticalPanel(f, vContainer, f.newTextCaption("Please choose your HDR setting:"), 0.1f);
            UIHelperClass.addRowOnVerticalPanel(f, vContainer, f.newTextCaption("HDR will improve image quality, but slow down the image taking process. HDR only works properly when a tripod is used.", 14), 0.1f);

            GameObject vRadioGroup = vContainer.aEx_addChild(f.newVerticalPanel(-1f, 0));

            f.setupAsToggleRadioGroup(vRadioGroup);

            GameObject hdrOff = f.newTextCaption("HDR Off");
            GameObject vIconPleaseNote = hdrOff.aEx_addChild(f.newTextCaption("Recommended for fast image taking without tripod.", 14));

            // Starts checked when HDR is disabled. On deselection the handler returns true without
            // writing, because selecting the other button writes the new value. On selection it
            // stores HDR off and returns what setHDREnabled reports.
            vRadioGroup.aEx_addChild(UIHelperClass.newRadioButtonWithIcon(f, hdrOff, IconHelper.getHDRImgOffGO(f), !JobWalkSettings.getHDREnabled(), (turnOffHdr) => {
                if (!turnOffHdr) {
                    return true;
                }

                if (JobWalkSettings.setHDREnabled(!turnOffHdr)) {
                    return true;
                }
                return false;
            }));

            GameObject hdrOn = f.newTextCaption("HDR On");
            GameObject descriptionTxt = hdrOn.aEx_addChild(f.newTextCaption("Recommended for higher image quality, when a tripod is used", 14));

            // Mirrors the Off button: it starts checked when HDR is enabled, and selecting it
            // stores true.
            vRadioGroup.aEx_addChild(UIHelperClass.newRadioButtonWithIcon(f, hdrOn, IconHelper.getHDRImgOnGO(f), JobWalkSettings.getHDREnabled(), (turnOnHdr) => {
                if (!turnOnHdr) {
                    return true;
                }

                if (JobWalkSettings.setHDREnabled(turnOnHdr)) {
                    return true;
                }
                return false;
            }));

            string strOptionNote = "You will able to turn HDR on/off for every image by tapping the HDR icon.";
            
            UIHelperClass.addRowOnVerticalPanel(f, vContainer, UIHelperClass.getPleaseNoteGO(f, strOptionNote), 0.1f);

            vContainer.aEx_addChild(addOKButton(ui, f));
            
            // Cancel destroys the screen without setting the shown flag or running the callback,
            // so the screen can appear again later.
            target.aEx_GetOrAddComponent<OnCancelListener>().onCancel = () => Singleton.aEx_GetOrAddGOSingleton("HDRInfoScreen").aEx_destroy(true);
        }

        private GameObject addOKButton(SimpleUiScreen ui, SimpleUiFactory f)
        {
            var container = f.newHorizontalPanel(TextAnchor.MiddleCenter);
            container.aEx_addChild(f.newPlaceholder(0.7f));
            // The flag is saved before closing and the callback runs after the screen closes. The
            // singleton is destroyed last, so a later showHDRInfoScreen builds a fresh one.
            container.aEx_addChild(f.newButton("OK", 0.3f, JWConstants.accentColor, (target) =>
            {
                JobWalkSettings.setHDRInfoscreenShown(true);
                ui.saveAndCloseScreen();
                m_onSaved.InvokeIfNotNull();
                Singleton.aEx_GetOrAddGOSingleton("HDRInfoScreen").aEx_destroy(true);

            }));
            container.aEx_addChild(f.newPlaceholder(0.1f));

            return container;
        }
    }
}
