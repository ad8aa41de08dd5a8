// Builds point-cloud objects: a mesh of coloured points.
using System.Collections.Generic;
using UnityEngine;

namespace BrisaLio {
    public class PointCloudManager : MonoBehaviour {
        public GameObject newPointCloud(string name, List<Vector3> positions, List<Color32> colors) {
            var mesh = new Mesh { name = name };
            // colors needs one entry per position, because a mesh's colour array must match its
            // vertex count.
            mesh.vertices = positions.ToArray();
            mesh.colors = colors.ConvertAll(c => (Color)c).ToArray();
            // Every point is its own vertex, so index i is simply i.
            var indices = new int[positions.Count];
            for (int i = 0; i < indices.Length; i++) indices[i] = i;
            // Points topology in submesh 0 draws each index as a single point instead of building
            // triangles.
            mesh.SetIndices(indices, MeshTopology.Points, 0);
            var go = new GameObject(name);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().aEx_setShader("Sprites/Default");
            return go;
        }
    }
}
