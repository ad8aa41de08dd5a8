/*
 * Builds a UV sphere mesh, or a part of one bounded by the phi and theta start and length angles.
 * Vertices form a (widthSegments + 1) by (heightSegments + 1) grid, and each grid cell gets two
 * triangles except at the poles.
 */
using UnityEngine;

public class SphereGenerator
{

    public static Mesh CreateSphere(float radius = 50, int widthSegments = 8, int heightSegments = 6, float phiStart = 0, float phiLength = Mathf.PI * 2, float thetaStart = 0, float thetaLength = Mathf.PI)
    {
        // At least 3 columns and 2 rows are used, the fewest that give a closed shape.
        widthSegments = Mathf.Max(3, widthSegments);
        heightSegments = Mathf.Max(2, heightSegments);

        float thetaEnd = thetaStart + thetaLength;



        int i, j;

        // Each row repeats its first vertex at the seam so that UVs can run from 0 to 1. Example:
        // the defaults of 8 and 6 give 9 times 7, which is 63 vertices.
        int vertexCount = (widthSegments + 1) * (heightSegments + 1);
        Vector3[] verticies = new Vector3[vertexCount * 3];
        Vector3[] normals = new Vector3[vertexCount * 3];
        Vector2[] uvs = new Vector2[vertexCount * 3];

        int index = 0;
        int[][] verticesLevels = new int[heightSegments + 1][];
        Vector3 normalVector;
        normalVector = new Vector3();

        for (i = 0; i <= heightSegments; i++)
        {

            var verticesRow = new int[widthSegments + 1];

            var v = (float)i / (float)heightSegments;

            for (j = 0; j <= widthSegments; j++)
            {
                var u = (float)j / (float)widthSegments;
                // Theta sweeps from the top down and phi runs around the y axis. x is negated,
                // which mirrors the sphere.
                var x = -radius * Mathf.Cos(phiStart + u * phiLength) * Mathf.Sin(thetaStart + v * thetaLength);
                var y = radius * Mathf.Cos(thetaStart + v * thetaLength);
                var z = radius * Mathf.Sin(phiStart + u * phiLength) * Mathf.Sin(thetaStart + v * thetaLength);

                normalVector.Set(x, y, z);
                normalVector = normalVector.normalized;

                verticies[index].Set(x, y, z);
                normals[index].Set(normalVector.x, normalVector.y, normalVector.z);
                // v is flipped so that the top row gets texture coordinate 1.
                uvs[index].Set(u, 1 - v);

                verticesRow[j] = index;
                index++;
            }

            verticesLevels[i] = verticesRow;
        }

        index = 0;
        int[] faces = new int[widthSegments * heightSegments * 9];
        for (i = 0; i < heightSegments; i++)
        {
            for (j = 0; j < widthSegments; j++)
            {
                var faceUpLeft = verticesLevels[i][j + 1];
                var faceUpRight = verticesLevels[i][j];
                var faceDownLeft = verticesLevels[i + 1][j];
                var faceDownRight = verticesLevels[i + 1][j + 1];

                // On the first row of a full sphere the top corners meet at the pole, so this
                // triangle would be degenerate and is skipped. The second triangle on the last row
                // is skipped in the same way when the sphere reaches the bottom pole.
                if (i != 0 || thetaStart > 0)
                {
                    faces[index++] = faceUpLeft;
                    faces[index++] = faceUpRight;
                    faces[index++] = faceDownRight;
                }

                if (i != heightSegments - 1 || thetaEnd < Mathf.PI)
                {
                    faces[index++] = faceUpRight;
                    faces[index++] = faceDownLeft;
                    faces[index++] = faceDownRight;
                }
            }
        }

        Mesh mesh = new Mesh();
        mesh.name = "Sphere";
        mesh.vertices = verticies;
        mesh.normals = normals;
        mesh.uv = uvs;
        mesh.SetIndices(faces, MeshTopology.Triangles, 0);
        return mesh;
    }
}
