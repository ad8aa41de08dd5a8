/*
 * Gathers the app's disk, asset and image helpers around FileX. Saving always goes through
 * saveToFile, which creates the parent folder and logs failures instead of throwing. loadAsset
 * takes a rooted path to an existing file from disk and anything else from Resources, and both
 * image routes end in loadTextureFromFile. JSON is written and read with default JsonFx writers
 * and readers.
 */
using System;
using System.IO;
using System.Text;
using JsonFx.Json;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RenraVo.SimpleUi.Util {
    // Files, assets and JSON for the app: assets from Resources (or image files), JSON through JsonFx.
    public static class IO {
        public static string persistentDataPath { get { return Application.persistentDataPath; } }
        public static string assetsFolderOfUnityProject { get { return Application.dataPath; } }

        public static JsonReader newDefaultJsonReader() { return new JsonReader(); }
        public static JsonWriter newDefaultJsonWriter() { return new JsonWriter(); }

        /// <summary>
        /// The cache folder is created on every call, so callers can write into it at once.
        /// </summary>
        public static FileX getFolderForCaching() { return new FileX(Application.temporaryCachePath).createDirIfNeeded(); }

        // A folder the user can reach (under persistentDataPath here; with isResource the app's Resources folder), or its subfolder.
        public static FileX getFolderForUserFriendlyInteraction(string subFolder = null, bool warnIfNotExists = true, bool create = false, bool isResource = false) {
            // The isResource root depends on Application.dataPath, which points into the project's
            // Assets folder only when running in the editor.
            var root = new FileX(isResource ? Path.Combine(assetsFolderOfUnityProject, "Resources") : Application.persistentDataPath);
            // An empty subFolder returns the root itself.
            var f = subFolder.isNullOrEmpty() ? root : root.getChild(subFolder);
            if (create) f.createDirIfNeeded();
            else if (warnIfNotExists && !f.exists) Log.w("Folder does not exist yet: " + f);
            return f;
        }

        public static bool saveToJsonFile(object o, FileX target) {
            try {
                // The writer's exceptions are caught here, since saveTextToFile only guards the
                // write.
                return saveTextToFile(newDefaultJsonWriter().Write(o), target);
            } catch (Exception e) {
                Log.e("Could not save json to " + target, e);
                return false;
            }
        }

        /// <summary>
        /// Null text is written as an empty file rather than failing.
        /// </summary>
        public static bool saveTextToFile(string text, FileX target) { return saveToFile(target, Encoding.UTF8.GetBytes(text ?? "")); }

        public static bool saveToFile(FileX target, byte[] bytes) {
            try {
                // The parent folder is created first, because File.WriteAllBytes does not create
                // missing folders.
                target.parentDir.createDirIfNeeded();
                File.WriteAllBytes(target.path, bytes);
                return true;
            } catch (Exception e) {
                Log.e("Could not write " + target, e);
                return false;
            }
        }

        // Logs the message when the two objects differ as JSON.
        public static bool assertEqualJson(object a, object b, string message) {
            var w = newDefaultJsonWriter();
            // Both objects go through the same writer, so equal means identical serialized text,
            // including member order.
            var equal = w.Write(a) == w.Write(b);
            if (!equal) Log.e(message);
            return equal;
        }

        public static byte[] readFileFromStreamingAssets(string relPath) {
            // A leading slash is trimmed because Path.Combine would otherwise return the rooted
            // second part alone and leave the StreamingAssets folder.
            return File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, relPath.TrimStart('/')));
        }

        // "file://" uri (or plain path) to a FileX.
        public static FileX uriToFilePath(string uri) { return new FileX(uri); }

        // A Resources asset; a rooted path to an existing image file is read from disk instead.
        public static T loadAsset<T>(this string path) where T : Object {
            if (path.isNullOrEmpty()) return null;
            if (Path.IsPathRooted(path) && File.Exists(path)) return loadAsset<T>(new FileX(path));
            var ext = Path.GetExtension(path);
            // Resources.Load expects the path without an extension, so "icons/ok.png" is loaded as
            // "icons/ok".
            var res = Resources.Load<T>(ext.isNullOrEmpty() ? path : path.Substring(0, path.Length - ext.Length));
            if (res == null) Log.w("Asset not found: " + path);
            return res;
        }

        // An image file as Texture2D or Sprite.
        public static T loadAsset<T>(this FileX file) where T : Object {
            // Sprite is checked first because it is not a Texture2D. IsAssignableFrom also admits
            // Texture2D, Texture or Object as T.
            if (typeof(T) == typeof(Sprite)) return loadSpriteFromFile(file) as T;
            if (typeof(T).IsAssignableFrom(typeof(Texture2D))) return loadTextureFromFile(file, false) as T;
            Log.e("Cannot load " + typeof(T).Name + " from file " + file);
            return null;
        }

        public static Texture2D loadTextureFromFile(FileX file, bool mipmap) {
            if (!file.isNotNullAndExists()) {
                Log.e("Image file not found: " + file);
                return null;
            }
            // The 2x2 size is only a start, because LoadImage replaces the size and pixels with
            // those of the decoded image.
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, mipmap);
            if (tex.LoadImage(file.readAllBytes())) return tex;
            Log.e("Could not decode image " + file);
            // The unused texture is destroyed so a failed decode leaves no texture object behind.
            Object.Destroy(tex);
            return null;
        }

        public static Sprite loadSpriteFromFile(FileX file) {
            var tex = loadTextureFromFile(file, false);
            // The sprite covers the whole texture with its pivot in the centre.
            return tex == null ? null : Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }

        public static bool saveTextureAsJpg(Texture2D tex, FileX target) {
            return tex != null && saveToFile(target, tex.EncodeToJPG());
        }

        // A resampled (bilinear) copy of the texture.
        public static Texture2D rescaleTexture2D(Texture2D src, int width, int height) {
            var dst = new Texture2D(width, height, TextureFormat.RGBA32, false);
            var px = new Color[width * height];
            for (int y = 0; y < height; y++) {
                for (int x = 0; x < width; x++) {
                    // Samples at pixel centres: with width 4, u is 0.125, 0.375, 0.625 and 0.875.
                    px[y * width + x] = src.GetPixelBilinear((x + 0.5f) / width, (y + 0.5f) / height);
                }
            }
            dst.SetPixels(px);
            // Apply uploads the pixels set above to the texture.
            dst.Apply();
            return dst;
        }

        // A sprite object (with a box collider when clickable) of the given scale.
        public static GameObject newImage(string name, Sprite sprite, Vector3 scale, bool clickable) {
            var go = new GameObject(name);
            go.AddComponent<SpriteRenderer>().sprite = sprite;
            go.transform.localScale = scale;
            if (clickable) go.AddComponent<BoxCollider>();
            return go;
        }

        public static GameObject loadPrefab(string path) {
            var prefab = loadAsset<GameObject>(path);
            return prefab == null ? null : Object.Instantiate(prefab);
        }
    }
}
