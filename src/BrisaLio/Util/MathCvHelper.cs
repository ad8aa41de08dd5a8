using UnityEngine;

namespace BrisaLio.Util {
	/// <summary>
	/// Every variant that takes markerRotInMarkerSpace by ref overwrites the caller's value with an
	/// intermediate rotation.
	/// </summary>
	public static class MathCvHelper {


		/// <summary>
		/// Delegates to v9, so on return the caller's quaternion holds the converted rotation
		/// before camWorldRot is applied.
		/// </summary>
		public static Quaternion calcMarkerWorldRot(Quaternion camWorldRot, ref Quaternion markerRotInMarkerSpace) {
			return v9(camWorldRot, ref markerRotInMarkerSpace);
		}

		static Quaternion v9(Quaternion camWorldRot, ref Quaternion markerRotInMarkerSpace) { //in place inverting rotation method (anti-clockwise/clockwise in different planes - z axis is mirrored)
			markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);
			// eulerAngles gives each angle in 0..360, so the negations below yield -360..0, which
			// Quaternion.Euler treats as the same turns.
			Vector3 eulers = markerRotInMarkerSpace.eulerAngles;
			markerRotInMarkerSpace = Quaternion.Euler(90, 180, 0); 
			// Swaps the y and z angles and negates x and the new y: eulers (10, 20, 30) become
			// Euler(-10, -30, 20). Right-multiplied, so it acts in the axes of the fixed (90, 180,
			// 0) base.
			markerRotInMarkerSpace *= Quaternion.Euler (-eulers.x, -eulers.z, eulers.y);
			// camWorldRot on the left maps the camera-relative rotation into world space.
			Quaternion markerWorldRot = camWorldRot * markerRotInMarkerSpace;

			return markerWorldRot;
		}

		/// <summary>
		/// No inversion and the opposite sign pattern to v9: eulers (10, 20, 30) become Euler(10,
		/// 30, -20).
		/// </summary>
		static Quaternion v8(Quaternion camWorldRot, ref Quaternion markerRotInMarkerSpace) { //in place inversion of rotation directions method (anti-clockwise/clockwise in same plane - z axis is not mirrored)
			Vector3 eulers = markerRotInMarkerSpace.eulerAngles;
			markerRotInMarkerSpace = Quaternion.Euler(90, 180, 0); 
			markerRotInMarkerSpace *= Quaternion.Euler (eulers.x, eulers.z, -eulers.y);
			Quaternion markerWorldRot = markerRotInMarkerSpace;
			return markerWorldRot;
		}

		/// <summary>
		/// Same conversion as v9 with step logging; returns the camera-relative rotation.
		/// </summary>
		static Quaternion v7(Quaternion camWorldRot, ref Quaternion markerRotInMarkerSpace) { //in place inverting rotation method (anti-clockwise/clockwise in different planes - z axis is mirrored)
			Debug.Log("v7");
			Debug.Log("(0) camWorldRot=" + camWorldRot.ToString());
			Debug.Log("(1) markerRotInMarkerSpace=" + markerRotInMarkerSpace.ToString());

			markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);
			Vector3 eulers = markerRotInMarkerSpace.eulerAngles;
			Debug.Log("(5) eulers=" + eulers);
			markerRotInMarkerSpace = Quaternion.Euler(90, 180, 0); 
			markerRotInMarkerSpace *= Quaternion.Euler (-eulers.x, -eulers.z, eulers.y);

			Quaternion markerWorldRot = markerRotInMarkerSpace;
			Debug.Log("(9) markerWorldRot.eulerAngles=" + markerWorldRot.eulerAngles);

			return markerWorldRot;
		}

		/// <summary>
		/// Same conversion as v8 with step logging.
		/// </summary>
		static Quaternion v6(Quaternion camWorldRot, ref Quaternion markerRotInMarkerSpace) { //in place inversion of rotation directions method
			Debug.Log("v6");
			Debug.Log("(0) camWorldRot=" + camWorldRot.ToString());
			Debug.Log("(1) markerRotInMarkerSpace=" + markerRotInMarkerSpace.ToString());

			Vector3 eulers = markerRotInMarkerSpace.eulerAngles;
			Debug.Log("(5) eulers=" + eulers);
			markerRotInMarkerSpace = Quaternion.Euler(90, 180, 0); 
			markerRotInMarkerSpace *= Quaternion.Euler (eulers.x, eulers.z, -eulers.y);

			Quaternion markerWorldRot = markerRotInMarkerSpace;
			Debug.Log("(9) markerWorldRot.eulerAngles=" + markerWorldRot.eulerAngles);

			return markerWorldRot;
		}

		static Quaternion v5(Quaternion camWorldRot, ref Quaternion markerRotInMarkerSpace) { //sequential swap rotation using invert method with experimental rotation aggregation axis correction
			Debug.Log("v5");
			Debug.Log("(0) camWorldRot=" + camWorldRot.ToString());
			Debug.Log("(1) markerRotInMarkerSpace=" + markerRotInMarkerSpace.ToString());
			markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);
			Debug.Log("(2) markerRotInMarkerSpace=" + markerRotInMarkerSpace.ToString());
			invertRotationAxes(markerRotInMarkerSpace, -1, -1, 1);
			Debug.Log("(3) markerRotInMarkerSpace=" + markerRotInMarkerSpace.ToString());
			markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);
			Debug.Log("(4) markerRotInMarkerSpace=" + markerRotInMarkerSpace.ToString());
			Vector3 eulers = markerRotInMarkerSpace.eulerAngles;
			Debug.Log("(5) eulers=" + eulers);
			Quaternion rx;
			// Both bounds are exclusive: z = 180 uses +x, z of exactly 90 or 270 uses -x. v3 picks
			// the opposite signs.
			if (eulers.z > 90 && eulers.z < 270) {
				rx=Quaternion.Euler(eulers.x, 0, 0);
			} else {
				rx=Quaternion.Euler (-eulers.x, 0, 0);
			}
			Quaternion ry = Quaternion.Euler (0, -eulers.y, 0);
			Quaternion rz = Quaternion.Euler (0, 0, eulers.z);
			// rx * rz * ry applies ry to a vector first, then rz, then rx; reordering changes the
			// result.
			markerRotInMarkerSpace = rx * rz * ry;
			Debug.Log("(6) markerRotInMarkerSpace=" + markerRotInMarkerSpace.ToString());
			Quaternion markerWorldRot = camWorldRot * Quaternion.Inverse(markerRotInMarkerSpace); //world/absolute/defined coordinate system rotation
			Debug.Log("(7) markerWorldRot=" + markerWorldRot.ToString());
			// Right-multiplied, so the fixed -90 x and 180 y offset acts in the marker's own axes.
			markerWorldRot *= Quaternion.Euler(new Vector3(-90, 180, 0)); //change back to something that behaves like Unity with a non-skwed axis
			Debug.Log("(8) markerWorldRot=" + markerWorldRot.ToString());
			Debug.Log("(9) markerWorldRot.eulerAngles=" + markerWorldRot.eulerAngles);
			return markerWorldRot;
		}

		/// <summary>
		/// Like v2 but with axis factors (-1, 1, -1), the same ones fixOdometryCamRot uses.
		/// </summary>
		static Quaternion v4(Quaternion camWorldRot, ref Quaternion markerRotInMarkerSpace) { //in place inverting rotation method
			markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);
			invertRotationAxes(markerRotInMarkerSpace, -1, 1, -1);
			markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);
			Vector3 eulers = markerRotInMarkerSpace.eulerAngles;
			Debug.Log("eulers=" + eulers);
			Quaternion rx = Quaternion.Euler (-eulers.x, 0, 0);
			Quaternion ry = Quaternion.Euler (0, -eulers.y, 0);
			Quaternion rz = Quaternion.Euler (0, 0, eulers.z);
			markerRotInMarkerSpace = rx * rz * ry;
			Quaternion markerWorldRot = camWorldRot * Quaternion.Inverse(markerRotInMarkerSpace); //world/absolute/defined coordinate system rotation
			markerWorldRot *= Quaternion.Euler(new Vector3(-90, 180, 0)); //change back to something that behaves like Unity with a non-skwed axis

			return markerWorldRot;
		}

		static Quaternion v3(Quaternion camWorldRot, ref Quaternion markerRotInMarkerSpace) { //sequential swap rotation using invert method with experimental rotation aggregation axis correction
			markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);
			invertRotationAxes(markerRotInMarkerSpace, -1, -1, 1);
			markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);
			Vector3 eulers = markerRotInMarkerSpace.eulerAngles;
			Debug.Log("eulers=" + eulers);
			Quaternion rx;
			if (eulers.z > 90 && eulers.z < 270) {
				rx=Quaternion.Euler(-eulers.x, 0, 0);
			} else {
				rx=Quaternion.Euler (eulers.x, 0, 0);
			}
			Quaternion ry = Quaternion.Euler (0, -eulers.y, 0);
			Quaternion rz = Quaternion.Euler (0, 0, eulers.z);
			markerRotInMarkerSpace = rx * rz * ry;
			Quaternion markerWorldRot = camWorldRot * Quaternion.Inverse(markerRotInMarkerSpace); //world/absolute/defined coordinate system rotation
			markerWorldRot *= Quaternion.Euler(new Vector3(-90, 180, 0)); //change back to something that behaves like Unity with a non-skwed axis
			return markerWorldRot;
		}

		/// <summary>
		/// Same as v3 without the z-dependent sign choice for x.
		/// </summary>
		static Quaternion v2(Quaternion camWorldRot, ref Quaternion markerRotInMarkerSpace) { //sequential swap rotation using invert method
			markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);
			invertRotationAxes(markerRotInMarkerSpace, -1, -1, 1);
			markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);
			Vector3 eulers = markerRotInMarkerSpace.eulerAngles;
			Debug.Log("eulers=" + eulers);
			Quaternion rx = Quaternion.Euler (-eulers.x, 0, 0);
			Quaternion ry = Quaternion.Euler (0, -eulers.y, 0);
			Quaternion rz = Quaternion.Euler (0, 0, eulers.z);
			markerRotInMarkerSpace = rx * rz * ry;
			Quaternion markerWorldRot = camWorldRot * Quaternion.Inverse(markerRotInMarkerSpace); //world/absolute/defined coordinate system rotation
			markerWorldRot *= Quaternion.Euler(new Vector3(-90, 180, 0)); //change back to something that behaves like Unity with a non-skwed axis
			return markerWorldRot;
		}

		static Quaternion v1(Quaternion camWorldRot, ref Quaternion markerRotInMarkerSpace) { //last remaining method from matrix tests before rotation-method attempts
			markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);
			Matrix4x4 r = markerRotInMarkerSpace.toMatrixR(-1, -1, 1); //swap rotations to hemispheric x rotation inverses
			markerRotInMarkerSpace = r.toQuaternion();
			markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);
			Vector3 eulers = markerRotInMarkerSpace.eulerAngles;
			Debug.Log("eulers=" + eulers);
			// Angles move between axes: eulers (10, 20, 30) give rx -30, ry -10 and rz 20.
			Quaternion rx = Quaternion.Euler (-eulers.z, 0, 0); //vital rotations that are required in the following order: z, y, x -to maintain clockwise rotation of z axis after inversion
			Quaternion ry = Quaternion.Euler (0, -eulers.x, 0); //vital rotations that are required in the following order: z, y, x -to maintain clockwise rotation of z axis after inversion
			Quaternion rz = Quaternion.Euler (0, 0, eulers.y);
			markerRotInMarkerSpace = rx * ry * rz;
			Quaternion markerWorldRot = camWorldRot * Quaternion.Inverse(markerRotInMarkerSpace); //world/absolute/defined coordinate system rotation
			// Only a -90 x offset here, unlike the (-90, 180, 0) offset in v2 to v5.
			markerWorldRot *= Quaternion.Euler(new Vector3(-90, 0, 0)); //change back to something that behaves like Unity with a non-skwed axis
			return markerWorldRot;
		}

		/// <summary>
		/// Same pipeline as v1, but each angle stays on its own axis and the product order is rx *
		/// rz * ry.
		/// </summary>
		static Quaternion v1old(Quaternion camWorldRot, ref Quaternion markerRotInMarkerSpace) { //last remaining method from matrix tests before rotation-method attempts
			markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);
			Matrix4x4 r = markerRotInMarkerSpace.toMatrixR(-1, -1, 1); //swap rotations to hemispheric x rotation inverses
			markerRotInMarkerSpace = r.toQuaternion();
			markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);
			Vector3 eulers = markerRotInMarkerSpace.eulerAngles;
			Debug.Log("eulers=" + eulers);
			Quaternion rx = Quaternion.Euler (-eulers.x, 0, 0);
			Quaternion ry = Quaternion.Euler (0, -eulers.y, 0); //invert y
			Quaternion rz = Quaternion.Euler (0, 0, eulers.z);
			markerRotInMarkerSpace = rx * rz * ry;
			Quaternion markerWorldRot = camWorldRot * Quaternion.Inverse(markerRotInMarkerSpace); //world/absolute/defined coordinate system rotation
			markerWorldRot *= Quaternion.Euler(new Vector3(-90, 0, 0)); //change back to something that behaves like Unity with a non-skwed axis
			return markerWorldRot;
		}

		/// <summary>
		/// Returns a new rotation; the argument is a struct copy and stays unchanged. A factor of
		/// -1 reverses that axis's turn: (30, 45, 60) with (-1, 1, -1) gives Euler(-30, 45, -60).
		/// </summary>
		public static Quaternion invertRotationAxes(Quaternion worldRotFromCpp, float xF, float yF, float zF) {
			Vector3 eulers = worldRotFromCpp.eulerAngles;
			return Quaternion.Euler(eulers.x * xF, eulers.y * yF, eulers.z * zF);
		}

		/// <summary>
		/// Negates the x and z angles and keeps y: (10, 20, 30) becomes Euler(-10, 20, -30).
		/// </summary>
		public static Quaternion fixOdometryCamRot(this Quaternion worldRotFromCpp) {
			return invertRotationAxes(worldRotFromCpp, -1, 1, -1);
		}


	}



}
