/*
 * Turns this object's mesh inside out on Start, so that its faces point inward and render from
 * inside.
 */
using UnityEngine;
 
[RequireComponent(typeof(MeshFilter))]
public class ReverseNormals : MonoBehaviour
{
    void Start ()
    {
        MeshFilter filter = GetComponent(typeof(MeshFilter)) as MeshFilter;
        if (filter != null)
        {
            Mesh mesh = filter.mesh;
             
            // Reverse Normals
            Vector3[] normals = mesh.normals;
            for (int i=0;i<normals.Length;i++)
            {
                normals[i] = -normals[i];
            }
            mesh.normals = normals;
             
            // Reverse Triangles
            for (int m=0;m<mesh.subMeshCount;m++)
            {
                int[] triangles = mesh.GetTriangles(m);
                for (int i=0;i<triangles.Length;i+=3)
                {
                    // Swapping the first two indices of each triangle reverses its winding order,
                    // which flips the side Unity treats as the front face.
                    int temp = triangles[i];
                    triangles[i] = triangles[i+1];
                    triangles[i+1] = temp;
                }
                mesh.SetTriangles(triangles, m);
            }
        }
    }
}
