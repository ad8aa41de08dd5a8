/*
 * Builds small layout pieces on top of the SimpleUi factory: rows with padding or an icon inside a
 * vertical panel, a "Please note" block, radio buttons carrying a caller-made label, and padding
 * settings on horizontal panels. Each builder returns or attaches new objects and keeps no state
 * between calls.
 */
using System;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GalroLia {
    public static class UIHelperClass {
        /// <summary>
        /// The row is padding, content, padding, with the same width on both sides, so the content
        /// sits centred between equal margins.
        /// </summary>
        public static void addRowOnVerticalPanel(SimpleUiFactory f, GameObject vPanel, GameObject middleGO, float padding = 0.1f)
        {
            GameObject row = vPanel.aEx_addChild(f.newHorizontalPanel());
            row.aEx_addChild(f.newPlaceholder(padding));
            row.aEx_addChild(middleGO);
            row.aEx_addChild(f.newPlaceholder(padding));
        }

        /// <summary>
        /// The icon takes the place of the left placeholder, while the right side keeps a fixed 0.1
        /// placeholder.
        /// </summary>
        public static void addRowOnVerticalPanelWithIcon(SimpleUiFactory f, GameObject vPanel, GameObject middleGO, GameObject iconGO)
        {
            GameObject row = vPanel.aEx_addChild(f.newHorizontalPanel());
            row.aEx_addChild(iconGO);
            row.aEx_addChild(middleGO);
            row.aEx_addChild(f.newPlaceholder(0.1f));
        }

        public static GameObject getPleaseNoteGO(SimpleUiFactory f, string text) {
            // Two left-aligned captions are stacked: the fixed heading, then the caller's text.
            GameObject vpfinaltour2 = f.newVerticalPanel();

            vpfinaltour2.aEx_addChild(f.newTextCaption("Please note:", horizontalAlign: TextAnchor.MiddleLeft));
            vpfinaltour2.aEx_addChild(f.newTextCaption(text, horizontalAlign: TextAnchor.MiddleLeft));
            return vpfinaltour2;
        }

        /// <summary>
        /// An extension method, so it can be called as f.newRadioButton(textGo, ...); the factory's
        /// radio button is made without a label and textGo is added as a child between two 0.1
        /// placeholders.
        /// </summary>
        public static GameObject newRadioButton(this SimpleUiFactory f, GameObject textGo, bool currentValue, Func<bool, bool> saveCallback) {
            GameObject rbGo = f.newRadioButton(null, currentValue, saveCallback);

            rbGo.aEx_addChild(f.newPlaceholder(0.1f), false, true);
            rbGo.aEx_addChild(textGo, false, true);
            rbGo.aEx_addChild(f.newPlaceholder(0.1f), false, true);

            return rbGo;
        }

        /// <summary>
        /// Not an extension method, so it must be called through UIHelperClass; the text comes
        /// first, then the icon, with no placeholders.
        /// </summary>
        public static GameObject newRadioButtonWithIcon(SimpleUiFactory f, GameObject textGo, GameObject iconGo, bool currentValue, Func<bool, bool> saveCallback) {
            GameObject rbGo = f.newRadioButton(null, currentValue, saveCallback);

            rbGo.aEx_addChild(textGo, false, true);
            rbGo.aEx_addChild(iconGo, false, true);

            return rbGo;
        }

        public static void setTopBottomPaddingHorPanel(GameObject horizontalP, int top = 0, int bott = 0) {
            // RectOffset is a reference type, so the assignments below change the padding held by
            // the panel's layout group, which is added if the panel has none.
            RectOffset pd = horizontalP.aEx_GetOrAddComponent<HorizontalLayoutGroup>().padding;
            // Both sides are always written, so a call giving only top, such as top 5, also sets
            // bottom to 0.
            pd.top = top;
            pd.bottom = bott;
        }

        public static void setLeftRightPaddingHorPanel(GameObject horizontalP, int left = 0, int right = 0) {
            // As above, a call giving only left also resets right to 0.
            RectOffset pd = horizontalP.aEx_GetOrAddComponent<HorizontalLayoutGroup>().padding;
            pd.left = left;
            pd.right = right;
        }
    }
}
