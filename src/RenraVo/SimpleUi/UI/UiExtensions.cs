using System;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

// Size, anchor and position helpers for RectTransforms. The init methods set anchors and pivot and
// put the rect at its anchors; callers set sizes and offsets afterwards.
public static class RectTransformExtensions
{
    public static float GetWidth(this RectTransform rt)
    {
        return rt.rect.width;
    }

    public static float GetHeight(this RectTransform rt)
    {
        return rt.rect.height;
    }

    public static void SetWidth(this RectTransform rt, float width)
    {
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
    }

    public static void SetHeight(this RectTransform rt, float height)
    {
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
    }

    public static RectTransform aEx_init(this RectTransform rt, float pivotX, float pivotY, float aMinX = 0, float aMinY = 0, float aMaxX = 1, float aMaxY = 1)
    {
        rt.pivot = new Vector2(pivotX, pivotY);
        rt.anchorMin = new Vector2(aMinX, aMinY);
        rt.anchorMax = new Vector2(aMaxX, aMaxY);
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        return rt;
    }

    public static RectTransform aEx_initStretchStretch(this RectTransform rt)
    {
        return rt.aEx_init(0.5f, 0.5f, 0, 0, 1, 1);
    }

    // The stretch-top, -middle and -bottom rects span the parent's width and keep their height.
    public static RectTransform aEx_initStretchTop(this RectTransform rt)
    {
        return initKeepingSize(rt, new Vector2(0.5f, 1), new Vector2(0, 1), new Vector2(1, 1));
    }

    public static RectTransform aEx_initStretchMiddle(this RectTransform rt)
    {
        return initKeepingSize(rt, new Vector2(0.5f, 0.5f), new Vector2(0, 0.5f), new Vector2(1, 0.5f));
    }

    public static RectTransform aEx_initStretchBottom(this RectTransform rt)
    {
        return initKeepingSize(rt, new Vector2(0.5f, 0), new Vector2(0, 0), new Vector2(1, 0));
    }

    // Spans the parent's height at its left edge and keeps the width.
    public static RectTransform aEx_initLeftVerticalStretch(this RectTransform rt)
    {
        return initKeepingSize(rt, new Vector2(0, 0.5f), new Vector2(0, 0), new Vector2(0, 1));
    }

    private static RectTransform initKeepingSize(RectTransform rt, Vector2 pivot, Vector2 aMin, Vector2 aMax)
    {
        var size = rt.rect.size;
        rt.pivot = pivot;
        rt.anchorMin = aMin;
        rt.anchorMax = aMax;
        rt.anchoredPosition = Vector2.zero;
        rt.sizeDelta = new Vector2(aMin.x == aMax.x ? size.x : 0, aMin.y == aMax.y ? size.y : 0);
        return rt;
    }

    public static RectTransform aEx_setLeftRightTopBottom(this RectTransform rt, float all)
    {
        return rt.aEx_setLeftRightTopBottom(all, all, all, all);
    }

    // Insets of the edges from the anchors; positive values move the edges inwards.
    public static RectTransform aEx_setLeftRightTopBottom(this RectTransform rt, float left, float right, float top, float bottom)
    {
        rt.offsetMin = new Vector2(left, bottom);
        rt.offsetMax = new Vector2(-right, -top);
        return rt;
    }

    public static RectTransform aEx_setPosXPosY(this RectTransform rt, float x, float y)
    {
        rt.anchoredPosition = new Vector2(x, y);
        return rt;
    }

    public static RectTransform aEx_setHeightPosYWidthPosX(this RectTransform rt, float height, float posY, float width, float posX)
    {
        rt.sizeDelta = new Vector2(width, height);
        rt.anchoredPosition = new Vector2(posX, posY);
        return rt;
    }

    public static Transform aEx_setScale(this Transform t, float scale)
    {
        return t.aEx_setScale(scale, scale, scale);
    }

    public static Transform aEx_setScale(this Transform t, float x, float y, float z)
    {
        t.localScale = new Vector3(x, y, z);
        return t;
    }

    // Calls onChange whenever the size of the rect changes.
    public static void setOnRectTransformDimensionsChangeListener(this RectTransform rt, Action onChange)
    {
        rt.gameObject.aEx_GetOrAddComponent<RectSizeListener>().onSizeChange = onChange;
    }
}

// Helpers for UI components.
public static class UiExtensions
{
    // Removes the component from its GameObject: at once, or at the end of the frame when
    // destroyNextFrame is set.
    public static bool aEx_RemoveFromParent(this Component c, bool destroyNextFrame = false)
    {
        if (c == null)
        {
            return false;
        }
        if (destroyNextFrame)
        {
            UnityEngine.Object.Destroy(c);
        }
        else
        {
            UnityEngine.Object.DestroyImmediate(c);
        }
        return true;
    }

    // The same as aEx_RemoveFromParent.
    public static bool RemoveFromParent(this Component c, bool destroyNextFrame = false)
    {
        return c.aEx_RemoveFromParent(destroyNextFrame);
    }

    public static GameObject addChild(this GameObject parent, GameObject child, bool worldPositionStays = false, bool insertAsFirstElem = false)
    {
        return parent.aEx_addChild(child, worldPositionStays, insertAsFirstElem);
    }

    public static Graphic aEx_setColor(this Graphic g, Color color)
    {
        g.color = color;
        return g;
    }

    public static Graphic aEx_setColorAlpha(this Graphic g, float alpha)
    {
        var c = g.color;
        c.a = alpha;
        g.color = c;
        return g;
    }

    public static Image aEx_setImageSprite(this Image img, string spriteResourcePath)
    {
        img.sprite = IO.loadAsset<Sprite>(spriteResourcePath);
        return img;
    }

    // Gives every UI graphic below go a material with the named shader.
    public static GameObject aEx_setImageShader(this GameObject go, string shaderName)
    {
        var shader = Shader.Find(shaderName);
        foreach (var g in go.GetComponentsInChildren<Graphic>(true))
        {
            g.material = new Material(shader);
        }
        return go;
    }

    // The toggle shows normalColor at rest and activeColor while hovered or pressed.
    public static void setTransitionColors(this Toggle toggle, Color normalColor, Color activeColor)
    {
        var colors = toggle.colors;
        colors.normalColor = normalColor;
        colors.highlightedColor = activeColor;
        colors.pressedColor = activeColor;
        toggle.colors = colors;
    }

    public static void setPadding(this LayoutGroup group, int padding)
    {
        group.padding = new RectOffset(padding, padding, padding, padding);
    }

    public static bool isAtOrAboveTop(this ScrollRect scrollRect)
    {
        return scrollRect.verticalNormalizedPosition >= 1;
    }
}

public static class DisplayMetricsExtensions
{
    // Screen pixels to density-independent pixels (1 dp is 1 px at 160 dpi).
    public static float PixelToDp(this float pixels)
    {
        float dpi = Screen.dpi > 0 ? Screen.dpi : 160;
        return pixels * 160f / dpi;
    }
}
