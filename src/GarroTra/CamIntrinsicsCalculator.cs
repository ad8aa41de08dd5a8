using UnityEngine;

namespace GarroTra {

	/**
	 * Calculates the camera intrinsics.
	 * 
	 * Use the returned value on your own.
	 **/
	public class CamIntrinsicsCalculator {

		public interface IntrinsicsListener {
			void setIntrinsicCameraParameters(int frameWidth, int frameHeight, float focalLengthXinPixel, float focalLengthYinPixel, float fovXInDegrees, float fovYInDegrees);
		}

		/// <summary>
		/// The fov array is new and all zero here, so the values handed to the listener come from
		/// zeros.
		/// </summary>
		public static void camCamIntrinsics(bool front, int frameWidth, int frameHeight, IntrinsicsListener listener) {
					
			float[] fov = new float[4];
			float androidFOVmultip = fov[0]/fov[1];
			float androidCamRatio = ((float)frameWidth) / frameHeight;
			float androidCamViewAngleX = fov[2];
			float androidCamViewAngleY = fov[3] * androidFOVmultip / androidCamRatio;
			
			// Pinhole model: focal length in pixels is half the frame size over the tangent of
			// half the view angle.
			float focalLengthXinPixel = (float)(frameWidth * 0.5 / (Mathf.Tan(androidCamViewAngleX * 0.5f * Mathf.PI / 180)));
			float focalLengthYinPixel = (float)(frameHeight * 0.5 / (Mathf.Tan(androidCamViewAngleY * 0.5f * Mathf.PI / 180)));

			listener.setIntrinsicCameraParameters(frameWidth, 
			                       frameHeight, 
			                       focalLengthXinPixel, 
			                       focalLengthYinPixel, 
			                       androidCamViewAngleX, 
			                       androidCamViewAngleY);
		}

		/// <summary>
		/// Returns the opposite angle in degrees.
		/// </summary>
		/// <returns>The F o v.</returns>
		/// <param name="FOVdiagonal">F O vdiagonal.</param>
		/// <param name="aspectRatio">Aspect ratio.</param>
		public static float calculateFOVy(int FOVdiagonal, float aspectRatio) {
			// Splits a diagonal angle by aspect ratio width over height; for 1 the vertical and
			// horizontal results match.
			double val = 2 * Mathf.Atan(Mathf.Tan(FOVdiagonal * Mathf.Deg2Rad / 2) * 1 / Mathf.Sqrt(1 + aspectRatio * aspectRatio)) * Mathf.Rad2Deg;
			return (float) val;
		}

		/// <summary>
		/// Returns the opposite angle in degrees.
		/// </summary>
		/// <returns>The F o v.</returns>
		/// <param name="FOVdiagonal">F O vdiagonal.</param>
		/// <param name="aspectRatio">Aspect ratio.</param>
		public static float calculateFOVx(int FOVdiagonal, float aspectRatio) {
			double val = 2 * Mathf.Atan(Mathf.Tan(FOVdiagonal * Mathf.Deg2Rad / 2) * 1 / Mathf.Sqrt(1 + Mathf.Pow(1 / aspectRatio, 2))) * Mathf.Rad2Deg;
			return (float) val;
		}

		/// <summary>
		/// Calcs the vertical field of view for virtual cam.
		/// </summary>
		/// <returns>The vertical field of view for virtual cam.</returns>
		/// <param name="FOV_ANGLE_X">FO v_ angl e_ x.</param>
		/// <param name="screenHeight">Screen height.</param>
		/// <param name="screenWidth">Screen width.</param>
		public static float calcVerticalFieldOfViewForVirtualCam(float FOV_ANGLE_X, float screenHeight, float screenWidth) {
			// Keeps the same focal length and scales the half angle tangent by height over width;
			// 60 degrees on 16:9 gives about 36 degrees.
			return 2 * Mathf.Atan(Mathf.Tan(FOV_ANGLE_X * Mathf.Deg2Rad / 2) 
			                      * screenHeight / screenWidth) * Mathf.Rad2Deg;
		}
		
		/// <summary>
		/// Calcs the vertical field of view for virtual cam.
		/// </summary>
		/// <returns>The vertical field of view for virtual cam.</returns>
		/// <param name="FOV_ANGLE_X">FO v_ angl e_ x.</param>
		/// <param name="screenHeight">Screen height.</param>
		/// <param name="screenWidth">Screen width.</param>
		public static float calcVerticalFieldOfViewForVirtualCam2(int FOV_ANGLE_X, float screenHeight, float screenWidth) {
			return 2 * Mathf.Atan(Mathf.Tan(FOV_ANGLE_X * Mathf.Deg2Rad / 2) 
			                      * screenHeight / screenWidth) * Mathf.Rad2Deg;
		}
		
		/// <summary>
		/// For 60 degrees across 640 pixels this is 320 / tan 30 degrees, about 554 pixels.
		/// </summary>
		public static float calcFocalLengthInPixel(float fovAngle, float lengthInPixel) {
			return (lengthInPixel / 2) / Mathf.Tan(Mathf.Deg2Rad * fovAngle / 2); 
		}
		
		/// <summary>
		/// Inverse of calcFocalLengthInPixel; 554 pixels over 640 gives back about 60 degrees.
		/// </summary>
		public static float calculateFOVInDegree(float fInPixels, float lengthInPixel) {
			return 2*Mathf.Atan(lengthInPixel/(2*fInPixels))*Mathf.Rad2Deg;
		}
	}
}
