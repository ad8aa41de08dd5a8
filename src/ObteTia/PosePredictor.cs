using UnityEngine;

namespace ObteTia {

	/// <summary>
	/// Extrapolates an orientation a fixed time ahead from the current angular velocity.
	/// </summary>
	public class PosePredictor {

		private float predictionTimeS;

		public PosePredictor(float predictionTimeS) {

			this.predictionTimeS = predictionTimeS;

			// initial quaternion for t-1
			previousQ = new Quaternion();

			// Zero means no sample seen yet; a timestamp of exactly zero would also be read that
			// way.
			previousTimestampS = 0f;

			// no movement
			deltaQ = new Quaternion();

			outQ = new Quaternion();
		}

		private Quaternion previousQ;
		private float previousTimestampS;

		private Quaternion deltaQ;
		private Quaternion outQ;

		/**
		 * @param current quaternion
		 * @param gyro values
		 * @param timestamp of measurement
		 * @return predicted quaternion
		 */

		public Quaternion getPrediction(Quaternion currentQ, Vector3 gyro, float timestampS) {

			// There is no previous measurement, output the current orientation directly
			if (previousTimestampS == 0f) {
				// A copy is stored so later predictions start from this orientation.
				previousQ = new Quaternion(currentQ.x, currentQ.y, currentQ.z, currentQ.w);
				previousTimestampS = timestampS;
				return currentQ;
			}

			//prepare axis of movement
			Vector3 normGyro = gyro.normalized;

			//magnitude of the rotation (omega)
			float omegaMagnitude = gyro.magnitude;

			// Threshold below which to ignore the gyroscope signal
			float EPSILON = 0.34906584f;

			//use current orientation when standing still
			if (omegaMagnitude < EPSILON) {
				// Below about 20 degrees per second (0.349 rad/s) no prediction is made, which
				// keeps sensor noise from jittering a still view.
				outQ = new Quaternion(currentQ.x, currentQ.y, currentQ.z, currentQ.w);
				previousQ = new Quaternion(currentQ.x, currentQ.y, currentQ.z, currentQ.w);
				return outQ;
			}

			//difference between this sample and the last one (s)
			// most likely param
			float deltaT = timestampS - previousTimestampS;

			// recenter time as best as we can
			float predictionTimeS = this.predictionTimeS;

			//calculate changed angle (theta) around axis of movement
			float deltaTheta = omegaMagnitude * predictionTimeS;

			//calculate the change in position as a quaternion (Axis/Angle to Quaternion)
			deltaQ = Quaternion.AngleAxis(deltaTheta * Mathf.Rad2Deg, normGyro);

			//put the changes together (combine quaternions)
			outQ = currentQ * deltaQ;

			//list prediction
			previousQ = new Quaternion(currentQ.x, currentQ.y, currentQ.z, currentQ.w);

			//and we are done! :)
			return outQ;
		}

	}
}
