using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MaterialUI;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Animations;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RenraVo.SimpleUi
{
    /// <summary>
    /// Contains helper methods that return UI elements you can use to create your UI.
    /// Also contains all the material ui colors and font sizes and margins that defines
    /// how your apps UI "looks and feels".
    /// </summary>
    public class SimpleUiFactory : MonoBehaviour
    {
        #region Const

        private static readonly bool DEBUG_OUTPUT = false;

        public const float GOLDEN_ANGLE_IN_DEGREE = 137.5f;

        //goldenCutShortPart == second part in layout which basicly defines how much the first part is longer
        //than the second part: like NavigationDrawer: 56dp/320dp
        public const float GOLDEN_CUT_SHORT_PART = 0.382f;

        //goldenCutLongPart == first part in layout which basicly defines how much the second part is smaller
        //than the first part: like NavigationDrawer: 265dp/320dp
        public const float GOLDEN_CUT_LONG_PART = 0.618f;

        /// <summary>
        /// This is the lower limit for best-fit text shrinking in setupAsText.
        /// </summary>
        public const int MIN_TEXT_SIZE = 12;

        #endregion

        #region Control Properties

        [Header("Other")]
        public Font defaultFont;

        [Header("Material Colors")]
        public Color colorPrimary = ColorUtil.HexToColor("#2e90c3");

        public Color colorPrimaryDark = ColorUtil.HexToColor("#3969D6");
        public Color colorPrimaryLight = ColorUtil.HexToColor("#3969D6");
        public Color colorAccent = ColorUtil.HexToColor("#14BA69");
        public Color colorTextPrimary = ColorUtil.HexToColor("#212121");
        public Color colorTextSecondary = ColorUtil.HexToColor("#757575");
        public Color colorContrastToPrimary = ColorUtil.HexToColor("FFFFFF");
        public Color colorDevider = ColorUtil.HexToColor("#BDBDBD");
        public Color colorWarningText = ColorUtil.HexToColor("#990000");
        public Color colorWarningBackground = ColorUtil.HexToColor("#f9f9f9");

        public Color colorButtonText = ColorUtil.HexToColor("#212121");
        public Color colorBg = ColorUtil.HexToColor("#FFFFFF");
        public Color colorButtonBg = ColorUtil.HexToColor("#FFFFFF");
        public Color colorTransparent = ColorUtil.HexToColor("#000000CF");

        [Header("Font Sizes")]
        public int defaultFontSize = 18;

        public int defaultCaptionFontSize = 26;
        public int defaultSubcaptionFontSize = 22;

        [Header("Paddings & Margings")]
        public int defaultPadding = 8;

        public int defaultSpacing = 8;
        public float verticalPanelSpacing = 8;
        public float defaultElementHeight = 48;

        public string defaultButtonBg = "RenraVo/MaterialUi/Images/square_100%";
        public float defaultRelativeIconWidth = 0.12f;

        public int shadowCount = 3;

        //don't use shadows on all elements as it is expensive!
        public int elemShadowCount = 3;

        #endregion

        #region MonoBehavior Methods

        public void OnEnable()
        {
            initFactory();
        }

        public void initFactory()
        {
            //load the font used on the UI
            if (defaultFont == null)
            {
                // A font assigned in the inspector is kept, and only a missing one is loaded.
                defaultFont = loadOpenSans();
            }

            // Ensures there is an EventSystem, without which no UI input reaches the elements.
            InputHelper.getOrAddEventSystem();
        }

        private static Font loadOpenSans()
        {
            return IO.loadAsset<Font>("RenraVo/SimpleUi/Fonts/OpenSans-Regular");
        }

        private static Font loadFontArial()
        {
            //Unity 5.0 and after
            //returns the fonts as set in unities project setting
            return Resources.GetBuiltinResource(typeof (Font), "Arial.ttf") as Font;
        }

        #endregion

        #region Placeholder

        /// <summary>
        /// Creates a placeholder ui element which has the default height.
        /// See also #newPlaceholder(float, float) if you want to give an explicit height.
        /// </summary>
        /// <param name="relativeWidth">How wide the placeholder in percent is calculated on the parent</param>
        /// <returns>the placeholder GameObject, can be added as child to an UI container</returns>
        public GameObject newPlaceholder(float relativeWidth = 1, float? alpha = null)
        {
            // A given alpha is the placeholder's opacity (a CanvasGroup's alpha).
            if (alpha.HasValue)
            {
                var ph = newPlaceholder(relativeWidth, defaultElementHeight);
                ph.aEx_GetOrAddComponent<CanvasGroup>().alpha = alpha.Value;
                return ph;
            }
            return newPlaceholder(relativeWidth, defaultElementHeight);
        }

        /// <summary>
        /// Creates a placeholder ui element which has the given height.
        /// A placeholder ui element is just an empty GameObject (without any Transform or graphic)
        /// with a specified size (by set a LayoutElements preferredWidth and preferredHeight)
        /// that can be added to an existing UI container element like an HorizontalLayout or
        /// VerticalLayout.
        /// 
        /// See also #newPlaceholder(float ) if you want to inherit the default height.
        /// </summary>
        /// <param name="relativeWidth">How wide the placeholder in percent is calculated on the parent</param>
        /// <param name="height">The explicit height, not a percentage</param>
        /// <returns>the placeholder GameObject, can be added as child to an UI container</returns>
        public GameObject newPlaceholder(float relativeWidth, float height)
        {
            var ph = new GameObject("Placeholder");
            applyLayoutElem(ph, relativeWidth, height);
            return ph;
        }

        #endregion

        #region RadialPanel

        public GameObject newRadialPanel(float relativeWidth, float height)
        {
            var panel = new GameObject("RadialPanel");
            applyLayoutElem(panel, relativeWidth, height);

            //ensure that the panel is stretch-stretch to a parent and that the pivot is in the center of the panel, so thats all the children are placed nicely
            panel.aEx_GetOrAddComponent<RectTransform>().aEx_init(pivotX:0.5f, pivotY:0.5f, aMinX:0, aMinY:0, aMaxX:1, aMaxY:1);

            //change the position of the children when children were added/removed via this component
            panel.aEx_GetOrAddComponent<RadialLayoutGroup>();

            return panel;
        }

        #endregion

        #region Icon

        /// <summary>
        /// Creates an ui element that displays the image provided with the imagePath inside a 3d world space.
        /// 
        /// You can add this element as the root element of any other ui element
        /// ie. child element of the root-canvas-element of another screen!
        /// </summary>
        /// <param name="imagePath">Path to the image that should be dislayed</param>
        /// <param name="onClick">the runnable when the user clicks the button</param>
        /// <param name="worldSize">the size the ui element should be display in the 3d world</param>
        /// <returns>a GameObject</returns>
        public GameObject createIconIn3dSpace(string imagePath, UnityAction<GameObject> onClick, float worldSize = 1)
        {
            var canvas = new GameObject("Canvas");
            setupAsCanvas(canvas);
            // Interaction is only enabled when there is something to run on click.
            canvas.aEx_allowUiInteraction(onClick != null);

            var button = newImageWithBorder(imagePath, 1, onClick);
            var layoutGroup = button.GetComponent<HorizontalLayoutGroup>();

            // The button fills the canvas, and the forced expansion makes its single child fill
            // the button.
            initTransformStretchStretch(button);
            setDefaultLayoutGroupParams(layoutGroup);
            layoutGroup.childForceExpandHeight = true;
            layoutGroup.childForceExpandWidth = true;

            canvas.aEx_addChild(button, false, false);

            // worldSize is the final width of the canvas in world units.
            placeScreenInWorldSpace(canvas, worldSize);

            return canvas;
        }

        /// <summary>
        /// Returns an Image with a circular border around it, suitable for showing circular Images
        /// with a border around it, like contact Images in an email client.
        /// The Image will be given the size provided inside an container that may fit to it's parent -
        /// that's why you have to give the maxHeight, it will calculate how wide the
        /// Image container is depending on this parameter.
        /// </summary>
        /// <param name="imagePath"></param>
        /// <param name="relativeWidth"></param>
        /// <param name="onClick"></param>
        /// <returns></returns>
        public GameObject newImageWithBorder(string imagePath, float relativeWidth, UnityAction<GameObject> onClick)
        {
            return newImageWithBorder(imagePath, relativeWidth, defaultElementHeight, onClick);
        }

        private GameObject newImageWithBorder(string imagePath, float relativeWidth, float maxHeight, UnityAction<GameObject> onClick)
        {
            var borderSprite = IO.loadAsset<Sprite>("RenraVo/MaterialUi/Images/Circle/56px/circle_56px_400%");
            var borderColor = new Color(0.14722222f, 0.15833333f, 0.17777778f, 1);
            var borderSize = 8;
            return newImageWithBorder(imagePath, relativeWidth, maxHeight, borderSprite, borderColor, borderSize, onClick);
        }

        private GameObject newImageWithBorder(string imagePath, float relativeWidth, float maxHeight, Sprite borderSprite, Color borderColor, int borderSize, UnityAction<GameObject> onClick)
        {
            var image = newImage(imagePath, relativeWidth, onClick);

            var mask = image.aEx_GetOrAddComponent<Mask>();
            mask.enabled = true;

            var outerBorder = new GameObject("OuterBorder" + image.name);
            // The ring thickness comes from padding, so borderSize pixels of the outer circle stay
            // visible around the inner one.
            initAsHorizontalLayoutGroup(outerBorder, borderSize, 0);
            // flexibleHeight 0 keeps the ring at maxHeight even when the layout has spare height.
            applyLayoutElem(outerBorder, relativeWidth, maxHeight).flexibleHeight = 0;
            
            var outerBorderImage = outerBorder.aEx_GetOrAddComponent<Image>();
            outerBorderImage.color = borderColor;
            outerBorderImage.sprite = borderSprite;
            outerBorderImage.preserveAspect = true;

            var innerBorder = new GameObject("InnerBorder" + image.name);
            // The inner mask clips the image to the circle sprite and also shows the sprite, and
            // the outer image draws the colored ring around it.
            innerBorder.aEx_GetOrAddComponent<Mask>().showMaskGraphic = true; //use a nested mask

            var innerBorderImage = innerBorder.aEx_GetOrAddComponent<Image>();
            innerBorderImage.sprite = borderSprite;
            innerBorderImage.type = Image.Type.Simple;
            innerBorderImage.preserveAspect = true;

            innerBorder.aEx_addChild(image, false, false);
            outerBorder.aEx_addChild(innerBorder, false, false);

            return outerBorder;
        }

        #endregion

        #region newRatingBar

        public GameObject newRatingBar(int currentRating, int maxRating, bool editable, Func<int, bool> onSave)
        {
            return newRatingBar(currentRating, maxRating, editable,
                "RenraVo/SimpleUi/Icons/white/toolbar/25182",
                "RenraVo/SimpleUi/Icons/white/toolbar/25182_full",
                Color.white, Color.gray,
                onSave);
        }

        public GameObject newRatingBar(int currentRating, int maxRating, bool editable, string iconNotGivenStar, string iconGivenStar, Func<int, bool> onSave)
        {
            return newRatingBar(currentRating, maxRating, editable, iconNotGivenStar, iconGivenStar, Color.white, Color.gray, onSave);
        }

        public GameObject newRatingBar(int currentRating, int maxRating, bool editable, string iconNotGivenStar, string iconGivenStar, Color colorNotGivenStar, Color colorGivenStar,
            Func<int, bool> onSave)
        {
            var barContainer = newHorizontalPanel();
            generateBarForCurrentRating(barContainer, currentRating, maxRating, editable,
                iconNotGivenStar, iconGivenStar, colorNotGivenStar, colorGivenStar, onSave);

            return barContainer;
        }

        /// <summary>
        /// modifies the existing barContainer
        /// </summary>
        /// <param name="barContainer"></param>
        /// <param name="currentRating"></param>
        /// <param name="maxRating"></param>
        /// <param name="iconNotGivenStar"></param>
        /// <param name="iconGivenStar"></param>
        private void generateBarForCurrentRating(GameObject barContainer, int currentRating, int maxRating, bool editable, string iconNotGivenStar, string iconGivenStar, 
            Color colorNotGivenStar, Color colorGivenStar, Func<int, bool> onSave)
        {
            // All stars are destroyed and recreated on each change, including the star that was
            // just clicked.
            barContainer.aEx_destroyAllChildren();
            // Stars 1 to currentRating use the given icon. The rest up to maxRating use the empty
            // icon. A rating of 0 shows only empty stars.
            for (var i = 1; i <= currentRating; i++)
            {
                var star = barContainer.aEx_addChild(newIcon(iconGivenStar), false, false);
                star.GetComponent<Image>().color = colorGivenStar;
                // Each star captures its own index. Clicking it rebuilds the whole bar with that
                // index as the new rating.
                this.setOnClick(star, newRatingBarOnClickListener(barContainer, i, maxRating, editable, iconNotGivenStar, iconGivenStar, colorNotGivenStar, colorGivenStar, onSave));
            }

            for (var i = currentRating + 1; i <= maxRating; i++)
            {
                var star = barContainer.aEx_addChild(newIcon(iconNotGivenStar), false, false);
                star.GetComponent<Image>().color = colorNotGivenStar;
                this.setOnClick(star, newRatingBarOnClickListener(barContainer, i, maxRating, editable, iconNotGivenStar, iconGivenStar, colorNotGivenStar, colorGivenStar, onSave));
            }

            var osl = barContainer.aEx_GetOrAddComponent<OnSaveListener>();
            // The lambda captures the rating this bar was built with. Because every click rebuilds
            // the bar, saving always reports the last clicked rating.
            osl.onSave = () => onSave(currentRating);
        }

        private UnityAction<GameObject> newRatingBarOnClickListener(GameObject barContainer, int newSelectedRating, int maxRating, bool editable, string iconNotGivenStar, string iconGivenStar, Color colorNotGivenStar, Color colorGivenStar, Func<int, bool> onSave)
        {
            return a =>
            {
                generateBarForCurrentRating(barContainer, newSelectedRating, maxRating, editable, iconNotGivenStar, iconGivenStar,
                    colorNotGivenStar, colorGivenStar, onSave);
            };
        }

        #endregion

        #region newImage, newRawImage

        public RawImage setupAsRAWImage(GameObject image, Texture texture, float relativeWidth, float maxHeight = -1)
        {
            float width = 1;
            float height = 1;

            RawImage rawImage = image.aEx_GetOrAddComponent<RawImage>();
            if (texture != null)
            {
                width = texture.width;
                height = texture.height;
            }
            rawImage.texture = texture;
            rawImage.material.mainTexture = texture;

            var realMaxHeight = maxHeight;
            var imagesRect = image.transform as RectTransform;
            if (texture != null && texture is WebCamTexture)
            {
                var webCamTexture = texture as WebCamTexture;
                // The rect is turned against the camera's reported rotation, so the feed shows
                // upright.
                imagesRect.localRotation = Quaternion.Euler((Vector3.forward*-1f)*webCamTexture.videoRotationAngle);
            }

            if (maxHeight < 0)
            {
                // A 100x100 rect counts as the untouched default, as in setupAsImage.
                if (imagesRect.GetHeight() == 100 && imagesRect.GetWidth() == 100)
                {
                    //if the image rect has the size Unity gave it by default, we don't scale it,
                    //we give it a reasonable default height
                    realMaxHeight = defaultElementHeight;
                }
                else
                {
                    realMaxHeight = imagesRect.GetHeight();
                }
            }

            imagesRect.pivot = new Vector2(0.5f, 0.5f);
            applyLayoutElem(image, relativeWidth, realMaxHeight).flexibleHeight = 0;
            
            return rawImage;
        }

        public Image setupAsImage(GameObject image, Sprite sprite, float relativeWidth, float maxHeight = -1, int preferredWidth = 0)
        {
            float width = 1;
            float height = 1;

            Image imageComp = image.aEx_GetOrAddComponent<Image>();
            if (sprite != null)
            {
                width = sprite.texture.width;
                height = sprite.texture.height;
                imageComp.type = Image.Type.Simple;
                imageComp.preserveAspect = true;
            }
            imageComp.sprite = sprite;

            var realMaxHeight = maxHeight;
            var imagesRect = image.transform as RectTransform;
            if (maxHeight < 0)
            {
                // A 100x100 rect is taken to be the untouched default size of a new RectTransform
                // and falls back to defaultElementHeight. A rect that really is 100x100 is treated
                // the same way.
                if (imagesRect.GetHeight() == 100 && imagesRect.GetWidth() == 100)
                {
                    //if the image rect has the size Unity gave it by default, we don't scale it,
                    //we give it a reasonable default height
                    realMaxHeight = defaultElementHeight;
                }
                else
                {
                    realMaxHeight = imagesRect.GetHeight();
                }
            }
            
            imagesRect.pivot = new Vector2(0.5f, 0.5f);
            // flexibleHeight 0 keeps the image at its preferred height when the layout has spare
            // vertical space.
            applyLayoutElem(image, relativeWidth, realMaxHeight, preferredWidth).flexibleHeight = 0;

            if (sprite != null)
            {
                // The resize runs once now and again one update later. The first pass can see a
                // parent that has not been laid out yet.
                resizeImgToFillParent(image, maxHeight, rawImg:false);

                //we should call this method one more time to adjust image size after it's size was
                //computed by the next rendering step, this static factory method is not aware of 
                //the ui so we have to do this delayed here!
                if (!SystemHelper.isExecutingScriptInEditMode(true))
                {
                    MonoCommandFactory.execOnNextUpdate(image, () => resizeImgToFillParent(image, maxHeight, rawImg:false), delaySteps:1);
                }
            }

            return imageComp;
        }

        public static bool resizeImgToFillParent(GameObject imgGo, float maxHeight = -1, float marginFactor = 1.1f, bool rawImg = false)
        {
            if (imgGo == null)
            {
                return false;
            }

            var parent = imgGo.aEx_GetParent();
            if (parent == null)
            {
                return false;
            }

            RectTransform parentRect = parent.GetComponent<RectTransform>();
            // The layout is rebuilt first, because a freshly created parent still reports its size
            // from before layout. Without this the first resize could use those stale values.
            forceCalculationOfSizeFor(parentRect); //we need the size of parent after it is initialized, otherwise we may apply wrong resizing rules
            var parentRectSize = parentRect.rect;

            Texture srcTexture;
            if (rawImg)
            {
                var rawImage = imgGo.GetComponent<RawImage>();
                // A missing component or texture returns false and leaves the size untouched, so
                // callers can retry later.
                if (rawImage == null || rawImage.texture == null) return false;
                srcTexture = rawImage.texture;
            }
            else
            {
                var imageComponent = imgGo.GetComponent<Image>();
                if (imageComponent == null || imageComponent.sprite == null) return false;
                srcTexture = imageComponent.sprite.texture;
            }

            // This is the width divided by the height, so it follows the orientation of the
            // texture. For example, 400x200 gives 2 and 200x400 gives 0.5.
            float texAspectRation = ((float) srcTexture.width)/((float) srcTexture.height); //how wide is a texture in relation to its height

            // Start from the largest width that fits the parent for this ratio, then enlarge by
            // marginFactor. For a 200x100 parent and ratio 2, this gives min(200, 100*2)*1.1 = 220
            // wide and 110 high.
            float expWidth = Mathf.Min(parentRectSize.width, parentRectSize.height*texAspectRation)*marginFactor;
            float expHeight = expWidth/texAspectRation;
            // If the fitted height does not cover the parent, grow from the height instead, so the
            // image overfills the parent by marginFactor on that axis.
            if (expHeight < parentRectSize.height)
            {
                expHeight = parentRectSize.height*marginFactor;
                expWidth = expHeight*texAspectRation;
            }

            // The same rule applies to the width: after this step the image covers the parent on
            // both axes, with the overflow left for a mask to clip.
            if (expWidth < parentRectSize.width)
            {
                expWidth = parentRectSize.width*marginFactor;
                expHeight = expWidth/texAspectRation;
            }

            // maxHeight has the last word and is applied after covering the parent, so with a
            // small maxHeight the image may end up smaller than its parent. For example, maxHeight
            // 50 turns 220x110 into 100x50.
            if (maxHeight > 0 && expHeight > maxHeight)
            {
                expHeight = maxHeight;
                expWidth = expHeight*texAspectRation;
            }

            RectTransform rectTransform = imgGo.GetComponent<RectTransform>();
            rectTransform.SetWidth(expWidth);
            rectTransform.SetHeight(expHeight);

            return true; //successfull resizing
        }

        #endregion

        #region newDropDown

        public GameObject newDropdown(List<Util.Pair<Dropdown.OptionData, Action>> dropDownItems, int entryNrToSelect, DropdownExt.RemoteContr dropdownContr = null, float relativeWidth = 1f)
        {
            return newDropdown(dropDownItems, entryNrToSelect, this.colorTextPrimary, this.colorTextPrimary, dropdownContr, relativeWidth);
        }

        public GameObject newDropdown(List<Util.Pair<Dropdown.OptionData, Action>> dropDownItems, int entryNrToSelect, Color labelTextColor, Color contentTextColor, DropdownExt.RemoteContr dropdownContr = null, float relativeWidth = 1f)
        {
            var iconArrowDown = IO.loadAsset<Sprite>("RenraVo/SimpleUi/Icons/white/toolbar/menu57");
            var iconCheckmark = IO.loadAsset<Sprite>("RenraVo/SimpleUi/Icons/white/toolbar/25643");

            // Width in pixels of the vertical scrollbar on the right edge of the popup list.
            const float scrollbarWidth = 3;
            // The popup shows at most 3 rows and scrolls beyond that. With the default height of
            // 48, the list is 144px high.
            var viewportHeight = Mathf.Min(3, dropDownItems.Count);
            var viewportHeightInPx = this.defaultElementHeight*viewportHeight;

            //the GameObject that is the root/container of the complete Dropdown
            var dropdownGa = new GameObject("DropDown");

            var blackLine = dropdownGa.aEx_addChild(new GameObject("BlackLine"), false, false);
            blackLine.aEx_GetOrAddComponent<Image>().color = ColorUtil.HexToColor("#676767FF");
            var blackLineLayout = initTransformStretchBottom(blackLine);
            blackLineLayout.SetHeight(1);
            // A 1px line sits 5px in from both sides and hangs 1px below the bottom edge, as the
            // underline of the closed dropdown.
            blackLineLayout.aEx_setLeftRightTopBottom(5, 5, 0, -1);

            applyLayoutElem(dropdownGa, relativeWidth, this.defaultElementHeight);

            var dropdown = dropdownGa.aEx_GetOrAddComponent<DropdownExt>();

            dropdown.transition = UnityEngine.UI.Selectable.Transition.ColorTint;

            //wrapper for the currently selected item
            var dropdownSelectedItem = dropdown.gameObject.aEx_GetOrAddChild("Selected");

            //the label of the currently selected item
            var dropdownLabel = dropdownSelectedItem.aEx_GetOrAddChild("Label");
            var captionText = setupAsText(dropdownLabel, null, labelTextColor, alignment:TextAnchor.MiddleLeft);
            captionText.verticalOverflow = VerticalWrapMode.Overflow;
            dropdown.captionText = captionText;

            //the dropdown arrow next to the label of the currently selected item
            var arrow = dropdownSelectedItem.aEx_GetOrAddChild("Arrow");
            // With weights 11:1 the label takes about 92 percent of the row and the arrow takes
            // the rest.
            initAsHorizontalLayoutPair(dropdownSelectedItem, dropdownLabel, 11, arrow, 1, -1);
            var arrowImg = arrow.aEx_GetOrAddComponent<Image>();
            arrowImg.sprite = iconArrowDown;
            arrowImg.preserveAspect = true;
            arrowImg.color = labelTextColor;

            //wrapper for all items of the list that contains the complete list of items to show, the
            //Template is visible as soon as the user or the programmer clicks on the dropdown to select
            //another item of the dropdown
            var template = dropdown.gameObject.aEx_GetOrAddChild("Template");
            addShadows(template, this.shadowCount);
            template.aEx_GetOrAddComponent<Image>().color = this.colorBg;
            var scrollRect = template.aEx_GetOrAddComponent<ScrollRectV2>();
            scrollRect.movementType = ScrollRect.MovementType.Clamped;
            scrollRect.horizontal = false;
            scrollRect.vertical = true;
            scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHideAndExpandViewport;

            //setup template RectTransform
            var templateLayout = initTransformStretchBottom(template);
            templateLayout.SetHeight(viewportHeightInPx);
            // The list is moved down by its own height plus one row, so it opens directly below
            // the 48px closed dropdown.
            templateLayout.aEx_setPosXPosY(0, -viewportHeightInPx-this.defaultElementHeight);

            dropdown.template = templateLayout;

            //wrapper for all items to show the viewport
            var viewport = template.aEx_GetOrAddChild("Viewport");
            var viewportRect = initTransformStretchStretch(viewport);
            scrollRect.viewport = viewportRect;
            viewport.aEx_GetOrAddComponent<Image>().color = this.colorBg;
            // The viewport image only serves as the mask shape. Hiding it keeps the template
            // background and shadows visible.
            viewport.aEx_GetOrAddComponent<Mask>().showMaskGraphic = false; //invisible, we may use a shadow instead!

            //the items
            var content = viewport.aEx_GetOrAddChild("Content");

            //setup content RectTransform
            var contentLayout = initTransformStretchTop(content);
            contentLayout.SetHeight(this.defaultElementHeight);
            scrollRect.content = contentLayout;

            //wrapper of an item, wraps an item and contains a toogle button
            var item = content.aEx_GetOrAddChild("Item");
            initTransformStretchStretch(item);

            //only visible on touch, so basically only highlightColor is relevant
            var itemBg = item.aEx_GetOrAddChild("Item Background");
            var itemBgImage = itemBg.aEx_GetOrAddComponent<Image>();
            itemBgImage.color = this.colorBg;

            //the checkmark, in the default settings *only* visible on a currently selected item (!!!)
            var check = itemBg.aEx_GetOrAddChild("Item Checkmark");
            var checkImage = check.aEx_GetOrAddComponent<Image>();
            checkImage.sprite = iconCheckmark;
            checkImage.color = contentTextColor;
            checkImage.preserveAspect = true;

            //the label of each entry (visible always)
            var itemLabel = itemBg.aEx_GetOrAddChild("Item Label");
            var itemText = setupAsText(itemLabel, null, contentTextColor, alignment:TextAnchor.MiddleLeft);

            dropdown.itemText = itemText;

            initAsHorizontalLayoutPair(itemBg, check, 1, itemLabel, 5, -1);

            var itemToggle = item.aEx_GetOrAddComponent<Toggle>();
            // This is the template item. Its checkmark is bound as the toggle graphic, so on
            // generated items it only shows on the selected entry.
            itemToggle.isOn = true;
            itemToggle.targetGraphic = itemBgImage;
            itemToggle.graphic = checkImage;

            var scrollbarGo = template.aEx_GetOrAddChild("Scrollbar");
            var scrollbarSlidingAreaGo = scrollbarGo.aEx_GetOrAddChild("Sliding Area");
            initTransformStretchStretch(scrollbarSlidingAreaGo);

            var scrollbarHandleGo = scrollbarSlidingAreaGo.aEx_GetOrAddChild("Handle");
            var scrollbarHandle = scrollbarHandleGo.aEx_GetOrAddComponent<Image>();
            scrollbarHandle.color = this.colorAccent;

            //setup the RectTransform of the .. Scrollbar!
            var scrollbarRect = scrollbarGo.aEx_GetOrAddComponent<RectTransform>();
            scrollbarRect.aEx_init(pivotX:1, pivotY:1, aMinX:1, aMinY:0, aMaxX:1, aMaxY:1);
            scrollbarRect.SetWidth(scrollbarWidth);

            var scrollbar = scrollbarGo.aEx_GetOrAddComponent<Scrollbar>();
            scrollbar.direction = Scrollbar.Direction.BottomToTop;
            scrollRect.verticalScrollbar = scrollbar;

            //setup the RectTransform of the scrollbar-handle
            var scrollbarHandleRect = scrollbarHandleGo.aEx_GetOrAddComponent<RectTransform>();
            initTransformStretchStretch(scrollbarHandleGo);

            scrollbar.handleRect = scrollbarHandleRect;
            scrollbar.targetGraphic = scrollbarHandle;

            //finally so that the user won't see the unconfigured list, we disable the template, it
            //should be shown only if the user requests to show it
            template.SetActive(false);

            //fill the items
            for (int i = 0; i < dropDownItems.Count; i++)
            {
                dropdown.options.Add(dropDownItems[i].first);
            }

            // While this flag is set, value changes made from code do not run the item actions.
            // Only changes made by the user run the Action of the chosen pair.
            var currentlySwitchingViadropdownContr = false;
            dropdown.onValueChanged.AddListener(selectedItem =>
            {
                //hack: only call the method for selecting an new entry from the list if the chagne originated
                //from the user itself, not from the DropdownExt-Controler! - this is a internal hack and should be replaced with a state instead of this buggy bool flag!
                if (!currentlySwitchingViadropdownContr)
                {
                    dropDownItems[selectedItem].second();
                }
                // The flag is cleared after every change, so it only ever suppresses the single
                // change that code triggers.
                currentlySwitchingViadropdownContr = false;
            });

            // Holds the blocksRaycasts value seen when the blocker was created, so that closing
            // the popup restores it instead of forcing it on.
            bool originalBlocksRaycastsValue=true;
            dropdown.onBlockerCreated = blocker =>
            {
                //block interaction with the complete ui to ensure that thype dropdown-selection dialog is
                //modal, (we may replace this later with our default overlay)
                var dropDownCanvas = blocker.aEx_GetParent().GetComponent<CanvasGroup>();
                if (dropDownCanvas != null)
                {
                    originalBlocksRaycastsValue = dropDownCanvas.blocksRaycasts;
                    dropDownCanvas.blocksRaycasts = true;
                }
            };

            dropdown.onBlockerDestroyed = blocker =>
            {
                //enable the interaction with the complete UI again, we don't need to see the dropdown,
                //so blocking other interaction isn't necessary anymore
                var dropDownCanvas = blocker.aEx_GetParent().GetComponent<CanvasGroup>();
                if (dropDownCanvas != null)
                {
                    dropDownCanvas.blocksRaycasts = originalBlocksRaycastsValue;
                }
            };


            Func<int, bool> doSelectEntryNr = entryNr =>
            {
                // An out-of-range entry number leaves the selection unchanged and returns false.
                // This includes any number when the list is empty.
                if (!dropdown.options.isInRange(entryNr)) return false;

                //but overwrite it now with the entry number specified by the user via code
                currentlySwitchingViadropdownContr = true;
                
                //trigger the method of the item currently selected by the user, ONLY the
                //entry number should change! this is NOT a normal "click on dropdownitem"!
                dropdown.value = entryNr; 

                currentlySwitchingViadropdownContr = false;

                // The caption is refreshed because a value set from code might not be reflected in
                // the shown label.
                dropdown.RefreshShownValue();
                return true;
            };
            if (dropdownContr != null)
            {
                dropdownContr.getSelectedEntry = () => dropdown.value;

                dropdownContr.selectEntry = doSelectEntryNr;
            }
            // The initial selection goes through the same path, so no item action runs while the
            // dropdown is being built.
            doSelectEntryNr(entryNrToSelect);
            
            EventBus.AddEventListener<SimpleUiScreen, UiScreen, GameObject>(dropdownGa, "EventShowScreen",
                (ui, m, targetGo) =>
                {
                    // The dropdown hides whenever this screen-change event reaches it, so an open
                    // popup does not remain over another screen.
                    dropdown.Hide(); //so that when user changes screen the dropdown disappears immediatly
                });

            return dropdownGa;
        }

        #endregion

        #region Grid Related

        public void initAsHorizontalLayoutPair(GameObject parent, GameObject firstChild, float firstWeight, GameObject secondChild, float secondWeight, int childrenHeight = -1)
        {
            initAsHorizontalLayoutPair(parent, firstChild, firstWeight, secondChild, secondWeight, defaultPadding, defaultSpacing, childrenHeight);
        }

        public void initAsHorizontalLayoutPair(GameObject parent, GameObject firstChild, float firstWeight, GameObject secondChild, float secondWeight, int padding, int spacing, int childrenHeight = -1)
        {
            //add both items as children of the dropdown, ensure that we don't attach an already added child again
            //to the parent!!!
            if (firstChild.aEx_GetParent() != parent)
            {
                // Children that are already under the parent are not added again. Otherwise
                // re-parenting would move them to the end of the sibling order.
                parent.aEx_addChild(firstChild, false, false);
            }
            if (secondChild.aEx_GetParent() != parent)
            {
                parent.aEx_addChild(secondChild, false, false);
            }
            initTransformStretchStretch(parent);

            initAsHorizontalLayoutGroup(parent, padding, spacing, alignment: TextAnchor.MiddleCenter);

            // The two weights set the width split between the pair. -1 as height leaves
            // preferredHeight unchanged.
            applyLayoutElem(firstChild, firstWeight, preferredHeight: childrenHeight);
            applyLayoutElem(secondChild, secondWeight, preferredHeight: childrenHeight);
        }

        #endregion

        #region Specialized Controls Method

        public GameObject newFillParentPanel()
        {
            return newFillParentPanel(colorBg);
        }

        public GameObject newFillParentPanel(Color color)
        {
            var panel = new GameObject("Panel");
            initTransformStretchStretch(panel);
            panel.aEx_GetOrAddComponent<Image>().color = color;
            autoEnableUiInteractionForDirectChildrenOfCanvas(panel);

            return panel;
        }

        /// <summary>
        /// Sets up the parameter target as a container for multiple UI elements arranged in a vertical
        /// fashion. It uses the full width available and the minimal height required.
        /// </summary>
        /// <param name="parentCanvas"></param>
        /// <param name="spacing">space between each of the UI elements</param>
        /// <param name="padding">space between the outer border of the UI and the border of the screen</param>
        /// <returns>The vertical panel you have to add your UI elements to</returns>
        #region newDefaultVerticalContainer
        public GameObject newDefaultVerticalContainer(GameObject parentCanvas, float spacing = -1, int padding = 0)
        {
            var container = newVerticalPanel(spacing, padding);

            // The scroll wrapper is what gets parented and colored. The inner panel is returned so
            // callers add their content to the scrolled part.
            var container2 = newScrollWrapper(container);
            var c2 = parentCanvas.aEx_addChild(container2, false, false);
            c2.aEx_GetOrAddComponent<Image>().color = colorBg;

            return container;
        }

        public GameObject newDefaultVerticalScreen(SimpleUiScreen ui, GameObject target, String title)
        {
            //allow scrolling for the current screen
            var c2 = newDefaultVerticalContainer(target);

            //create a ActionBar for the screen, so it has at least one clickable element and may
            //have a title and the back-button of the screen-stack is always available
            c2.aEx_addChild(newActionbar(ui, title), false, false);

            //create a wrapper for all the ui elements on the this screen, so that users can add
            //ui elements after we return the vertical container here
            var screenContainer = newVerticalPanel(defaultSpacing, defaultPadding);
            // Screen content goes below the action bar in a separate padded panel.
            var target2 = c2.aEx_addChild(screenContainer, false, false);
            return target2;
        }

        #endregion

        #region ListUi
        public GameObject createListUi<T, V>(SimpleUiScreen ui, List<T> items, GameObject header = null, GameObject footer = null, float listItemSpacing = -1,
            bool headerOnTopOfList = false, bool footerOnTopOfList = true) where V : ListUiItem<T>
        {
            return this.createListUi<T, V>(ui, new FilterableList<T>(items), header, footer, listItemSpacing, headerOnTopOfList, footerOnTopOfList, true);
        }
            
        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="T">The entry data type</typeparam>
        /// <typeparam name="V">The entry UI type</typeparam>
        /// <param name="items">all the data of your list entries</param>
        /// <param name="header">the gameobject that header the listUi</param>
        /// <param name="footer">the gameobject that should stay at the bottom of the list, it'll always be the latest entry in the list so the user can scroll down till the bottom of the list and then reach your footer element</param>
        /// <param name="listItemSpacing">the space between the entries in the list</param>
        /// <param name="headerOnTopOfList">true if the header should be on top of the complete list of entries</param>
        /// <param name="footerOnTopOfList">true if the footer should be below the complete list of entries</param>
        /// <param name="autoAddAnimations">true if header and footer on top of the list should fade out and in while scrolling</param>
        /// <returns></returns>
        public GameObject createListUi<T, V>(SimpleUiScreen ui, FilterableList<T> items, GameObject header = null, GameObject footer = null, float listItemSpacing = -1, 
            bool headerOnTopOfList = false, bool footerOnTopOfList = true, bool autoAddAnimations = true) where V : ListUiItem<T>
        {
            if (items == null)
            {
                // A null list is logged and returns null, so callers must check the result.
                Log.e("List was null, can't create ListUi for it");
                return null;
            }

            if (listItemSpacing < 0)
            {
                // A negative spacing falls back to verticalPanelSpacing.
                listItemSpacing = verticalPanelSpacing;
            }

            //the overall container which manages all ui elements of the listUi
            var listUiContainer = new GameObject("ListUi");
            initTransformStretchStretch(listUiContainer);

            var listUiVerticalLayout = listUiContainer.aEx_addChild(new GameObject("VerticalWrapper"), false, false);
            initTransformStretchStretch(listUiVerticalLayout);
            var verticalLayoutGroup = listUiVerticalLayout.aEx_GetOrAddComponent<VerticalLayoutGroup>();
            verticalLayoutGroup.spacing = 0;
            verticalLayoutGroup.childAlignment = TextAnchor.UpperLeft;
            setDefaultLayoutGroupParams(verticalLayoutGroup);
            verticalLayoutGroup.childForceExpandHeight = false;

            var parentContentSizeFitter = listUiContainer.aEx_GetOrAddComponent<ContentSizeFitter>();
            // The container keeps its stretched size. It is not sized by its content.
            parentContentSizeFitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;

            autoEnableUiInteractionForDirectChildrenOfCanvas(listUiContainer);

            //the vertical panel that will contain all the list entries
            var panel = newVerticalPanel();
            initTransformStretchStretch(panel);
            // The spacing is passed through the grid-principle hook before it is applied to the
            // list panel.
            assert8PointGridPrinciple(listItemSpacing);
            panel.GetComponent<VerticalLayoutGroup>().spacing = listItemSpacing;

            //make the panel scrollable
            var panelWrapper = listUiVerticalLayout.aEx_addChild(this.newScrollWrapper<PooledScrollRectV2>(panel), false, false);

            //layout must respect view size, the view-size is 100% of its parent
            applyLayoutElem(panelWrapper, 1, -1).flexibleHeight = 1;

            ListUiFactoryV2.createListUi<T, V>(ui, this, panelWrapper.GetComponent<PooledScrollRectV2>(), items);

            //ensure that list entries are clipped and the user does not see the list entries that are above the top border of the scrollable view and below the bottom border of the the scrollable view
            panelWrapper.aEx_GetOrAddComponent<RectMask2D>();

            if (header != null)
            {
                if (headerOnTopOfList)
                {
                    // A header placed on top of the list sits outside the vertical layout and
                    // overlays the list. One placed inside the layout takes its own row.
                    listUiContainer.aEx_addChild(header, false, false);
                    if (autoAddAnimations)
                    {
                        setupFadeoutFadeinAnimation(items, header);
                    }
                }
                else
                {
                    applyLayoutElem(header, 1, -1).flexibleHeight = 0;
                    // The header is inserted as the first child, above the scroll area.
                    listUiVerticalLayout.aEx_addChild(header, false, true);
                }
            }

            if (footer != null)
            {
                applyLayoutElem(footer, 1, -1).flexibleHeight = 0;
                if (footerOnTopOfList)
                {
                    //if a #footer is given it always sticks to the bottom of the screen (just
                    //above the keyboard as we change the size of this control when the keyboard
                    //disappears or appeares
                    initTransformStretchBottom(footer);

                    listUiContainer.aEx_addChild(footer, false, false);
                    if (autoAddAnimations)
                    {
                        setupFadeoutFadeinAnimation(items, footer);
                    }
                }
                else
                {
                    listUiVerticalLayout.aEx_addChild(footer, false, true);
                }
            }

            listUiContainer.aEx_GetOrAddComponent<Image>().color = colorBg;

            return listUiContainer;
        }

        private static bool setupFadeoutFadeinAnimation<T>(FilterableList<T> items, GameObject uiToFadeOut)
        {
            // A list only has one pair of scroll callbacks. Once set, later calls return false, so
            // when both header and footer are on top of the list, only the header fades.
            if (items.onNowScrollingDown != null || items.onNowScrollingUp != null) return false; //work already set

            var tAnim = uiToFadeOut.aEx_GetOrAddComponent<UiTranslateAnimation>();
            items.onNowScrollingDown = () => tAnim.fadeOut();
            items.onNowScrollingUp = () => tAnim.fadeIn();
            return true;
        }

        #endregion

        [Obsolete("Most probably you want to use DialogBoxOverlay.showOverlay(.. instead")]
        public GameObject newDefaultDialogBox(GameObject parentCanvas, int borderSizeInPx = 8, int padding = 16)
        {
            return newDefaultDialogBox(parentCanvas, new Color(0, 0, 0, 0.8f), borderSizeInPx, padding);
        }

        #region newDefaultDialogBox

        /// <summary>
        /// Wrapper arround an semi transparent colored background that blocks all interaction with the UI
        /// behind the overlay.
        /// </summary>
        /// <param name="parentCanvas"></param>
        /// <param name="colorBehindBox">The color to use for the background</param>
        /// <param name="borderSizeInPx"></param>
        /// <param name="padding"></param>
        /// <returns>A container that should be used for children that should appear above the background</returns>
        public GameObject newDefaultDialogBox(GameObject parentCanvas, Color colorBehindBox, int borderSizeInPx = 8, int padding = 16)
        {
            parentCanvas.aEx_GetOrAddComponent<Image>().color = colorBehindBox;
            // The parent must already have a CanvasGroup, because it is read here without being
            // added.
            parentCanvas.GetComponent<CanvasGroup>().blocksRaycasts = true;

            var verticalPanel = newVerticalPanel(spacing:16, padding:padding);
            // The bottom padding is removed, so the last child sits flush with the box edge while
            // the other sides keep the padding.
            verticalPanel.GetComponent<LayoutGroup>().padding.bottom = 0;
            addShadows(verticalPanel, shadowCount);
            var box = verticalPanel.aEx_GetOrAddComponent<Image>();
            box.color = colorBg;

            var wrapper = parentCanvas.aEx_addChild(newScrollWrapper(verticalPanel), false, false);
            initTransformStretchMiddle(verticalPanel);
            wrapper.aEx_GetOrAddComponent<RectTransform>().aEx_setLeftRightTopBottom(borderSizeInPx);

            //append this listener after the controls themselves are rendered, otherwise we can't access certain
            //layout values
            MonoCommandFactory.execOnNextUpdate(wrapper, () =>
            {
                // Measured one update after creation, once the layout has sizes. A box shorter
                // than the screen does not scroll, and a taller one is anchored to the top so it
                // scrolls from its start.
                if (verticalPanel.GetComponent<RectTransform>().GetHeight() < Screen.height)
                {
                    wrapper.GetComponent<ScrollRectV2>().vertical = false;
                }
                else
                {
                    initTransformStretchTop(verticalPanel);
                }
            }, delaySteps:1);

            return verticalPanel;
        }

        #endregion

        public GameObject newScrollWrapper(GameObject child, bool verticalScroll = true)
        {
            return this.newScrollWrapper<ScrollRectV2>(child, verticalScroll);
        }

        /// <summary>
        /// Wraps the given child into a wrapper that is scrollable.
        /// 
        /// If the scrollable and all elements in it are below 8 pixels Unity somehow doesn't like it any more and it will
        /// not be able to show the children correctly!
        /// </summary>
        /// <param name="child"></param>
        /// <param name="verticalScroll"></param>
        /// <returns></returns>
        public GameObject newScrollWrapper<T>(GameObject child, bool verticalScroll = true) where T : ScrollRect
        {
            var wrapper = new GameObject("ScrollWrapper");
            initTransformStretchStretch(wrapper);

            var scroll = wrapper.aEx_GetOrAddComponent<T>();
            scroll.vertical = verticalScroll;
            scroll.horizontal = !verticalScroll;
            scroll.content = child.GetComponent<RectTransform>();

            wrapper.aEx_addChild(child, false, false);
            autoEnableUiInteractionForDirectChildrenOfCanvas(wrapper);

            return wrapper;
        }

        #region newSeperatorLine
        public GameObject newSeperatorLine(float heightInPixels = 2)
        {
            return newSeperatorLine(this.colorPrimaryDark, heightInPixels, false);
        }

        public GameObject newSeperatorLine(Color lineColor, float heightInPixels = 2, bool addShaddow=false)
        {
            var container = newHorizontalPanel();
            var seperatorLine = container.aEx_addChild(newImage(lineColor, heightInPixels, 1f), false, false);

            if (addShaddow)
            {
                addShadows(seperatorLine, elemShadowCount);
            }
            return container;
        }

        #endregion

        /// <summary>
        /// Can be used to use this UI creator within an 3-dimensional interface whereever you want inside
        /// your 3d world space, for instance an 3d UI.
        /// 
        /// Use this method to wrap your component inside an canvas that is scaled
        /// so that it can be used/placed directly in an 3d world space.
        /// 
        /// You can call this method on an previously created canvas object that has
        /// the size you wish the control to have in the 3d world space; have to pass
        /// the canvas #target that has the size of the ui your want to create - the
        /// size of the target represented in pixels in world space
        /// </summary>
        /// <param name="target">The UI you want to host in an 3d world space.</param>
        /// <param name="scale">the scaling factor that should be applied</param>
        /// <param name="resetPosAndRot">whether the position and rotation for the target should be resset so it's directly in front of the cam</param>
        /// <param name="fixedPixelSize">the target component will be resized to this size, if a zero or negative size it will use the presized values!</param>
        public void placeScreenInWorldSpace(GameObject target, float scale = 1, bool resetPosAndRot = true, Vector2 fixedPixelSize = new Vector2())
        {
            // The scale stays at zero until the final scale is known at the end, so the canvas is
            // not drawn at a wrong size in between.
            target.transform.localScale = new Vector3(0, 0, 0);

            var canvas = target.GetComponent<Canvas>();
            canvas.worldCamera = Camera.main;
            canvas.renderMode = RenderMode.WorldSpace;

            //resize the wrapper rect transform to the size of its input playload, so that the ui expands to the maximum width and height of the screen..
            var canvasRect = target.aEx_GetOrAddComponent<RectTransform>();

            //ensure that the canvas is not to small!
            var bestSize = fixedPixelSize;
            // Any non-positive component in fixedPixelSize means the size is measured from the
            // content instead of taken as given.
            if (fixedPixelSize.x <= 0 || fixedPixelSize.y <= 0)
            {
                bestSize = calcBestSizeFor(target, target.GetComponent<RectTransform>());
            }

            // Width divided by height. A negative result comes from a negative measured size and
            // is inverted here, before the abnormality check.
            var realtiveAspectRatio = bestSize.x/bestSize.y;
            if (realtiveAspectRatio < 0)
            {
                realtiveAspectRatio = 1/realtiveAspectRatio;
            }

            // More than 10:1 is treated as a failed measurement and replaced by a 440x440 square,
            // which is logged.
            if (realtiveAspectRatio > 10)
            {
                //something went wrong, the calculated size is abnormal, so fall back to a reasonable default size
                var fallback = new Vector2(440f, 440f);
                Log.e("calcBestSizeFor calculated abnormal worldsize=" + bestSize + ", will instead use fallback=" + fallback);
                bestSize = fallback;
            }
            
            if (bestSize.y < 0)
            {
                //pixelsize is square as it was fallen back to default value
                bestSize.y = bestSize.x;
            }
            canvasRect.SetWidth(bestSize.x);
            canvasRect.SetHeight(bestSize.y);
            
            if (resetPosAndRot)
            {
                canvasRect.localPosition = new Vector3(0, 0, 0);
                canvasRect.localRotation = new Quaternion();
            }

            // The world size of the canvas is set by its pixel width. With scale 1 and a 500px
            // wide canvas, each pixel becomes 0.002 world units, so the whole canvas is 1 unit
            // wide.
            var pixelsOfRenderedUi = bestSize.x;
            var newScale = scale/pixelsOfRenderedUi;

            // Out-of-range scales are only logged. The computed scale is still applied on the next
            // line.
            if (newScale > 100f || newScale <= 0) //if the displayed ui is too big for Unity, it will not render it correctly so we better set a reasonable limit here!
            {
                Log.e("newScale=" + newScale + ", passed scale=" + scale + ", calculatedSize=" + bestSize);
            }
            target.transform.localScale = new Vector3(newScale, newScale, newScale);
        }

        public static Vector2 calcBestSizeFor(GameObject ui, RectTransform mostOuterTransform)
        {
            var childs = ui.aEx_GetChildCount();
            // A single child is descended into recursively, so the size is measured on the
            // innermost element that has more than one child, or none.
            if (childs == 1)
            {
                //if the ui layout/control/GameObject has only one child we assume the single child is a AutoLayout-Object that owns a preferredHeight and width property                
                return calcBestSizeFor(ui.aEx_GetChild(0), mostOuterTransform);
            }

            RectTransform inputTransform = ui.GetComponent<RectTransform>();
            forceCalculationOfSizeFor(inputTransform);//we need the size after it is initialized in Unity

            var minSize = inputTransform.rect.size;
            var maxSize = mostOuterTransform.rect.size;

            // The width gap between the outer transform and the content is added to both axes, so
            // the content grows evenly toward the outer width.
            var diff = maxSize.x - minSize.x; //the bigger the smaller we should downscale the UI

            var newMinSize = new Vector2();
            newMinSize.x = minSize.x + diff;
            // If growing overshoots the outer size by less than 10 percent of the new size, snap
            // to the outer size. For example, with min 300x560 and max 400x600, the gap is 100, y
            // becomes 660, and because 60 < 66 it is snapped to 600.
            if (newMinSize.x > maxSize.x && newMinSize.x - maxSize.x < newMinSize.x*0.1f)
            {
                newMinSize.x = maxSize.x;
            }

            // Height uses the same width-based gap. A larger overshoot is kept as it is and is not
            // clamped.
            newMinSize.y = minSize.y + diff;
            if (newMinSize.y > maxSize.y && newMinSize.y - maxSize.y < newMinSize.y*0.1f)
            {
                newMinSize.y = maxSize.y;
            }
            return newMinSize;
        }

        private static void forceCalculationOfSizeFor(RectTransform r)
        {
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(r);
        }

        /// <summary>
        /// Add a basic canvas and sizers to the gameObject
        /// </summary>
        [Obsolete("Dont call manually, is called by SimpleUiScreen automatically!")]
        public void setupAsCanvas(GameObject o, int resolutionFactor = -1)
        {
            o.aEx_GetOrAddComponent<RectTransform>().aEx_initStretchStretch();

            var canvas = o.aEx_GetOrAddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.worldCamera = Camera.main;
            canvas.pixelPerfect = false;
            // A sorting order of 1 draws this overlay canvas above canvases at the default order
            // 0.
            canvas.sortingOrder = 1;//move ui above the 3-dimensional space behind the ui, so push the object to the front

            o.aEx_allowUiInteraction(false);

            //ensure that there is an canvasscaler on the UI
            addCanvasScaler(o, resolutionFactor);

            //add an component that allows to detect clicks on the canvas
            addGraphicRaycaster(o);

            // Content outside the canvas rect is clipped.
            o.aEx_GetOrAddComponent<RectMask2D>(); //mask childrens so they aren't visible outside the canvas area

            //set the position to 0, 0 which refers to the middle of the screen
            var rect = o.aEx_GetOrAddComponent<RectTransform>();
            rect.aEx_setPosXPosY(0, 0);

            //ensure that there is no rotation, so the screen can not flipped any how, always upright
            o.transform.localRotation = Quaternion.Euler(new Vector3());
        }

        private static void addGraphicRaycaster(GameObject target)
        {
            var graphicRaycaster = target.aEx_GetOrAddComponent<GraphicRaycaster>();
            // Blocking is set to 3D objects, so 3D colliders in front of the UI take the click.
            graphicRaycaster.ignoreReversedGraphics = true;
            graphicRaycaster.blockingObjects = GraphicRaycaster.BlockingObjects.ThreeD;
        }

        [Obsolete("In most cases not neccessary in unity 5.2 and above")]
        public void addNestedCanvas(GameObject target)
        {
            target.aEx_GetOrAddComponent<Canvas>();
            addGraphicRaycaster(target);
        }

        public static void addCanvasScaler(GameObject o, int resolutionFactor = -1)
        {
            //Scales all UI when Screen is resized
            if (resolutionFactor < 0)
            {
                resolutionFactor = calcResolutionFactor();
            }
            var cs = o.aEx_GetOrAddComponent<CanvasScaler>();

            //Set the scaling factor of UI on the screen
            cs.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;

            //set the reference resolution
            cs.referenceResolution = new Vector2(resolutionFactor, resolutionFactor);

            //Scale object to match either width or height for resolution independence
            cs.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;

            //Calculation when screen matches aspect ratio, 50% scaled by height and 50% by width
            cs.matchWidthOrHeight = 0.5f;
        }

        private static int calcResolutionFactor()
        {
            int currentFactor;

            //as ui is size independet we should only save the fixed size in density pixels (which
            //are always the same all screen sizes, 1dp = 1px at 160dpi - so in act the size of the
            //ui is specified in density independen pixels
            float screenW = Mathf.Max(Screen.width, Screen.height);

            screenW = screenW.PixelToDp();

            float dpMin = 80; //smartphone 80 dp are still usable - any higher resolution would lead to to smal fonts
            float dpMax = 1600; //for classical desktop monitors or ultra-hd displays we don't wan't to have larger fonts
            float ratingMin = 200; //dp rating for the min specified density independen pixelsize in #dpMin (200px)
            float ratingMax = 1200; //dp rating for the max specified density independen pixelsize in #dpMax (1200px)
            // Clamp to the supported dp range, so that tiny or huge screens reuse the edge values
            // and dpRating always stays between 0 and 1.
            if (screenW < dpMin)
            {
                screenW = dpMin;
            }
            if (screenW > dpMax)
            {
                screenW = dpMax;
            }

            // The clamped width is mapped linearly onto 200 to 1200. For example, 840dp gives
            // (840-80)/(1600-80) = 0.5, so the reference resolution becomes 200 + 0.5*1000 = 700.
            float dpRating = (screenW - dpMin)/(dpMax - dpMin); //calculates how much like in percent 0% to 100% corresponds to how much dp the user got on his screen.
            // The cast truncates toward zero, so the factor is always a whole number from 200 to
            // 1200 inclusive.
            currentFactor = (int) (ratingMin + dpRating*(ratingMax - ratingMin));

            return currentFactor;
        }

        internal GameObject newProgressBar(int percent = 0, Color barColor = default(Color), float relativeWidth = 1, float height = 5, int progressValue = -1, Color? colorUsed = null)
        {
            // progressValue and colorUsed are other names for percent and barColor.
            if (progressValue >= 0) percent = progressValue;
            if (colorUsed.HasValue) barColor = colorUsed.Value;
            var progressBar = new GameObject("ProgressBar");
            var slider = progressBar.aEx_GetOrAddComponent<Slider>();
            // The value is a percent and is clamped by the slider to 0 to 100.
            slider.maxValue = 100;
            slider.transition = Selectable.Transition.None;
            var navigation = slider.navigation;
            navigation.mode = Navigation.Mode.None;
            slider.navigation = navigation;

            var fill = progressBar.aEx_addChild(new GameObject("Fill"), false, false);
            var fillImage = fill.aEx_GetOrAddComponent<Image>();
            fillImage.color = barColor;

            applyLayoutElem(progressBar, relativeWidth, height);
            // The fill is anchored along the top, and the slider moves its right edge with the
            // value.
            slider.fillRect = initTransformStretchTop(fill);
            slider.value = percent;

            return progressBar;
        }

        public GameObject newImage(Color color, float height, float relativeWidth = 1)
        {
            var imageGa = new GameObject("Image_ColorBg");
            var image = imageGa.aEx_GetOrAddComponent<Image>();
            image.color = color;
            applyLayoutElem(imageGa, relativeWidth, height);
            return imageGa;
        }

        public GameObject newImageSwitch(string imagePath, bool isActivated, Func<bool, bool> command)
        {
            return newImageSwitch(imagePath, isActivated, defaultElementHeight, command);
        }

        public GameObject newImageSwitch(string imagePath, bool isActivated, float height, Func<bool, bool> command)
        {
            return newImageSwitch(imagePath, isActivated, Color.white, Color.gray, 1, height, command);
        }

        /// <summary>
        /// Returns an image that behaves like a switch, it is tinted with #activeTint when activated and with
        /// #inactiveTint when not activated. The #command decides which state the switch has after a click.
        /// </summary>
        public GameObject newImageSwitch(string imagePath, bool isActivated, Color activeTint, Color inactiveTint, float relativeWidth, float height, Func<bool, bool> command,
            Action<Action<bool>> onRemoteContrReady = null)
        {
            var switchGa = new GameObject("ImgBtn:" + Path.GetFileNameWithoutExtension(imagePath));
            var image = setupAsImage(switchGa, imagePath, relativeWidth, height);
            var currentState = isActivated;
            image.aEx_setColor(currentState ? activeTint : inactiveTint);

            setOnClick(switchGa, a =>
            {
                // command gets the requested state and returns the state actually taken, so
                // returning the old value vetoes the click and keeps the tint as it was.
                currentState = command(!currentState);
                image.aEx_setColor(currentState ? activeTint : inactiveTint);
            });

            if (onRemoteContrReady != null)
            {
                // Remote changes set the state and tint without calling command.
                Action<bool> setSwitchValue = newSwitchValue =>
                {
                    currentState = newSwitchValue;
                    image.aEx_setColor(currentState ? activeTint : inactiveTint);
                };
                onRemoteContrReady(setSwitchValue);
            }

            return switchGa;
        }

        public GameObject newIconButtonWithText(string iconPath, string iconCaption, UnityAction<GameObject> onClick = null, float scalingFactor = 1, float fadeInDuration = 0.5f)
        {
            return newIconButtonWithText(iconPath, iconCaption, colorTextPrimary, colorButtonBg, onClick, scalingFactor, fadeInDuration);
        }

        public GameObject newIconButtonWithText(string iconPath, string iconCaption, Color textColor, Color squareColor, UnityAction<GameObject> onClick, float scalingFactor = 1,
            float fadeInDuration = 0.5f)
        {
            // Spacing scales with the square of the factor and padding linearly. For example,
            // factor 2 gives spacing 32 and padding 16 with the defaults.
            var panel = newVerticalPanel(defaultSpacing*scalingFactor*scalingFactor, (int) (defaultPadding*scalingFactor));
            // Without the fitter, the panel's height is left to the parent layout and does not
            // follow its content.
            panel.aEx_RemoveComponent<ContentSizeFitter>(false);
            if (squareColor.a > 0)
            {
                panel.aEx_GetOrAddComponent<Image>().color = squareColor;
            }
            setOnClick(panel, onClick);

            var icon = newImage(iconPath, defaultRelativeIconWidth);
            if (scalingFactor != 1)
            {
                var iconLayout = icon.GetComponent<LayoutElement>();
                iconLayout.preferredHeight = iconLayout.preferredHeight*scalingFactor;
            }
            addShadows(icon, elemShadowCount);
            panel.aEx_addChild(icon, false, false);

            //the more icons are placed before this one, the later it fades in
            Func<float> getDelay = () =>
            {
                // Each position among the siblings adds half a fade duration of delay, up to 3.
                // For example, index 4 with a duration of 0.5 gives 1.
                float delay = panel.transform.GetSiblingIndex()*fadeInDuration/2f;
                if (delay > 3)
                {
                    delay = 3;
                }
                return delay;
            };

            icon.aEx_GetOrAddComponent<FadeInViaScaleAnimation>().duration = fadeInDuration;
            icon.aEx_GetOrAddComponent<FadeInViaScaleAnimation>().getDelayInSeconds = getDelay;

            var caption = panel.aEx_addChild(newTextCaption(iconCaption, textColor, (int) (defaultFontSize*scalingFactor), TextAnchor.MiddleCenter, 1, -1), false, false);
            caption.aEx_GetOrAddComponent<FadeInViaScaleAnimation>().duration = fadeInDuration;
            caption.aEx_GetOrAddComponent<FadeInViaScaleAnimation>().getDelayInSeconds = getDelay;

            return panel;
        }

        public GameObject newIcon(string imagePath, UnityAction<GameObject> command = null, bool applyShaddow = true)
        {
            var icon = newImage(imagePath, defaultRelativeIconWidth, command);
            if (applyShaddow)
            {
                addShadows(icon, elemShadowCount);
            }
            return icon;
        }

        // scale is another name for relativeWidth, imageClick for command, and size and iconSize for imgHeight.
        public GameObject newImage(string imagePath, float relativeWidth = 1, UnityAction<GameObject> command = null, float imgHeight = -1, int imageWidth = 0,
            float scale = -1, UnityAction<GameObject> imageClick = null, float size = -1, float iconSize = -1)
        {
            var image = new GameObject("Image");
            setupAsImage(image, imagePath, scale >= 0 ? scale : relativeWidth, size >= 0 ? size : iconSize >= 0 ? iconSize : imgHeight, imageWidth);
            command = command ?? imageClick;
            if (command != null)
            {
                setOnClick(image, command);
            }
            return image;
        }

        public GameObject newImageWithPrefferedWidth(string imagePath, float relativeWidth, int preferredWidth, UnityAction<GameObject> command = null, float maxHeight = -1)
        {
            var image = new GameObject("Image");
            setupAsImage(image, imagePath, relativeWidth, maxHeight, preferredWidth);
            if (command != null)
            {
                setOnClick(image, command);
            }
            return image;
        }

        public GameObject newImage(Sprite sprite, float relativeWidth = 1, UnityAction<GameObject> command = null, float maxHeight = -1)
        {
            var image = new GameObject("Image");
            setupAsImage(image, sprite, relativeWidth, maxHeight);
            if (command != null)
            {
                setOnClick(image, command);
            }
            return image;
        }

        public GameObject newRawImage(Texture texture, float relativeWidth, UnityAction<GameObject> command = null, float maxHeight = -1)
        {
            var image = new GameObject("RAWImage");
            setupAsRAWImage(image, texture, relativeWidth, maxHeight);
            if (command != null)
            {
                setOnClick(image, command);
            }
            return image;
        }

        private Image setupAsImage(GameObject image, string imagePath, float relativeWidth, float maxHeight = -1, int prefferedWidth = 0)
        {
            Sprite sprite = null;
            if (imagePath != null)
            {
                sprite = IO.loadAsset<Sprite>(imagePath);
            }
            return setupAsImage(image, sprite, relativeWidth, maxHeight, prefferedWidth);
        }

        public GameObject newCloseButton(SimpleUiScreen ui, string closeText = "Close", Action onCloseCallback = null)
        {
            var container = newHorizontalPanel();
            container.aEx_addChild(newButton(closeText, a =>
            {
                if (ui.saveAndCloseScreen() && onCloseCallback != null)
                {
                    onCloseCallback();
                }
            }), false, false);
            return container;
        }

        public GameObject newCancelOkButtonsV2(SimpleUiScreen ui, string primaryActionText, Action onPrimaryActionCallback = null, string cancelText = "Cancel",
            Action onCancelCallback = null)
        {
            var container = newHorizontalPanel();

            var cancelButton = container.aEx_addChild(newButton(cancelText, 1, a =>
            {
                if (ui.cancelAndCloseScreen())
                {
                    onCancelCallback.InvokeIfNotNull();
                }
            }), false, false);
            cancelButton.GetComponent<Image>().fillCenter = false;
            cancelButton.GetComponentInChildren<Text>().color = colorAccent;

            var primaryButton = container.aEx_addChild(newButton(primaryActionText, 1, colorAccent, a =>
            {
                if (ui.saveAndCloseScreen())
                {
                    onPrimaryActionCallback.InvokeIfNotNull();
                }
            }), false, false);
            primaryButton.GetComponentInChildren<Text>().color = colorButtonText;

            return container;
        }

        [Obsolete("Use newCancelOkButtonsV2 instead")]
        public GameObject newCancelOkButtons(SimpleUiScreen ui, string cancelText = "Cancel", string okText = "Ok", Action onOkCallback = null, Action onCancelCallback = null)
        {
            var container = newHorizontalPanel();
            container.aEx_addChild(newBorderlessButton(cancelText, GOLDEN_CUT_SHORT_PART, colorButtonText, a =>
            {
                if (ui.cancelAndCloseScreen() && onCancelCallback != null)
                {
                    onCancelCallback();
                }
            }), false, false);
            container.aEx_addChild(newBorderlessButton(okText, GOLDEN_CUT_LONG_PART, a =>
            {
                if (ui.saveAndCloseScreen() && onOkCallback != null)
                {
                    // Ok is the wider part of the golden split, so the two buttons share the row
                    // about 38 to 62 percent.
                    onOkCallback();
                }
            }), false, false);
            return container;
        }

        public GameObject newKeyValuePair(string key, string value, float wKey = GOLDEN_CUT_SHORT_PART, float wValue = GOLDEN_CUT_LONG_PART)
        {
            var container = newHorizontalPanel();
            container.aEx_addChild(newText(key, wKey), false, false);
            container.aEx_addChild(newText(value, wValue), false, false);
            return container;
        }

        /// <summary>
        /// Returns an image of the given height that is clipped by its container, with an optional caption
        /// shown in the lower left corner above the image.
        /// </summary>
        public GameObject newImage(string imagePath, string imageCaption, float imageHeightInPx, UnityAction<GameObject> onClick = null, float relativeWidth = 1)
        {
            var container = new GameObject("ImageContainer");
            applyLayoutElem(container, relativeWidth, imageHeightInPx);
            // The image is scaled to cover the container, and this mask clips the overflow.
            container.aEx_GetOrAddComponent<RectMask2D>();

            var image = new GameObject("Image");
            initTransformStretchStretch(image);
            setupAsImage(image, imagePath, relativeWidth);
            container.aEx_addChild(image, false, false);

            if (onClick != null)
            {
                setOnClick(container, onClick);
            }

            if (!imageCaption.isNullOrEmpty())
            {
                var caption = new GameObject("ImageCaption");
                container.aEx_addChild(caption, false, false);
                initTransformStretchStretch(caption);
                float captionPadding = defaultPadding;
                caption.aEx_GetOrAddComponent<RectTransform>().offsetMin = new Vector2(captionPadding, captionPadding);
                // The caption is inset by defaultPadding from the left and bottom and sits above
                // the image in the lower left. A shadow keeps it legible on light images.
                setupAsText(caption, imageCaption, colorContrastToPrimary, defaultSubcaptionFontSize, TextAnchor.LowerLeft);
                caption.aEx_GetOrAddComponent<Shadow>().effectColor = colorPrimaryDark;
            }

            return container;
        }

        public GameObject newActionbar(SimpleUiScreen ui, string title, TextAnchor titlePos = TextAnchor.MiddleLeft)
        {
            return newActionbar(ui, title, colorPrimary, titlePos);
        }

        public GameObject newActionbar(SimpleUiScreen ui, string title, Color actionbarBgColor, TextAnchor titlePos = TextAnchor.MiddleLeft)
        {
            return newActionbar(title, actionbarBgColor, ui, true, titlePos, false, 0, 1);
        }

        public GameObject newActionbar(SimpleUiScreen ui, string title, bool enforceBackButton)
        {
            return newActionbar(title, colorPrimary, ui, true, TextAnchor.MiddleLeft, enforceBackButton, 0, 1);
        }

        public GameObject newActionbar(string title, Color actionbarColor, SimpleUiScreen ui, bool showBackButton = true, TextAnchor titlePos = TextAnchor.MiddleLeft,
            bool enforceBackButton = false, float shadowDirectionX = 0, float shadowDirectionY = 1, TextAnchor? style = null, int padding = -1)
        {
            var horizontalPanel = newHorizontalPanel();
            // style is the title's alignment (as titlePos); a given padding replaces the bar's.
            titlePos = style ?? titlePos;
            if (padding >= 0) horizontalPanel.GetComponent<HorizontalLayoutGroup>().setPadding(padding);

            if (showBackButton || enforceBackButton)
            {
                if (ui != null)
                {
                    if (enforceBackButton || ui.hasPreviousScreen())
                    {
                        // The button is inserted as the first child, to the left of the title.
                        horizontalPanel.aEx_addChild(newDefaultBackButton(ui, enforceBackButton), false, true);
                    }
                    else
                    {
                        //the screen stack may not be known yet, so check again on the next update
                        MonoCommandFactory.execOnNextUpdate(horizontalPanel, () =>
                        {
                            horizontalPanel.aEx_addChild(newDefaultBackButton(ui, enforceBackButton), false, true);
                        }, 1);
                    }
                }
            }

            var titleColor = colorContrastToPrimary;
            horizontalPanel.aEx_addChild(newTextCaption(title, titleColor, -1, titlePos, 1 - defaultRelativeIconWidth, defaultElementHeight), false, false);

            var background = horizontalPanel.aEx_GetOrAddComponent<Image>();
            addShadows(horizontalPanel, shadowCount, shadowDirectionX, shadowDirectionY);
            background.color = actionbarColor;

            return horizontalPanel;
        }

        [Obsolete("Dont use this method, instead create a OnCancelListener and add it to the UI, otherwise cancel events like the physical back-button of the device will behave different to the virtual Back Button!")]
        public GameObject newDefaultBackButton(SimpleUiScreen ui, bool enforceBackButton = false)
        {
            // With no previous screen and no enforcement, there is nothing to go back to, so no
            // button is made.
            if (!enforceBackButton && !ui.hasPreviousScreen())
            {
                return null;
            }
            return newDefaultBackButton(a => ui.cancelAndCloseScreen());
        }

        [Obsolete("Dont use this method, instead create a OnCancelListener and add it to the UI, otherwise cancel events like the physical back-button of the device will behave different to the virtual Back Button!")]
        public GameObject newDefaultBackButton(UnityAction<GameObject> onBackClicked)
        {
            return newIcon("RenraVo/SimpleUi/Icons/white/toolbar/backWithoutRing", onBackClicked, true);
        }

        /// <summary>
        /// Level 0: Low performance, use on SimpleUI-Container (or nested scroll-elements with forward/backward borders)
        /// Level 1: Medium performance loss, use on all Elements like headlines, the default font size in the default Material UI 
        /// Level 2: increased performance loss, 
        /// Level 3: highest performance loss. max. use 2-4 elements per screen at all at the same time and disable scrolling for this elements
        /// </summary>
        [Obsolete("use the addShadows-method instead and specify the nr of shaddows")]
        public GameObject addShadow(GameObject target, float shadowDirectionX = 1f, float shadowDirectionY = 1f)
        {
            return addShadows(target, this.shadowCount, shadowDirectionX, shadowDirectionY);
        }

        /// <summary>
        /// Level 0: Low performance, use on SimpleUI-Container (or nested scroll-elements with forward/backward borders)
        /// Level 1: Medium performance loss, use on all Elements like headlines, the default font size in the default Material UI 
        /// Level 2: increased performance loss, 
        /// Level 3: highest performance loss. max. use 2-4 elements per screen at all at the same time and disable scrolling for this elements
        /// </summary>
        private static GameObject addShadows(GameObject target, int count, float shadowDirectionX = 1, float shadowDirectionY = 1)
        {
            // Any existing Shadow makes this a no-op, so the first call decides the shadow count
            // for the element. Later calls with another count or direction are ignored.
            if(target.GetComponent<Shadow>() != null)
            {
                //target already has an shaddow
                return target;
            }

            for (int i = 0; i < count; i++)
            {
                // Each Shadow is a separate mesh effect, so rendering cost grows with count. This
                // is why elemShadowCount is kept separate from shadowCount.
                var shaddow = target.AddComponent<Shadow>();
                // The x offset alternates in sign and grows with i, while y grows downward. With 3
                // shadows this gives (0,-1), (-0.9,-1.5) and (1.8,-2), each multiplied by the
                // direction factors.
                float x = (1 + ((i % 2) * -2)) * 0.9f * i;
                float y = -1 - 0.5f * i;
                shaddow.effectDistance = new Vector2(shadowDirectionX * x, shadowDirectionY * y);
                shaddow.effectColor = new Color(0f, 0f, 0f, 0.223f);
            }

            return target;
        }

        public UIEffect addShaddowV2Outline(GameObject target, int size = 10, bool outline = true, float alpha = 0.25f)
        {
            // size is mirrored into a down-right offset, for example 10 gives (10, -10).
            return addShaddowV2(target, new Vector2(size, -size), outline, alpha);
        }

        public UIEffect addShaddowV2LeftBottom(GameObject target, int size = 10, bool outline = false, float alpha = 0.5f)
        {
            return addShaddowV2(target, new Vector2(size, -size), outline, alpha);
        }

        public UIEffect addShaddowV2(GameObject target, Vector2 size, bool outline, float alpha)
        {
            // The effect goes on the first Image in the hierarchy, which may be the target itself
            // or a child. Without any Image, the lookup has nothing to attach to.
            var uiEffect = target.GetComponentInChildren<Image>().gameObject.aEx_GetOrAddComponent<UIEffect>();
            uiEffect.shadowMode = outline ? UIEffect.ShadowMode.Outline : UIEffect.ShadowMode.Shadow;
            var shaddowColor = Color.black;
            shaddowColor.a = alpha;
            uiEffect.shadowColor = shaddowColor;
            uiEffect.blurMode = UIEffect.BlurMode.Medium;
            uiEffect.shadowBlur = 2.6f;
            uiEffect.effectDistance = size;
            return uiEffect;
        }

        #endregion

        #region Label Methods

        /// <summary>
        /// Returns an ui element that contains the given text only.
        /// </summary>
        /// <param name="textString"></param>
        /// <param name="relativeWidth"></param>
        /// <returns></returns>
        public GameObject newText(string textString, float relativeWidth = 1, float targetXXsizeRelativeToStretch = -1, float factor = -1)
        {
            // targetXXsizeRelativeToStretch and factor are other names for relativeWidth.
            relativeWidth = targetXXsizeRelativeToStretch >= 0 ? targetXXsizeRelativeToStretch : factor >= 0 ? factor : relativeWidth;
            var textGa = new GameObject("Text '" + getFirstCharsOf(textString) + "'");

            setupAsText(textGa, textString, alignment: TextAnchor.MiddleLeft);
            applyLayoutElem(textGa, relativeWidth, -1);

            return textGa;
        }

        /// <summary>
        /// Creates a ui element that can be used as caption/header element in combination with a button
        /// as the default text-alignment is set to center.
        /// </summary>
        /// <param name="textString"></param>
        /// <param name="fontSize">the font size to use, if -1 is given the default caption font size will be used</param>
        /// <param name="alignment">the alignment of the text inside the box</param>
        /// <param name="relativeWidth"></param>
        /// <returns></returns>
        // align, horizontalAlign and anchor are other names for alignment, targetXXsizeRelativeToStretch
        // for relativeWidth; widthMode is the preferred width (-1 the text's own, 0 from relativeWidth,
        // more a fixed width) and height the preferred height (-1 if you don't care).
        public GameObject newTextCaption(string textString, int fontSize = -1, TextAnchor alignment = TextAnchor.MiddleCenter, float relativeWidth = 1,
            TextAnchor? align = null, TextAnchor? horizontalAlign = null, TextAnchor? anchor = null, float targetXXsizeRelativeToStretch = -1, int widthMode = 0, float height = -1)
        {
            alignment = align ?? horizontalAlign ?? anchor ?? alignment;
            if (targetXXsizeRelativeToStretch >= 0) relativeWidth = targetXXsizeRelativeToStretch;
            var caption = newTextCaption(textString, fontSize, alignment, colorTextPrimary, relativeWidth, true, height);
            caption.GetComponent<LayoutElement>().preferredWidth = widthMode;
            return caption;
        }

        /// <summary>
        /// Creates a ui element that can be used as caption/header element in combination with a button
        /// as the default text-alignment is set to center.
        /// </summary>
        /// <param name="textString"></param>
        /// <param name="textColor"></param>
        /// <param name="fontSize">the font size to use, if -1 is given the default caption font size will be used</param>
        /// <param name="alignment">the alignment of the text inside the box</param>
        /// <param name="relativeWidth"></param>
        /// <param name="preferredHeight">the preferred height, -1 if you don't care about the height</param>
        /// <returns></returns>
        public GameObject newTextCaption(string textString, Color textColor, int fontSize = -1, TextAnchor alignment = TextAnchor.MiddleCenter, float relativeWidth = 1, float preferredHeight = -1, TextAnchor? align = null)
        {
            // align is another name for alignment.
            alignment = align ?? alignment;
            return newTextCaption(textString, fontSize, alignment, textColor, relativeWidth, true, preferredHeight);
        }

        private GameObject newTextCaption(string textString, int fontSize, TextAnchor alignment, Color captionColor, float relativeWidth = 1, bool removeTopBottomPadding = true, float preferredHeight = -1)
        {
            if (fontSize < 0)
            {
                fontSize = this.defaultCaptionFontSize;
            }

            var captionParent = newVerticalPanel(); //add some padding (called borderSpacing) as we don't want to fill the parents complete width

            //text caption
            var captionGa = captionParent.aEx_addChild(new GameObject("Caption"), false, false);
            var captionText = setupAsText(captionGa, textString, captionColor, fontSize, alignment);

            applyLayoutElem(captionParent, relativeWidth, preferredHeight);

            //Remove top & bottom padding from caption box
            if (removeTopBottomPadding)
            {
                var padding = captionParent.GetComponent<LayoutGroup>().padding;
                padding.top = 0;
                padding.bottom = 0;
            }

            return captionParent;
        }

        /// <summary>
        /// Returns the first few chars of the given String #textString via #nrOfChars is reached. If
        /// the input string is shorter it returns the input string. Appends a '..' after the output if there
        /// is not all of the input string returned via the result.
        /// </summary>
        /// <param name="textString"></param>
        /// <param name="nrOfChars"></param>
        /// <returns></returns>
        private string getFirstCharsOf(string textString, int nrOfChars = 13)
        {
            // Null or empty input is returned as it is, so the object name becomes "Text ''".
            if (textString.isNullOrEmpty())
            {
                return textString;
            }

            // The length is clamped to the text, for example "Hello world example" (19 chars)
            // becomes "Hello world e..".
            if (textString.Length < nrOfChars)
            {
                nrOfChars = textString.Length;
            }

            var firstCharsOf = textString.Substring(0, nrOfChars);
            if (textString.Length > nrOfChars)
            {
                firstCharsOf += ".."; //Mark the String as non-complete, it contains more chars we are not showing
            }

            return firstCharsOf;
        }

        #endregion

        #region Warnings and Images
        
        public GameObject newWarningText(string text, float iconWeight = -1f, TextAnchor alignment = TextAnchor.MiddleCenter)
        {
            return newWarningText(text, this.colorWarningText, iconWeight, alignment);
        }

        public GameObject newWarningText(string text, Color warningColor, float iconWeight = -1f, TextAnchor alignment = TextAnchor.MiddleCenter)
        {
            var warningText = newTextWithImage("RenraVo/SimpleUi/Icons/white/ic_warning", text, iconWeight, alignment);

            var theText = warningText.GetComponentsInChildren<Graphic>();
            foreach (var graph in theText)
            {
                graph.color = warningColor;
            }

            var bg = warningText.aEx_GetOrAddComponent<Image>();
            bg.color = this.colorWarningBackground;

            return warningText;
        }

        /// <summary>
        /// Returns the element as wrapper for an image and an text.
        /// </summary>
        /// <param name="iconPath"></param>
        /// <param name="text"></param>
        /// <param name="iconWeight"></param>
        /// <param name="alignment"></param>
        /// <param name="padding"></param>
        /// <param name="spacing"></param>
        /// <returns></returns>
        public GameObject newTextWithImage(string iconPath, string text, float iconWeight = -1, TextAnchor alignment = TextAnchor.MiddleCenter, int padding = 8, int spacing = 8, int padLeft = -1, int padRight = -1)
        {
            if (iconWeight < 0)
            {
                iconWeight = this.defaultRelativeIconWidth;
            }

            var container = newHorizontalPanel(padding, spacing, alignment);
            // padLeft and padRight, when given, replace the padding on that side.
            var sidePadding = container.GetComponent<HorizontalLayoutGroup>().padding;
            if (padLeft >= 0) sidePadding.left = padLeft;
            if (padRight >= 0) sidePadding.right = padRight;

            var img = container.aEx_addChild(newImage(iconPath, iconWeight, null, defaultElementHeight), false, false);
            addShadows(img, elemShadowCount);

            container.aEx_addChild(newText(text, 1 - iconWeight), false, false);

            return container;
        }

        /// <summary>
        /// Returns the element as wrapper for an image represented as a button with WITHOUT a border.
        /// </summary>
        /// <param name="iconPath"></param>
        /// <param name="text"></param>
        /// <param name="clickAction"></param>
        /// <param name="iconWeight"></param>
        /// <param name="relativeWidth"></param>
        /// <param name="useShadowOnImage"></param>
        /// <returns></returns>
        public GameObject newButtonWithImage(string iconPath, string text, UnityAction<GameObject> clickAction, float iconWeight = -1, float relativeWidth = 1, bool useShadowOnImage = true, float iconScale = 1)
        {
            GameObject wrapper, imageGo, textGo;

            iconWeight = setupButtonWithImage(iconPath, text, clickAction, iconWeight, relativeWidth, useShadowOnImage, out wrapper, out imageGo, out textGo);
            // The icon is drawn at iconScale times its size.
            imageGo.transform.localScale *= iconScale;

            textGo.GetComponent<Text>().color = this.colorButtonText;

            return wrapper;
        }

        /// <summary>
        /// Returns the element as wrapper for an image represented as a button with WITHOUT a border.
        /// </summary>
        /// <param name="iconPath"></param>
        /// <param name="text"></param>
        /// <param name="clickAction"></param>
        /// <param name="foregroundColor"></param>
        /// <param name="iconWeight"></param>
        /// <param name="relativeWidth"></param>
        /// <param name="useShadowOnImage"></param>
        /// <returns></returns>
        public GameObject newButtonWithImage(string iconPath, string text, UnityAction<GameObject> clickAction, Color foregroundColor, float iconWeight = -1, float relativeWidth = 1, bool useShadowOnImage = true)
        {
            GameObject wrapper, imageGo, textGo;

            iconWeight = setupButtonWithImage(iconPath, text, clickAction, iconWeight, relativeWidth, useShadowOnImage, out wrapper, out imageGo, out textGo);

            imageGo.GetComponent<Image>().color = foregroundColor;
            textGo.GetComponent<Text>().color = foregroundColor;

            return wrapper;
        }

        private float setupButtonWithImage(string iconPath, string text, UnityAction<GameObject> clickAction, float iconWeight, float relativeWidth, bool useShadowOnImage, out GameObject wrapper, out GameObject imageGo, out GameObject textGo)
        {
            if (iconWeight < 0)
            {
                iconWeight = this.defaultRelativeIconWidth;
            }

            var height = this.defaultElementHeight;

            wrapper = new GameObject("Button " + text);
            applyLayoutElem(wrapper, relativeWidth, height);
            // A fully transparent button color disables the background image, which leaves only
            // the text and ripple.
            var hasButtonBgColor = colorButtonBg.a > 0;
            var background = setBackground(wrapper, this.defaultButtonBg, this.colorButtonBg);
            if (!hasButtonBgColor)
            {
                background.enabled = false;
            }

            setOnClick(wrapper, clickAction);

            //Wrapper container containing the Image and Text side by side
            addShadows(wrapper, elemShadowCount);
            var hPanel = wrapper.aEx_addChild(newHorizontalPanel(), false, false);
            hPanel.GetComponent<HorizontalLayoutGroup>().childForceExpandHeight = true;
            applyLayoutElem(hPanel, 1, height);

            //icon of the button
            imageGo = hPanel.aEx_addChild(newImage(iconPath, iconWeight, null, height), false, false);
            if (useShadowOnImage)
            {
                addShadows(imageGo, elemShadowCount);
            }

            //text on the button
            textGo = hPanel.aEx_addChild(newText(text, 1 - iconWeight), false, false);
            return iconWeight;
        }

        #endregion

        #region Setup Textes, Buttons

        /// <summary>
        /// Display text in a textfield.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="text"></param>
        /// <param name="fontSize"></param>
        /// <param name="alignment"></param>
        /// <returns>the UI.Text component of the target GameObject</returns>
        private Text setupAsText(GameObject target, string text, int fontSize = -1, TextAnchor alignment = TextAnchor.MiddleLeft, bool resizeTextForBestFit = true)
        {
            return setupAsText(target, text, colorTextPrimary, fontSize, alignment, resizeTextForBestFit);
        }

        /// <summary>
        /// Display text in a textfield of the given color
        /// </summary>
        /// <param name="target"></param>
        /// <param name="text"></param>
        /// <param name="fontSize"></param>
        /// <param name="alignment"></param>
        /// <param name="resizeTextForBestFit"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        private Text setupAsText(GameObject target, string text, Color color, int fontSize = -1, TextAnchor alignment = TextAnchor.MiddleLeft, bool resizeTextForBestFit = true)
        {
            var textComp = target.aEx_GetOrAddComponent<Text>();
            textComp.text = text;
            textComp.font = this.defaultFont;
            textComp.alignment = alignment;

            textComp.color = color;
            
            if (fontSize < 0)
            {
                fontSize = this.defaultFontSize;
            }

            textComp.fontSize = fontSize;
            // Best fit shrinks text down to 12pt at most and never grows it past the requested
            // size. A size of 0 turns best fit off.
            if (fontSize != 0 && resizeTextForBestFit)
            {
                textComp.resizeTextForBestFit = true;
                textComp.resizeTextMaxSize = fontSize;
                textComp.resizeTextMinSize = MIN_TEXT_SIZE;
            }

            return textComp;
        }

        #endregion

        #region Checkbox, Radio, Input

        /// <summary>
        /// Creates an ui element which can be used as checkbox would look, AKA displays the
        /// currently selected value for input and it is possible to click it to change the current value. Suggested
        /// value for input would be true/false, so true means activated while false means not activated.
        ///
        /// By default the checkbox looks "nice" as specified by material design.
        /// </summary>
        /// <param name="textString"></param>
        /// <param name="currentValue">whether the checkbox is checked</param>
        /// <param name="callback">called whenever the value of the checkbox changes, is the checkbox checked the boolean is true, and false if its not checked anymore!</param>
        /// <returns></returns>
        public GameObject newCheckbox(string textString, bool currentValue, Func<bool, bool> callback, Func<bool, bool> onValueChanged = null)
        {
            return newCheckbox(textString, currentValue, callback, "RenraVo/MaterialUi/Images/Checkbox/checkbox_200%", "RenraVo/MaterialUi/Images/Checkbox/checkboxframe_thin_200%", onValueChanged);
        }

        public GameObject newRadioButton(string textString, bool currentValue, Func<bool, bool> callback, Func<bool, bool> onValueChanged = null)
        {
            return newCheckbox(textString, currentValue, callback,
                "RenraVo/MaterialUi/Images/Radio/radio_dot_200%", "RenraVo/MaterialUi/Images/Radio/radio_ring_200%", onValueChanged);
        }

        /// <summary>
        /// Creates an ui element which can be used as checkbox like control which allows to specify what images
        /// would look like. AKA displays the currently selected value for input and it is possible to click it to change the current value. Suggested
        /// value for input would be true/false, so true means activated while false means not activated.
        /// </summary>
        /// <param name="textString"></param>
        /// <param name="currentValue">whether the checkbox is checked</param>
        /// <param name="callback">called whenever the value of the checkbox changes, is the checkbox checked the boolean is true, and false if its not checked anymore!</param>
        /// <param name="ic_checkedState"></param>
        /// <param name="ic_uncheckedState"></param>
        /// <returns></returns>
        public GameObject newCheckbox(string textString, bool currentValue, Func<bool, bool> callback, string ic_checkedState, string ic_uncheckedState, Func<bool, bool> onValueChanged=null)
        {
            var wrapper = newHorizontalPanel();
            var toggle = wrapper.aEx_GetOrAddComponent<Toggle>();
            toggle.isOn = currentValue;

            if (callback != null)
            {
                var osl = wrapper.aEx_GetOrAddComponent<OnSaveListener>();
                osl.onSave = () =>
                {
                    // Saving is a no-op returning true when the toggle is back at its initial
                    // value. callback only runs for a real change.
                    if (currentValue == toggle.isOn)
                    {
                        return true;
                    }
                    else
                    {
                        //the first or only argument we have to return is the current value so that when the user clicks the checkbox
                        //we can determine whether he wants to change anything or now
                        return callback(toggle.isOn);
                    }
                };
            }

            if (onValueChanged != null)
            {
                toggle.onValueChanged.AddListener(newValue =>
                {
                    // A rejected change is reverted. Setting isOn fires this listener again with
                    // the reverted value, which onValueChanged must also accept, or the toggle
                    // flips back and forth.
                    if (!onValueChanged(newValue))
                    {
                        //value was rejected by the user, so we wan't to abort it and set it to the previous value
                        toggle.isOn = !newValue;
                    }
                });
            }
            toggle.setTransitionColors(this.colorTextPrimary, this.colorAccent);
            if (textString != null)
            {
                wrapper.aEx_addChild(newText(textString), false, false);
            }

            var toggleBackground = wrapper.aEx_GetOrAddChild("ToggleBackground");
            toggleBackground.aEx_GetOrAddComponent<RectTransform>().aEx_setScale(1);
            // Scale 1 is set explicitly, because the checkmark inside uses a relative scale of
            // 0.9.
            toggleBackground.aEx_GetOrAddComponent<HorizontalLayoutGroup>();

            //Unchecked
            toggle.targetGraphic = setupAsImage(toggleBackground, ic_uncheckedState, 0.11f);

            //Checked
            var checkMark = toggleBackground.aEx_GetOrAddChild("Checkmark");
            var checkMarkImg = setupAsImage(checkMark, ic_checkedState, 0.1f);
            checkMark.aEx_GetOrAddComponent<RectTransform>().aEx_setScale(0.9f);
            checkMarkImg.color = this.colorAccent;
            toggle.graphic = checkMarkImg;

            return wrapper;
        }

        /// <summary>
        /// Returns an input field in material ui style with the given #name as placeholder.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="relativeWidth"></param>
        /// <param name="currentValue"></param>
        /// <param name="onSaveCallback"></param>
        /// <param name="onValueChanged"></param>
        /// <returns></returns>
        public GameObject newInputField(string name, float relativeWidth, string currentValue, Func<string, bool> onSaveCallback, UnityAction<string> onValueChanged = null)
        {
            var wrapper = new GameObject("InputField");
            setupAsInputFieldMaterialUi(wrapper, name, currentValue, onSaveCallback, onValueChanged);
            applyLayoutElem(wrapper, relativeWidth: relativeWidth, preferredHeight: this.defaultElementHeight);
            return wrapper;
        }

        /// <summary>
        /// Has similiar if not equal layout like the material ui.
        /// 
        /// Camera centered placeholder use this:
        /// http://answers.unity3d.com/storage/temp/27001-placeholderinsideinputfield.png
        /// 
        /// Placeholder should fold upwards box just above the input text box and showing its label there
        /// 
        /// Active Line/Active Input Field Box should be created with image like #line_blue.png
        /// </summary>
        /// <param name="name"></param>
        /// <param name="relativeWidth"></param>
        /// <param name="currentValue"></param>
        /// <param name="onSaveCallback"></param>
        /// <param name="onValueChanged"></param>
        /// <returns></returns>
        public GameObject newInputFieldV2(string name, float relativeWidth, string currentValue, Func<string, bool> onSaveCallback, UnityAction<string> onValueChanged = null, InputField.ContentType contentType = InputField.ContentType.Standard)
        {
            var wrapper = newVerticalPanel();
            wrapper.aEx_addChild(newText(name, relativeWidth), false, false);
            
            var hPanel = wrapper.aEx_addChild(newHorizontalPanel(4, defaultSpacing), false, false);
            var hPadding = hPanel.GetComponent<HorizontalLayoutGroup>().padding;
            hPadding.left = 16;
            hPadding.right = 16;

            var inputFieldGa = hPanel.aEx_addChild(newText(currentValue, relativeWidth), false, false);
            this.setBackgroundToNonFilledDefaultButtonBg(hPanel, this.colorTextPrimary);

            var inputField = inputFieldGa.aEx_GetOrAddComponent<InputField>();
            inputField.textComponent = inputFieldGa.GetComponentInChildren<Text>();

            inputField.transition = UnityEngine.UI.Selectable.Transition.None;
            inputField.contentType = contentType;

            if (onValueChanged != null)
            {
                inputField.onValueChanged.AddListener(onValueChanged);
            }

            if (onSaveCallback != null)
            {
                var osl = inputFieldGa.aEx_GetOrAddComponent<OnSaveListener>();
                osl.onSave = () =>
                {
                    // An unchanged, non-empty text counts as already saved. An empty text always
                    // goes to onSaveCallback, even if it was empty to begin with.
                    if (!inputField.text.isNullOrEmpty() && currentValue == inputField.text)
                    {
                        return true;
                    }
                    else
                    {
                        return onSaveCallback(inputField.text);
                    }
                };
            }

            applyLayoutElem(inputFieldGa, relativeWidth, defaultElementHeight);

            return wrapper;
        }

        /// <summary>
        /// Sets the background of a given GameObject to the background image
        /// this.defaultButtonBg and sets the type of the background image to Image.Type.Sliced
        /// which make resizing work without destroying the rounded corners of the
        /// defaultButtonBg background image as equal pixelsized corners will be retained.
        /// </summary>
        /// <param name="horizontalPanel"></param>
        /// <param name="backgroundColor"></param>
        public void setBackgroundToNonFilledDefaultButtonBg(GameObject horizontalPanel, Color backgroundColor)
        {
            var background = setBackground(horizontalPanel, this.defaultButtonBg, backgroundColor);
            // Only the border of the sliced sprite is drawn, which gives an outlined box.
            background.fillCenter = false;
        }

        private void setupAsInputFieldMaterialUi(GameObject outerWrapper, string name, string currentValue, Func<string, bool> onSaveCallback, UnityAction<string> onValueChanged = null)
        {
            var wrapper = outerWrapper.aEx_addChild(new GameObject("MaterialInputField"), false, false);

            var wRect = wrapper.aEx_GetOrAddComponent<RectTransform>();
            // Stretches over the parent with an 8px inset on every side.
            wRect.aEx_init(0.5f, 0.5f, 0f, 0f, 1f, 1f).aEx_setLeftRightTopBottom(8);

            var placeHolder = wrapper.aEx_addChild(new GameObject("Placeholder"), false, false); //the thing that moves upwards when user clicks on the input field!
            var fontSize = 20;
            // The placeholder label is drawn at 80 percent of the 20pt input font, which gives
            // 16pt.
            var placeholderFontSize = (int) (fontSize*0.8f);
            var ratio = 1f;
            var placeholderRect = placeHolder.aEx_GetOrAddComponent<RectTransform>();
            // The placeholder is anchored to the top edge and is one input font size (20px) high.
            placeholderRect.aEx_init(0, 1, 0, 1, 1, 1).aEx_setLeftRightTopBottom(0, 0, 0, -fontSize); //position near the bottom and stretch over the full width of parent
            this.setupAsText(placeHolder, name, placeholderFontSize, TextAnchor.UpperLeft, false);

            var inputText = wrapper.aEx_addChild(new GameObject("InputText (do not modify)"), false, false);
            initTransformStretchStretch(inputText);
            // Font size 0 skips best-fit sizing in setupAsText, so the input text keeps the 0 set
            // here.
            var inputComponent = setupAsText(inputText, String.Empty, 0, TextAnchor.UpperLeft, false);
            inputComponent.supportRichText = false;

            //add a second placeholder as the label should always stay above the Input Text, unless the user deletes the inputed text
            var displayText = wrapper.aEx_addChild(new GameObject("DisplayText"), false, false);
            displayText.aEx_GetOrAddComponent<RectTransform>().aEx_init(0.5f, 1f, 0f, 0f, 1f, 1f);
            setupAsText(displayText, String.Empty, placeholderFontSize, TextAnchor.UpperLeft, false);

            var lineArrowDownGa = displayText.aEx_addChild(new GameObject("Line"), false, false);

            var lineArrowDownRect = lineArrowDownGa.aEx_GetOrAddComponent<RectTransform>();
            lineArrowDownRect.aEx_init(0.5f, 0f, 0f, 0f, 1f, 0f).aEx_setHeightPosYWidthPosX(1, fontSize*ratio, 0, 0);
            var lineArrowDownImage = lineArrowDownGa.aEx_GetOrAddComponent<Image>();
            lineArrowDownImage.color = Color.black;

            var activeLineGa = lineArrowDownGa.aEx_addChild(new GameObject("ActiveLine"), false, false);
            var activeLine = activeLineGa.aEx_GetOrAddComponent<RectTransform>();
            activeLine.aEx_init(0.5f, 0.5f, 0.5f, 0f, 0.5f, 0f)
                .aEx_setHeightPosYWidthPosX(3, 1, 0, 0)
                .aEx_setScale(0, 1, 1);
            activeLine.gameObject.aEx_GetOrAddComponent<Image>().color = Color.white;

            var input = wrapper.aEx_GetOrAddComponent<InputField>();
            wrapper.aEx_GetOrAddComponent<InputFieldConfig>();

            input.transition = UnityEngine.UI.Selectable.Transition.None; //we are using the material design ripple effect, so we don't need an additional pressed effect
            input.textComponent = inputComponent;
            if (currentValue != null)
            {
                input.text = currentValue;
            }

            if (onValueChanged != null)
            {
                input.onValueChanged.AddListener(onValueChanged);
            }

            if (onSaveCallback != null)
            {
                var osl = wrapper.aEx_GetOrAddComponent<OnSaveListener>();
                osl.onSave = () =>
                {
                    // The comparison is with the value passed in at creation, so editing and then
                    // restoring the original text also skips the callback.
                    if (currentValue == input.text)
                    {
                        return true;
                    }
                    else
                    {
                        return onSaveCallback(input.text);
                    }
                };
            }
        }

        public GameObject newInputFieldMultiLine(string name, float relativeWidth, string currentValue, Func<string, bool> onSaveCallback, UnityAction<string> onValueChanged = null)
        {
            var wrapper = new GameObject("InputField");
            applyLayoutElem(wrapper, relativeWidth, -1);

            var inputComponent = setupAsText(wrapper, String.Empty, this.defaultFontSize, TextAnchor.UpperLeft, false);
            inputComponent.supportRichText = false;

            var input = wrapper.aEx_GetOrAddComponent<InputField>();

            var placeholderGa = wrapper.aEx_addChild(new GameObject("PlaceHolder Text: " + name), false, false);
            initTransformStretchStretch(placeholderGa);
            var placeholder = setupAsText(placeholderGa, name, alignment: TextAnchor.UpperLeft, resizeTextForBestFit:false);
            placeholder.color = colorTextSecondary;

            var lineGa = wrapper.aEx_addChild(new GameObject("Line"), false, false);

            var lineRect = lineGa.aEx_GetOrAddComponent<RectTransform>().aEx_initStretchBottom();
            lineRect.sizeDelta = new Vector2(lineRect.sizeDelta.x, 1);
            var line = lineGa.aEx_GetOrAddComponent<Image>();
            line.color = Color.black;

            input.placeholder = placeholder;
            input.textComponent = inputComponent;
            input.lineType = InputField.LineType.MultiLineNewline;
            if(currentValue != null)
            {
                input.text = currentValue;
            }

            //hide the input caret as soon as the user entered something - yea the standard behavior is pretty bad!
            input.onValueChanged.AddListener(newValue =>
            {
                //the unity default ui input field doesn't hide the carret by default as it should, so we need to do this manually - eg so the carret isn't shown anylonger, eve if the input field is empty!
                wrapper.aEx_GetParent().aEx_GetChild("InputField Input Caret").aEx_destroy(); //hide the blinking line visible within an input field

                if (onValueChanged != null)
                {
                    onValueChanged(newValue);
                }
            });

            if (onSaveCallback != null)
            {
                var osl = wrapper.aEx_GetOrAddComponent<OnSaveListener>();
                osl.onSave = () =>
                {
                    // The callback only runs when the text differs from the initial value.
                    if (currentValue == input.text)
                    {
                        return true;
                    }
                    else
                    {
                        return onSaveCallback(input.text);
                    }
                };
            }

            return wrapper;
        }

        /// <summary>
        /// Wraps the given 3d object so it can be placed inside an ui layout, the object is scaled so its
        /// largest side fits into #preferredHeight and is centered in the wrapper.
        /// </summary>
        public GameObject newUiWrapperFor3dObject(GameObject objWith3dShape, float relativeWidth, float preferredHeight)
        {
            var wrapper = new GameObject();
            applyLayoutElem(wrapper, relativeWidth, preferredHeight);
            wrapper.aEx_addChild(objWith3dShape, false, false);

            var bounds = objWith3dShape.aEx_getBounds(false);
            // The object is scaled by its largest extent on any axis, so it fits a cube of side
            // preferredHeight. For example, a size of 2x1x0.5 with a height of 48 gives a scale of
            // 24.
            float maxSize = bounds.size.x;
            if (bounds.size.y > maxSize)
            {
                maxSize = bounds.size.y;
            }
            if (bounds.size.z > maxSize)
            {
                maxSize = bounds.size.z;
            }

            var objRect = objWith3dShape.aEx_GetOrAddComponent<RectTransform>();
            objRect.aEx_setScale(preferredHeight/maxSize);

            // The bounds are read again after scaling, because the center moves with the scale.
            // Shifting by the negated center then centers the object in the wrapper.
            bounds = objWith3dShape.aEx_getBounds(false);
            objRect.localPosition = -bounds.center;

            return wrapper;
        }

        #endregion

        #region newButton

        /// <summary>
        /// Returns an button with material design ripples which has no border around it. Default button bg color is #FFFFFF, the
        /// text color is the accent color.
        /// </summary>
        /// <param name="textOnButton"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        public GameObject newBorderlessButton(string textOnButton, UnityAction<GameObject> command)
        {
            return newBorderlessButton(textOnButton, 1, command);
        }

        /// <summary>
        /// Returns an button with material design ripples which has no border around it. Default button bg color is #FFFFFF, the
        /// text color is the accent color.
        /// </summary>
        /// <param name="textOnButton"></param>
        /// <param name="relativeWidth"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        public GameObject newBorderlessButton(string textOnButton, float relativeWidth, UnityAction<GameObject> command)
        {
            return newBorderlessButton(textOnButton, relativeWidth, this.colorAccent, command);
        }

        /// <summary>
        /// Returns an button with material design ripples which has no border around it. Default button bg color is #FFFFFF, the
        /// text color is specified via #textColor.
        /// </summary>
        /// <param name="textOnButton"></param>
        /// <param name="relativeWidth"></param>
        /// <param name="textColor"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        public GameObject newBorderlessButton(string textOnButton, float relativeWidth, Color textColor, UnityAction<GameObject> command)
        {
            var borderlessButtonSlim = newButton(textOnButton, relativeWidth, command);
            borderlessButtonSlim.GetComponent<Image>().enabled = false;
            borderlessButtonSlim.GetComponentInChildren<Text>().color = textColor;
            return borderlessButtonSlim;
        }

        /// <summary>
        /// Returns an button with material design ripples. Default button bg color is #FFFFFF, the
        /// text color is #212121.
        /// </summary>
        /// <param name="textOnButton"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        public GameObject newButton(string textOnButton, UnityAction<GameObject> command)
        {
            return newButton(textOnButton, 1, command);
        }

        /// <summary>
        /// Returns an button with material design ripples. Default button bg color is #FFFFFF, the
        /// text color is #212121.
        /// </summary>
        /// <param name="textOnButton"></param>
        /// <param name="relativeWidth"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        public GameObject newButton(string textOnButton, float relativeWidth, UnityAction<GameObject> command)
        {
            return newButton(textOnButton, relativeWidth, colorButtonBg, command);
        }

        /// <summary>
        /// Returns an button with material design ripples. Default button bg color is the given #buttonColor, the
        /// text color is #212121.
        /// </summary>
        /// <param name="textOnButton"></param>
        /// <param name="buttonColor"></param>
        /// <param name="relativeWidth"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        public GameObject newButton(string textOnButton, float relativeWidth, Color buttonColor, UnityAction<GameObject> command)
        {
            var target = new GameObject("Button:" + textOnButton);
            setupAsButton(target, textOnButton, buttonColor, command);
            addShadows(target, elemShadowCount);
            applyLayoutElem(target, relativeWidth, this.defaultElementHeight);
            return target;
        }

        /// <summary>
        /// Use this to setup a GameObject as an ui-button.
        /// 
        /// Dont't use this anymore, but use instead:
        /// newButton(string textOnButton, float relativeWidth, Color buttonColor, UnityAction<GameObject> command)
        /// 
        /// </summary>
        /// <param name="target"></param>
        /// <param name="textOnButton"></param>
        /// <param name="buttonBgColor">specify {@value Color.clear} if you don't want to draw an background on the button</param>
        /// <param name="command"></param>
        /// <returns></returns>
        private void setupAsButton(GameObject target, string textOnButton, Color buttonBgColor, UnityAction<GameObject> command)
        {
            var hasButtonBgColor = buttonBgColor.a > 0;
            var background = setBackground(target, this.defaultButtonBg, buttonBgColor);
            // A transparent background color switches the image off, but it remains as the
            // button's target component.
            if (!hasButtonBgColor)
            {
                background.enabled = false;
            }

            var buttonTextGa = target.aEx_addChild(new GameObject("ButtonText"), false, false);
            initTransformStretchStretch(buttonTextGa);
            setupAsText(buttonTextGa, textOnButton, colorButtonText, alignment: TextAnchor.MiddleCenter);

            //simple on touch on button to show that something happens and to give the design a little fancy touch (makes it material design like)
            setOnClick(target, command);
        }

        private Image setBackground(GameObject target, string backgroundImage, Color backgroundColor)
        {
            var backgroundSprite = IO.loadAsset<Sprite>(backgroundImage);
            if (backgroundSprite != null)
            {
                var background = target.aEx_GetOrAddComponent<Image>();
                background.sprite = backgroundSprite;
                // Sliced drawing keeps the sprite's corners at pixel size when the button is
                // resized.
                background.type = Image.Type.Sliced;
                background.color = backgroundColor;
                return background;
            }
            return null;
        }

        /// <summary>
        /// Sets up the given generic #command as the runnable that shall be executed when something on the given #target
        /// or its children are clicked via an OnClickListener.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="command">the runnable specifying the behavior when the the clickable element is clicked</param>
        /// <param name="showMaterialUiRipples">material ui ripple effects</param>
        public Button setOnClick(GameObject target, UnityAction<GameObject> command, bool showMaterialUiRipples = true)
        {
            var button = target.aEx_GetOrAddComponent<Button>();
            // Earlier listeners are removed, so each target runs only the most recent command.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => { if (command != null) command(button.gameObject); });

            //if set to true, the button with have nice material ripples as specified by material design
            if (showMaterialUiRipples)
            {
                // A fully transparent Image is added so the target receives raycasts and clicks
                // even without a visible graphic.
                if (target.GetComponent<Image>() == null)
                {
                    target.aEx_GetOrAddComponent<Image>().aEx_setColorAlpha(0);
                }
                // The rect mask keeps the ripple from drawing outside the target.
                target.aEx_GetOrAddComponent<RectMask2D>(); //clip the click ripple
                target.aEx_GetOrAddComponent<RippleConfig>().toggleMask = false;
            }

            return button;
        }

        /// <summary>
        /// Configures the given target so that it is part of an Horizontal or Vertical Layout - and will
        /// be transformed sutibly according to the parameters for the layout group it is part of.
        /// Must me specified after the size other layout group are set up.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="relativeWidth">the width in relation to the parent, is a percent value where 1 stands for 100%</param>
        /// <param name="preferredHeight">the height in pixel, so an absolute value!</param>
        /// <param name="preferredWidth">the width in pixel if temporarily available else use -1, the followng rule applies: preferredWidth must be: minWidth &lt; pW &lt; width</param>
        public static LayoutElement applyLayoutElem(GameObject target, float relativeWidth, float preferredHeight, int preferredWidth = 0)
        {
            var layoutElement = target.aEx_GetOrAddComponent<LayoutElement>();
            // With the default of 0, preferredWidth is set to 0, and the width then comes from
            // flexibleWidth. Passing -1 keeps any existing preferredWidth.
            if(preferredWidth > -1) //if not set yet, let the layout group take the preferredWidth value, e.g. if Image with .9 factor
            {
                layoutElement.preferredWidth = preferredWidth;
            }
            
            //specifies how wide the element should be relative to the parent it's layout will be in
            layoutElement.flexibleWidth = relativeWidth;

            // A height of zero or less leaves preferredHeight unchanged, so the content or the
            // layout group decides the height.
            if (preferredHeight > 0)
            {
                layoutElement.preferredHeight = preferredHeight;
            }

            return layoutElement;
        }

        #endregion

        #region Card

        public GameObject newVerticalCard(GameObject parent)
        {
            return newVerticalCard(parent, this.colorBg);
        }

        public GameObject newVerticalCard(GameObject parent, Color cardColor)
        {
            var aroundTheCardContainer = parent.aEx_addChild(newVerticalPanel(defaultSpacing, defaultPadding), false, false);

            var cardBackground = aroundTheCardContainer.aEx_addChild(newVerticalPanel(defaultSpacing, defaultPadding), false, false);
            cardBackground.aEx_GetOrAddComponent<Image>().color = cardColor;
            addShadows(cardBackground, this.shadowCount);

            return cardBackground;
        }

        #endregion

        #region Layouts

        /// <summary>
        /// Returns an Vertical Panel that has an horizontal padding of the given #padding in Pixels, and
        /// no vertical padding, so that you are actually able to fill it's parents completly on it's
        /// vertical axis
        /// </summary>
        /// <param name="padding">Pixels being used as spacing on the left and right boarder</param>
        /// <returns></returns>
        [Obsolete("Use padding parameter in newVerticalPanel()")]
        public GameObject newDefaultVerticalPanelWithPadding(int padding = -1)
        {
            if (padding < 0)
            {
                padding = defaultPadding;
            }

            var container = newVerticalPanel();
            var containerPadding = container.GetComponent<LayoutGroup>().padding;
            containerPadding.left = padding;
            containerPadding.right = padding;

            return container;
        }

        /// <summary>
        /// Returns an Vertical Panel that can be used to display child UI elements stacked ontop
        /// of each other, vertically. The given #padding must be 0 or above a minimum distance
        /// required for the layouts to work currently (8px).
        ///
        /// Contains a #VerticalLayoutGroup and a #ContentSizeFitter that ensures the alignment and layout
        /// behaves as expected!
        /// </summary>
        /// <param name="spacing">spacing between UI elements</param>
        /// <param name="padding">Has to be 0 or 8px or more</param>
        /// <returns></returns>
        public GameObject newVerticalPanel(float spacing = -1, int padding = 0)
        {
            var container = new GameObject("VerticalPanel");
            initTransformStretchTop(container);

            var layout = container.aEx_GetOrAddComponent<VerticalLayoutGroup>();
            if (spacing < 0)
            {
                spacing = this.verticalPanelSpacing;
            }
            assert8PointGridPrinciple(spacing);
            layout.spacing = spacing;

            if (padding > 0)
            {
                assert8PointGridPrinciple(padding);
                // Padding is only applied when positive. With 0 the padding of the layout group
                // stays as it was.
                layout.setPadding(padding);
            }
            layout.childAlignment = TextAnchor.MiddleLeft;
            setDefaultLayoutGroupParams(layout);
            layout.childForceExpandHeight = false;

            var sFitter = container.aEx_GetOrAddComponent<ContentSizeFitter>();
            // The panel's height follows the preferred height of its children, so it grows as
            // children are added.
            sFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            autoEnableUiInteractionForDirectChildrenOfCanvas(container);

            return container;
        }

        private static void setDefaultLayoutGroupParams(HorizontalOrVerticalLayoutGroup l)
        {
            // Both axes are controlled, so the group sizes children from their LayoutElements and
            // they do not keep their own rect sizes.
            l.childControlHeight = true; //control all height, basicly ensure that elements don't overlap (because of changed sizes), supports ContentSizeFitter and SelfResizableElements AND LayoutElements
            l.childControlWidth = true; //control all width
        }

        private static void assert8PointGridPrinciple(float value)
        {
        }

        public GameObject newVerticalCollapsePanel(string captionText, float spacing = -1, int padding = 0, float iconWeight = -1, string captionIconPath = null,
            bool iconRotationEnabled = true)
        {
            if (captionIconPath.isNullOrEmpty())
            {
                return newVerticalCollapsePanel(captionText, "RenraVo/SimpleUi/Icons/white/toolbar/menu57", spacing, padding, iconWeight,
                    iconRotationEnabled);
            }

            return newVerticalCollapsePanel(captionText, captionIconPath, spacing, padding, iconWeight, iconRotationEnabled);
        }

        private GameObject newVerticalCollapsePanel(string captionText, string captionIconPath, float spacing, int padding, float iconWeight, bool iconRotationEnabled)
        {
            var vert = newVerticalPanel(spacing, padding);

            LayoutElement vLayout = vert.aEx_GetOrAddComponent<LayoutElement>();

            var captionWrapper = vert.aEx_addChild(this.newTextWithImage(captionIconPath, captionText, iconWeight, padding:8, spacing:8), false, false);

            //resize font to default caption font size
            var captionGa = captionWrapper.GetComponentInChildren<Text>();
            captionGa.fontSize = this.defaultCaptionFontSize;
            // The best-fit maximum matches the new font size, so the caption can shrink but not
            // grow beyond it.
            captionGa.resizeTextMaxSize = captionGa.fontSize; //also enable "resizeTextForBestFit" - if 0, the font size will be used as max font size for "resizeTextForBestFit"

            var icon = captionWrapper.GetComponentInChildren<Image>();
            this.setOnClick(captionWrapper, a =>
            {
                // Child 0 is the caption row. Whether the panel is expanded is read from child 1
                // alone, so a panel with only the caption always takes the expand branch.
                if (vert.aEx_GetChildCount() > 1 && vert.aEx_GetChild(1).active)
                {
                    //collapse panels, they are currently visible and user clicked the collapse button

                    if (iconRotationEnabled)
                    {
                        //rotated arrow (drop down icon) by 90 degress currently, because basicly
                        //all uis have their drop down (collapse) icons pointed to the right.
                        icon.transform.Rotate(0, 0, 90);
                    }

                    //hide all elements following the first child which is the actionbar in colapsed state
                    for (int i = 1; i < vert.aEx_GetChildCount(); i++)
                    {
                        var el = vert.aEx_GetChild(i);
                        el.aEx_SetActive(false);
                    }

                }
                else
                {
                    //expand panels, the user clicked on an collapsed panel

                    if (iconRotationEnabled)
                    {
                        icon.transform.Rotate(0, 0, -90);
                    }

                    //show all elements following the first child which is the actionbar in colapsed state
                    for (int i = 1; i < vert.aEx_GetChildCount(); i++)
                    {
                        var el = vert.aEx_GetChild(i);
                        el.aEx_SetActive(true);
                    }
                }
            });

            return vert;
        }

        /// <summary>
        /// Returns an Horizontal Panel that can be used to display child UI elements stacked above
        /// of each other.
        /// 
        /// Panel Contains a ContentSizeFitter that ensures that the Parent will be aware of the expanding
        /// elements.
        /// </summary>
        /// <param name="padding"></param>
        /// <param name="spacing"></param>
        /// <param name="alignment"></param>
        /// <returns></returns>
        public GameObject newHorizontalPanel(int padding, int spacing = -1, TextAnchor alignment = TextAnchor.MiddleCenter, int space = -1)
        {
            var container = new GameObject("HorizontalPanel");
            // space is another name for spacing; without either the default spacing is used.
            if (spacing < 0) spacing = space >= 0 ? space : defaultSpacing;

            initAsHorizontalLayoutGroup(container, padding, spacing, alignment);
            initTransformStretchTop(container);

            var sFitter = container.aEx_GetOrAddComponent<ContentSizeFitter>();
            sFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            autoEnableUiInteractionForDirectChildrenOfCanvas(container);

            return container;
        }

        /// <summary>
        /// Specify values always that you know the real amount and don't rely on auto determined values.
        /// </summary>
        /// <param name="elemSize">preferred width and height</param>
        /// <param name="landscapeCount"></param>
        /// <param name="portraitCount"></param>
        /// <returns>Add children to the returned grid</returns>
        public GameObject newSquareGridContainer(float elemSize = -1, int landscapeCount = 4, int portraitCount = 2)
        {
            var grid = new GameObject("Grid");
            if (elemSize < 0)
            {
                // Before layout exists, the screen size is used as an estimate. The real size
                // comes after one update and again on every resize of the parent.
                elemSize = calcGridElemSize(Screen.width, Screen.height, landscapeCount, portraitCount);
                MonoCommandFactory.execOnNextUpdate(grid, () =>
                {
                    updateGridElemSize(grid, landscapeCount, portraitCount);
                    var parentRect = grid.aEx_GetParent().GetComponent<RectTransform>();
                    parentRect.setOnRectTransformDimensionsChangeListener(() => updateGridElemSize(grid, landscapeCount, portraitCount));
                }, 1);
            }

            var gridLayout = grid.aEx_GetOrAddComponent<GridLayoutGroup>();
            gridLayout.cellSize = new Vector2(elemSize, elemSize);
            gridLayout.spacing = new Vector2(this.defaultSpacing, this.defaultSpacing);
            gridLayout.childAlignment = TextAnchor.UpperCenter;

            return grid;
        }

        /// <summary>
        /// Updates the parameter grid GameObjects GridLayoutGroups cellSize property.
        /// 
        /// Should be called delayed so that width calculations are already carried out else default of 100/100px would be assumed!
        /// </summary>
        /// <param name="grid"></param>
        private static void updateGridElemSize(GameObject grid, int landscapeCount, int portraitCount)
        {
            var layoutGroup = grid.aEx_GetOrAddComponent<GridLayoutGroup>();
            var parentRect = grid.aEx_GetParent().GetComponent<RectTransform>();
            forceCalculationOfSizeFor(parentRect);
            var parentHeight = parentRect.GetHeight();

            var scrollWrapper = grid.GetComponentInParent<ScrollRectV2>();
            if (scrollWrapper != null)
            {
                // Inside a scroll view, the viewport height is used, because the content parent
                // may be taller than what is visible.
                parentHeight = (scrollWrapper.transform as RectTransform).GetHeight();
            }

            var newElemSize = calcGridElemSize(parentRect.GetWidth(), parentHeight, landscapeCount, portraitCount);
            // Spacing is subtracted once per cell. For example, an 800x600 parent with 4 per row
            // gives 800/4 - 8 = 192.
            newElemSize -= layoutGroup.spacing.x;
            
            layoutGroup.cellSize = new Vector2(newElemSize, newElemSize);
        }

        private static float calcGridElemSize(float w, float h, int landscapeCount, int portraitCount)
        {
            // Landscape or square areas use landscapeCount, and taller ones use portraitCount.
            var factor = w >= h ? landscapeCount : portraitCount;
            var elemSize = w/factor;
            return elemSize;
        }

        private static HorizontalLayoutGroup initAsHorizontalLayoutGroup(GameObject target, int padding, int spacing, TextAnchor alignment = TextAnchor.MiddleCenter)
        {
            var hlg = target.aEx_GetOrAddComponent<HorizontalLayoutGroup>();

            assert8PointGridPrinciple(padding);
            hlg.setPadding(padding);

            assert8PointGridPrinciple(spacing);
            hlg.spacing = spacing;

            hlg.childAlignment = alignment;
            setDefaultLayoutGroupParams(hlg);
            hlg.childForceExpandHeight = false;
            hlg.childForceExpandWidth = false;
            return hlg;
        }

        public static void autoEnableUiInteractionForDirectChildrenOfCanvas(GameObject uiElement)
        {
            uiElement.aEx_GetOrAddComponent<OnParentChangeListener>().onParentChange = newParent =>
            {
                // The first time the element is parented directly under a Canvas, interaction is
                // enabled and this listener removes itself. Later re-parenting is not handled.
                if (newParent.GetComponent<Canvas>() != null)
                {
                    uiElement.aEx_allowUiInteraction();
                    uiElement.aEx_GetOrAddComponent<TabInputFieldUtil>();
                    uiElement.GetComponent<OnParentChangeListener>().aEx_RemoveFromParent();
                }
            };
        }

        public RectTransform initTransformStretchStretch(GameObject uiElem)
        {
            var rt = uiElem.aEx_GetOrAddComponent<RectTransform>();
            rt.aEx_initStretchStretch();
            return rt;
        }

        public RectTransform initTransformStretchTop(GameObject uiElem)
        {
            var rt = uiElem.aEx_GetOrAddComponent<RectTransform>();
            rt.aEx_initStretchTop();
            return rt;
        }

        public RectTransform initTransformStretchMiddle(GameObject uiElem)
        {
            var rt = uiElem.aEx_GetOrAddComponent<RectTransform>();
            rt.aEx_initStretchMiddle();
            return rt;
        }

        public RectTransform initTransformStretchBottom(GameObject uiElem)
        {
            var rt = uiElem.aEx_GetOrAddComponent<RectTransform>();
            rt.aEx_initStretchBottom();
            return rt;
        }

        [Obsolete("use rectTransform.aEx_init instead")]
        public static RectTransform initRectTransform(GameObject obj, float aMinX, float aMinY)
        {
            var rt = obj.aEx_GetOrAddComponent<RectTransform>();
            return rt.aEx_init(aMinX, aMinY);
        }

        [Obsolete("use rectTransform.aEx_init instead")]
        public static RectTransform initRectTransform(RectTransform rectTransform, float pivotX, float pivotY, float aMinX, float aMinY, float aMaxX = 1f, float aMaxY = 1f)
        {
            return rectTransform.aEx_init(pivotX, pivotY, aMinX, aMinY, aMaxX, aMaxY);
        }

        /// <summary>
        /// Returns an Horizontal Panel that can be used to display child UI elements next to the others,
        /// in one line, horzontally. By default it uses a 8px padding and has an layout that make it's
        /// height and width get automatically adjusted to the height or width of it's contained children
        /// via it's contained horizontal layout components AND (!) is aligned center so that in the vertical
        /// axis the child elements are centered inside this panel.
        /// </summary>
        /// <param name="alignment">#middleCenter by default.</param>
        /// <returns></returns>
        public GameObject newHorizontalPanel(TextAnchor alignment = TextAnchor.MiddleCenter)
        {
            return newHorizontalPanel(defaultPadding, defaultSpacing, alignment);
        }

        /// <summary>
        /// Returns an container for an RAWImage that tries to keep the aspect frame specified via the parameter.
        /// 
        /// Intended to be used with live feeds like WebCam or NetworkTextures
        /// </summary>
        /// <param name="aspFrame"></param>
        /// <returns></returns>
        public GameObject newRawImagePanel(float aspFrame)
        {
            var container = new GameObject("RAW Image Container");
            initAsHorizontalLayoutGroup(container, 0, 0, TextAnchor.MiddleCenter);
            //Just need to make sure the webcam keeps displaying without always changing the aspect ratio of the container
            var fitter = container.AddComponent<AspectRatioFitter>();
            // FitInParent keeps the given aspect ratio and makes the container as large as fits in
            // the parent, so a live feed does not stretch.
            fitter.aspectRatio = aspFrame;

            fitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
            return container;
        }

        [Obsolete("Use the Assert class instead")]
        public static void assertTrue(bool shouldBeTrue, String errorToShow)
        {
        }

        #endregion

        #region Radiogroup
        public void setupAsToggleRadioGroup(GameObject o)
        {

            ToggleGroup group = o.aEx_GetOrAddComponent<ToggleGroup>();

            // Toggles are collected one update later, so children added after this call returns
            // still join the group.
            MonoCommandFactory.execOnNextUpdate(o, () =>
            {
                Toggle[] groupToggles = o.GetComponentsInChildren<Toggle>();
                foreach (Toggle groupToggle in groupToggles)
                {
                    groupToggle.group = group;
                }
            }, 1);

            var onSavelisten = o.aEx_GetOrAddComponent<OnSaveListener>();
            // Saving succeeds only when at least one toggle in the group is on.
            onSavelisten.onSave = () => group.AnyTogglesOn();
        }
        #endregion

        public GameObject newKnobSlider(float relativeWidth, float currentValue, Func<float, bool> onSaveCallback,
            UnityEvent<float> onValueChanged = null, float height = -1)
        {
            if (height < 0)
            {
                height = this.defaultElementHeight;
            }

            var result = new GameObject("Knob");
            applyLayoutElem(result, relativeWidth, height);

            var knob = result.AddComponent<VJUI.Knob>();
            knob.value = currentValue;
            if (onValueChanged != null)
            {
                knob.onValueChanged = onValueChanged;
            }

            if (onSaveCallback != null)
            {
                var osl = result.aEx_GetOrAddComponent<OnSaveListener>();
                osl.onSave = () =>
                {
                    // Saving runs the callback only if the knob moved away from the value passed
                    // in.
                    if (currentValue == knob.value)
                    {
                        return true;
                    }
                    else
                    {
                        return onSaveCallback(knob.value);
                    }
                };
            }

            var knobImage = result.AddComponent<Image>();
            knobImage.preserveAspect = true;

            const string vjuiPath = "Plugins/RenraVo/Keijiro/VJUI";
            knobImage.material = IO.loadAsset<Material>(vjuiPath + "/Shader/Knob.mat");
            knobImage.sprite = IO.loadAsset<Sprite>(vjuiPath + "/Texture/Knob.png");
            knob.targetGraphic = knobImage;
            knob.graphic = knobImage;
            knobImage.material.SetColor("Highlight", this.colorAccent);

            //usiung color ranges to dramtically simplify knob tuning process
            var colors = knob.colors;
            // The normal, highlighted and pressed tints are the same, so the knob does not change
            // color on hover or press.
            colors.normalColor = new Color32(72, 72, 72, 255);
            colors.highlightedColor = new Color32(72, 72, 72, 255);
            colors.pressedColor = new Color32(72, 72, 72, 255);
            colors.disabledColor = new Color32(20, 20, 20, 128);
            colors.fadeDuration = 0.03f;
            knob.colors = colors;

            return result;
        }
    }
}
