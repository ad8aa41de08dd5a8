/*
 * Draws line segments in the scene, each as a new GameObject with a two-point LineRenderer. Start
 * draws the six unit axis directions from a point five units along z.
 */
using System.Collections.Generic;
using UnityEngine;
using BrisaLio;

public class CameraRay {

	int canvasIndex = 1;

	void Start() {
		Vector3 root = new Vector3(0.0f, 0.0f, 5.0f);
		Vector3 x = new Vector3(1.0f, 0.0f, 0.0f);
		Vector3 y = new Vector3(0.0f, 1.0f, 0.0f);
		Vector3 z = new Vector3(0.0f, 0.0f, 1.0f);
		Vector3 nx = new Vector3(-1.0f, 0.0f, 0.0f);
		Vector3 ny = new Vector3(0.0f, -1.0f, 0.0f);
		Vector3 nz = new Vector3(0.0f, 0.0f, -1.0f);
		drawRay(root, x);
		drawRay(root, y);
		drawRay(root, z);
		drawRay(root, nx);
		drawRay(root, ny);
		drawRay(root, nz);
	}

	/// <summary>
	/// Positions and directions are paired by index, so dir_vectors needs at least as many entries
	/// as pos_vectors.
	/// </summary>
	public void drawRays(List<Vector3> pos_vectors, List<Vector3> dir_vectors) {
		for (int i = 0; i < pos_vectors.Count; i++) {
			drawRay(pos_vectors[i], dir_vectors[i]);
		}
	}

	public void drawRay(Vector3 pos_vector, Vector3 dir_vector) {
		// The direction becomes an end point by adding it to the start: root (0,0,5) plus x
		// (1,0,0) ends at (1,0,5).
		Vector3 transformDir = new Vector3(pos_vector.x + dir_vector.x, pos_vector.y + dir_vector.y, pos_vector.z + dir_vector.z);
		createRay(pos_vector, transformDir, .02f, Color.white);
	}

	private void createRay(Vector3 start, Vector3 end, float lineSize, Color c) {
		GameObject go = new GameObject("ray " + canvasIndex);
		LineRenderer lineRenderer = go.AddComponent<LineRenderer>();

		lineRenderer.material.color = c;

		lineRenderer.useWorldSpace = false;
		lineRenderer.SetWidth(lineSize, lineSize);
		lineRenderer.SetVertexCount(2);
		lineRenderer.SetPosition(0, start);
		lineRenderer.SetPosition(1, end);
		// Each call raises the counter so object names differ: ray 1, ray 2, and so on.
		canvasIndex++;
	}


}
