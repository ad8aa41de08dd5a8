// Loads 3D models from OBJ files (vertices with optional colours, texture coordinates, polygons split into triangles) into GameObjects with a mesh.
using System;
using System.Collections.Generic;
using System.Globalization;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace UcModelLoader {
    public class ModelLoader {
        // Calls onLoaded with the model, then onProgress with 100. False when the file can't be loaded (then nothing is called).
        public bool load(FileX modelFile, Action<GameObject> onLoaded, Action<int> onProgress = null, bool throwException = false, bool useVertexColors = true) {
            GameObject model;
            try {
                model = loadObj(modelFile, useVertexColors);
            } catch (Exception e) {
                // With throwException set, the error reaches the caller instead of being logged.
                if (throwException) throw;
                Debug.LogException(e);
                return false;
            }
            if (onLoaded != null) onLoaded(model);
            if (onProgress != null) onProgress(100);
            return true;
        }

        private static GameObject loadObj(FileX file, bool useVertexColors) {
            // The extension alone decides, and anything else throws, which load reports as false.
            if (!file.hasFileExtension("obj")) throw new NotSupportedException("Only .obj models can be loaded: " + file);
            var verts = new List<Vector3>();
            var cols = new List<Color>();
            var uvs = new List<Vector2>();
            var outVerts = new List<Vector3>();
            var outCols = new List<Color>();
            var outUvs = new List<Vector2>();
            var tris = new List<int>();
            foreach (var line in file.readAllText().Split('\n')) {
                // Splitting on null separators splits on any whitespace, so tabs, spaces and a
                // trailing '\r' are all dropped.
                var p = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length == 0) continue;
                if (p[0] == "v") {
                    verts.Add(new Vector3(num(p[1]), num(p[2]), num(p[3])));
                    // A colour is read only when a line has r, g and b after the position.
                    if (p.Length >= 7) cols.Add(new Color(num(p[4]), num(p[5]), num(p[6])));
                } else if (p[0] == "vt") {
                    uvs.Add(new Vector2(num(p[1]), num(p[2])));
                } else if (p[0] == "f") {
                    // Each face corner becomes its own output vertex, so no vertex is shared
                    // between faces and RecalculateNormals gives flat shading.
                    int first = outVerts.Count;
                    for (int i = 1; i < p.Length; i++) {
                        var idx = p[i].Split('/');
                        int v = index(idx[0], verts.Count);
                        outVerts.Add(verts[v]);
                        // Colours are copied only when every vertex read so far had one; otherwise
                        // the counts differ and the colours are not used.
                        if (cols.Count == verts.Count) outCols.Add(cols[v]);
                        // A corner without a texture index, as in "3//5" or "3", gets UV (0, 0).
                        outUvs.Add(idx.Length > 1 && idx[1] != "" ? uvs[index(idx[1], uvs.Count)] : Vector2.zero);
                        // Polygons are split into a fan around the first corner: "f 1 2 3 4" adds
                        // triangles (first, first+1, first+2) and (first, first+2, first+3).
                        if (i >= 3) tris.AddRange(new[] { first, outVerts.Count - 2, outVerts.Count - 1 });
                    }
                }
            }
            var mesh = new Mesh { name = file.GetFileNameWithoutExtension() };
            mesh.vertices = outVerts.ToArray();
            mesh.uv = outUvs.ToArray();
            // Colours are set only when there is one for each vertex and vertex colours are
            // wanted.
            if (useVertexColors && outCols.Count == outVerts.Count) mesh.colors = outCols.ToArray();
            mesh.triangles = tris.ToArray();
            mesh.RecalculateNormals();
            var go = new GameObject(mesh.name);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>();
            return go;
        }

        private static float num(string s) {
            // The invariant culture keeps "1.5" parsing as one and a half on devices whose locale
            // uses a decimal comma.
            return float.Parse(s, CultureInfo.InvariantCulture);
        }

        // OBJ indices start at 1; negative ones count back from the end.
        private static int index(string s, int count) {
            int i = int.Parse(s, CultureInfo.InvariantCulture);
            // For example "3" gives 2, and "-1" with 10 entries so far gives 9.
            return i < 0 ? count + i : i - 1;
        }
    }
}
