/*
 * Places a lens flare at the brightest pixel of this object's texture: Start gets or adds the
 * flare child and its LensFlare, then positions it at the point GetBrightestPoint finds.
 */
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

public partial class ShowFlareAtSunPosIn360Img : MonoBehaviour {
    void Start() {
        GameObject flareGo = gameObject.aEx_GetOrAddChild("Lens Flare");
        LensFlare lensFlare = flareGo.aEx_GetOrAddComponent<LensFlare>();
        lensFlare.flare = IO.loadAsset<Flare>("Lens Flares/85mm Lens");
        Texture2D tex = GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
        flareGo.transform.position = GetBrightestPoint(tex);
    }
    /// <summary>
    /// Each channel becomes 255*(c/255)^power before comparing grayscale; strict &gt; keeps the
    /// first pixel on ties, and (0.5, 0.5) stays if none beats black.
    /// </summary>
    private Vector3 GetBrightestPoint(Texture2D tex) {
        Color[] colorValues = tex.GetPixels(0, 0, tex.width, tex.height);
        float threshold = 0.85f;   //85% color will remove
        float power = 1 / threshold;
        Color brightestPoint = Color.black;
        Vector2 brightestPoints2D = new Vector2(0.5f, 0.5f);
        for (int i = 0; i < colorValues.Length; i++) {
            colorValues[i].r = 255 * Mathf.Pow(colorValues[i].r / 255, power);
            colorValues[i].g = 255 * Mathf.Pow(colorValues[i].g / 255, power);
            colorValues[i].b = 255 * Mathf.Pow(colorValues[i].b / 255, power);
            if (colorValues[i].grayscale > brightestPoint.grayscale) {
                brightestPoint = colorValues[i];
                // GetPixels is row by row from the bottom left, so width 4, height 2, i=5 gives
                // (0.25, 0.5).
                brightestPoints2D = new Vector2((i % tex.width) / (float)tex.width, ((i / tex.width) / (float)tex.height));
            }
        }
        return get3dPosOf2dCoord(brightestPoints2D); ;
    }
}
