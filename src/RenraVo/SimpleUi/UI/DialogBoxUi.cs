/*
 * Builds a message dialog. The constructor only stores the texts, callbacks and type. createUi,
 * called with the screen, factory and target object, turns them into a colored box holding an
 * icon, a caption and buttons. The dialog type picks the icon and background color. Whether an ok
 * callback was given picks between an OK/Cancel pair and a single close button.
 */
using System;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI;
using UnityEngine;

namespace RenraVo.SimpleUi.UI
{
    class DialogBoxUi : UiScreen
    {
        internal string msg;
        internal string title;
        internal string cancelLable;
        internal string okLable;
        internal Action cancelCallback;
        internal Action okCallback;
        internal DialogType type;
        internal bool blockUserInput;
        public int borderSizeInPx = 50;

        /// <summary>
        /// closeButtonText becomes okLable and cancelButtonText becomes cancelLable. With a null
        /// okClickedCallback only cancelLable is shown, so the default single button reads Cancel.
        /// </summary>
        public DialogBoxUi(String title, String text, Action okClickedCallback, DialogType type, String cancelButtonText = "Cancel",
        String closeButtonText = "Ok", bool blockUserInput = true,  Action cancelClickedCallback = null )
        {
            msg = text;
            this.title = title;
            cancelCallback = cancelClickedCallback;
            okCallback = okClickedCallback;
            cancelLable = cancelButtonText;
            okLable = closeButtonText;
            this.blockUserInput = blockUserInput;
            this.type = type;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            //Add alert icon
            string icon;
            Color color = f.colorPrimary;
            // error and warning both give the warning icon on red. info, question and any other
            // value keep the factory's primary color with the info icon.
            switch (type)
            {
                case DialogType.error:
                    icon = "RenraVo/SimpleUi/Icons/white/ic_warning";
                    color = Color.red;
                    break;
                case DialogType.warning:
                    color = Color.red;
                    icon = "RenraVo/SimpleUi/Icons/white/ic_warning";
                    break;

                default:
                    icon = "RenraVo/SimpleUi/Icons/white/info44";
                    break;

            }

            var container = f.newDefaultDialogBox(target, Color.clear, borderSizeInPx, 16);
            if (blockUserInput)
            {
                //Block input to the rest of the app
                target.GetComponent<CanvasGroup>().blocksRaycasts = true;
            }
            //Style ui
            container.aEx_GetOrAddComponent<UnityEngine.UI.Image>().color = color;

            //Setup Icon - text panel
            var iconText = container.aEx_addChild(f.newHorizontalPanel(TextAnchor.MiddleCenter));
            var iconWidth = f.defaultRelativeIconWidth;
            //Add icon
            iconText.aEx_addChild(f.newImage(icon, iconWidth, null, 40));
            // The caption takes the relative width left beside the icon, so an icon width of 0.2
            // leaves 0.8 for text reading "title: msg".
            iconText.aEx_addChild(f.newTextCaption((title + ": " + msg), -1, TextAnchor.MiddleLeft, 1- iconWidth));

            //Add buttons to lower area
            if (okCallback != null)
            {
                container.aEx_addChild(f.newCancelOkButtons(ui, cancelLable, okLable, okCallback, cancelCallback));

            } else
            {
                // Without an ok callback the lone button carries cancelLable and runs
                // cancelCallback, so okLable goes unused.
                container.aEx_addChild(f.newCloseButton(ui, cancelLable, cancelCallback));
            }
        }

        public enum DialogType
        {
            error,
            warning,
            info,
            question
        }
    }
}
