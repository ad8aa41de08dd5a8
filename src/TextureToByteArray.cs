/*
 * Converts Unity textures and webcam frames into raw byte arrays: grayscale with one byte per
 * pixel, interleaved RGB or BGR with three bytes per pixel, or JPEG. The current overloads take
 * caller-owned buffers or allocate their own result. The obsolete ones share the static buffers
 * below, which resetBuffers or resetBuffersForImage must size before each use. Overloads marked
 * Obsolete with true as the second argument fail to compile when called.
 */
using UnityEngine;
using System;

public class TextureToByteArray : MonoBehaviour
{
    /// <summary>
    /// Static, so every caller of the obsolete overloads shares these buffers, and an array
    /// returned from oldBytes is overwritten by the next such call.
    /// </summary>
    static Color32[] oldImageBuffer;
    static byte[] oldBytes;
    static Texture2D oldImage;


    /// <summary>
    /// Makes oldImage match the frame's size, then sizes oldImageBuffer to one Color32 per pixel
    /// and oldBytes to three bytes per pixel.
    /// </summary>
    static void resetBuffers(WebCamTexture texture)
    {
        if (oldImage == null) {
            Debug.Log("resetBuffers, image==null");
            oldImage = new Texture2D(texture.width, texture.height, TextureFormat.ARGB32, false);
        }
        if (oldImage.width != texture.width || oldImage.height != texture.height) {
            Debug.Log("resetBuffers, texture size changed");
            oldImage.Resize(texture.width, texture.height);
        }

        if (oldImageBuffer == null || oldImageBuffer.Length != oldImage.width * oldImage.height) {
            Debug.Log("resetBuffers, new imageBuffer needs to be created");
            oldImageBuffer = new Color32[oldImage.width * oldImage.height];
        }
        if (oldBytes == null || oldBytes.Length != oldImageBuffer.Length) {
            Debug.Log("resetBuffers, new bytes array needs to be created");
            // Three bytes per pixel, so the BGR path can write pixel i at 3i through 3i+2.
            oldBytes = new byte[oldImageBuffer.Length * 3];
        }
    }

    /// <summary>
    /// Sizes the shared buffers for grayscale output from a Texture2D, with one byte per pixel in
    /// oldBytes.
    /// </summary>
    static void resetBuffersForImage(Texture2D image)
    {
        if (oldImageBuffer == null || oldImageBuffer.Length != image.width * image.height) {
            Debug.Log("resetBuffersForImage, new imageBuffer needs to be created");
            oldImageBuffer = new Color32[image.width * image.height];
        }
        if (oldBytes == null || oldBytes.Length != oldImageBuffer.Length) {
            Debug.Log("resetBuffersForImage, new bytes array needs to be created");
            oldBytes = new byte[oldImageBuffer.Length];
        }
    }

    [Obsolete("use getByteArrayGrayscale(WebCamTexture cameraTexture, Color32[] buffer) instead", true)]
    public static byte[] getByteArrayGrayscale(WebCamTexture cameraTexture, int version = 1)
    {
        if (version == 2) {
            resetBuffers(cameraTexture);

            cameraTexture.GetPixels32(oldImageBuffer);

            for (long i = 0; i < oldImageBuffer.Length; ++i) {
                // Weights sum to 1.0, so 255 on every channel gives 255 and the result fits a
                // byte. For r=100, g=200, b=50: 21+144+3.5=168.5, which the cast truncates to 168.
                double v = (0.21 * oldImageBuffer[i].r) + (0.72 * oldImageBuffer[i].g)
                   + (0.07 * oldImageBuffer[i].b);
                oldBytes[i] = (byte)v;
            }

            return oldBytes;
        } else {

            Color[] color = cameraTexture.GetPixels();

            byte[] result = new byte[color.LongLength];

            for (long i = 0; i < color.LongLength; ++i) {
                double v = (0.21 * color[i].r) + (0.72 * color[i].g) + (0.07 * color[i].b);
                // GetPixels returns channels in 0..1, so the weighted sum is scaled by 255 before
                // truncation.
                int b = (int)(v * 255);
                result[i] = (byte)b;
            }
            return result;
        }
    }

    [Obsolete("Use getByteArrayGrayscale(Texture2D texture, Color32[] colors, byte[] result) instead")]
    public static byte[] getByteArrayGrayscale(Texture2D texture, int version = 1)
    {
        if (version == 2) {
            resetBuffersForImage(texture);
            // Resolves to the (Texture2D, byte[]) overload, which fills oldBytes in place because
            // resetBuffersForImage has already matched its length to the pixel count.
            return getByteArrayGrayscale(texture, oldBytes);
        } else {
            Color[] color = texture.GetPixels();

            byte[] result = new byte[color.LongLength];

            for (long i = 0; i < color.LongLength; ++i) {
                double v = (0.21 * color[i].r) + (0.72 * color[i].g) + (0.07 * color[i].b);
                int b = (int)(v * 255);
                result[i] = (byte)b;
            }
            return result;
        }
    }


    public static byte[] getByteArrayGrayscale(Texture2D source, byte[] target)
    {
        var pixelBuffer = source.GetPixels32();

        // A null or wrongly sized target is replaced with a new array instead of failing, so
        // callers must use the returned array.
        if (target == null || target.Length != pixelBuffer.Length) {
            Debug.LogWarning("getByteArrayGrayscale: target.Length needs to be the same size as source.GetPixels32().Length (="+pixelBuffer.Length+")");
            target = new byte[pixelBuffer.Length];
        }

        for (long i = 0; i < pixelBuffer.Length; ++i) {
            double v = (0.21 * pixelBuffer[i].r) + (0.72 * pixelBuffer[i].g) + (0.07 * pixelBuffer[i].b);
            target[i] = (byte)v;
        }
        return target;
    }



    public static byte[] getByteArrayJPEG(Texture2D texture)
    {
        return texture.EncodeToJPG();
    }

    [Obsolete("use getByteArrayRGB(WebCamTexture texture) instead", true)]
    public static byte[] getByteArrayJPEG(WebCamTexture texture)
    {
        resetBuffers(texture);

        texture.GetPixels32(oldImageBuffer);
        // EncodeToJPG works on a Texture2D, so the webcam frame is copied through oldImageBuffer
        // into oldImage first.
        oldImage.SetPixels32(oldImageBuffer);

        byte[] pngBytes = oldImage.EncodeToJPG();

        return pngBytes;
    }

    /// <summary>
    /// Allocates nothing. buffer must hold width times height pixels for GetPixels32, and target
    /// needs at least buffer.Length bytes.
    /// </summary>
    public static void getByteArrayGrayscale(WebCamTexture cameraTexture, Color32[] buffer, byte[] target)
    {
        cameraTexture.GetPixels32(buffer);
        for (long i = 0; i < buffer.Length; ++i) {
            double v = (0.21 * buffer[i].r) + (0.72 * buffer[i].g) + (0.07 * buffer[i].b);
            target[i] = (byte)v;
        }
    }

    public static byte[] getByteArrayRGB(Texture2D source)
    {
        Color32[] pixelBuffer = source.GetPixels32();
        byte[] result = new byte[pixelBuffer.Length * 3];
        for (long i = 0; i < pixelBuffer.Length; ++i) {
            long offset = 3 * i;
            result[offset + 0] = pixelBuffer[i].r;
            result[offset + 1] = pixelBuffer[i].g;
            result[offset + 2] = pixelBuffer[i].b;
        }
        return result;
    }

    /// <summary>
    /// target needs at least three times buffer.Length bytes. Pixel i fills bytes 3i, 3i+1 and 3i+2
    /// in r, g, b order, so pixel 2 fills bytes 6, 7 and 8.
    /// </summary>
    public static void getByteArrayRGB(WebCamTexture cameraTexture, Color32[] buffer, byte[] target)
    {
        cameraTexture.GetPixels32(buffer);
        for (long i = 0; i < buffer.Length; ++i) {
            long offset = 3 * i;
            target[offset + 0] = buffer[i].r;
            target[offset + 1] = buffer[i].g;
            target[offset + 2] = buffer[i].b;
        }
    }

    [Obsolete("Use getByteArrayRGB instead", true)]
    public static void getByteArrayBGR(WebCamTexture cameraTexture, Color32[] buffer, byte[] target)
    {
        cameraTexture.GetPixels32(buffer);
        for (long i = 0; i < buffer.Length; ++i) {
            long offset = 3 * i;
            // Same layout as getByteArrayRGB with the red and blue channels swapped.
            target[offset + 0] = buffer[i].b;
            target[offset + 1] = buffer[i].g;
            target[offset + 2] = buffer[i].r;
        }
    }

    [Obsolete("Use getByteArrayRGB instead", true)]
    public static byte[] getByteArrayBGR(WebCamTexture texture)
    {
        resetBuffers(texture);

        texture.GetPixels32(oldImageBuffer);

        for (long i = 0; i < oldImageBuffer.Length; ++i) {
            long offset = 3 * i;
            oldBytes[offset + 0] = oldImageBuffer[i].b;
            oldBytes[offset + 1] = oldImageBuffer[i].g;
            oldBytes[offset + 2] = oldImageBuffer[i].r;
        }

        return oldBytes;
    }
}
