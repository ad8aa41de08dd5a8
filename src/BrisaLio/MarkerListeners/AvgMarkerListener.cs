/*
 * Hands each marker report to a wrapped listener with position and scale unchanged and the
 * rotation smoothed over the newest reports. The rotation history and the result live in static
 * fields, so every instance feeds and reads one shared window. The public static helpers follow
 * one pattern: trim a caller's list from the front, then append the new sample or compute over
 * what remains.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace BrisaLio.MarkerListeners
{

    public class AvgMarkerListener : MarkerListener
    {

        public static int medianArraySize = 3;
        /// <summary>
        /// calcAvgRot trims to one below this and then appends, so at most eight rotations are
        /// blended.
        /// </summary>
        public static int rotArraySize = 8;

        private static List<Vector3> markerPosList = new List<Vector3>();
        private static List<Quaternion> markerRotList = new List<Quaternion>();
        private static List<float> markerScaleList = new List<float>();

        private static Vector3 currentPosMedian = new Vector3();
        private static Quaternion currentRotAvg;
        private static float currentScaleMedian = 0;
        private static float avgScaleDeviation = 0;

        private MarkerListener target;

        public AvgMarkerListener(MarkerListener target)
        {
            this.target = target;
        }

        public void onMarkerFound(Vector3 markerWorldPos, Quaternion markerWorldRot, float markerWorldScale)
        {
            onMarkerFound(markerWorldPos, markerWorldRot, markerWorldScale, this.target);
        }

        private static void onMarkerFound(Vector3 markerWorldPos, Quaternion markerWorldRot, float markerWorldScale, MarkerListener target)
        {

            currentScaleMedian = markerWorldScale;
            currentPosMedian = markerWorldPos;

            currentRotAvg = calcAvgRot(markerWorldRot, markerRotList, rotArraySize);

            target.onMarkerFound(currentPosMedian, currentRotAvg, currentScaleMedian);
        }

        /// <summary>
        /// Squared differences from the given centre are summed and divided by Count - 1, e.g. 1,
        /// 2, 3 around 2 give sqrt(2 / 2) = 1; fewer than two values leave a zero divisor.
        /// </summary>
        public static float calcStandardDeviation(float median, List<float> values)
        {
            float avgDeviation = 0;
            for (int n = 0; n < values.Count; n++)
            {
                avgDeviation += (values[n] - median) * (values[n] - median);
            }
            return Mathf.Sqrt(avgDeviation / (values.Count - 1));
        }

        public static Quaternion calcAvgRot(Quaternion markerWorldRot, List<Quaternion> markerRotList, int maxListSize)
        {
            cleanupListIfNeeded(markerRotList, maxListSize - 1);
            markerRotList.Add(markerWorldRot);

            Quaternion avg = markerRotList[0];
            // Slerping halfway toward each newer entry in turn weights the newest most: for q0,
            // q1, q2 the result is roughly a quarter each of q0 and q1 and half of q2.
            for (int i = 1; i < markerRotList.Count;i++)
            {
                avg = Quaternion.Slerp(avg, markerRotList[i], 0.5f);
            }
            return avg;
        }

        public static Vector3 calcMedianPos(Vector3 markerWorldPos, List<Vector3> markerPosList, int maxListSize)
        {
            cleanupListIfNeeded(markerPosList, maxListSize - 1);
            markerPosList.Add(markerWorldPos);

            Vector3 median = new Vector3();
            for (int i = 0; i < 3; i++)
            {
                float dimMed = calcMedian(getDimAsList(markerPosList, i), maxListSize);
                median[i] = dimMed;
            }
            return median;
        }

        private static List<float> getDimAsList(List<Vector3> markerPosList, int dim)
        {
            List<float> dimList = new List<float>();
            for (int i = 0; i < markerPosList.Count; i++)
            {
                float curr = markerPosList[i][dim];
                dimList.Add(curr);
            }
            return dimList;
        }


        public static float calcMedian(List<float> markerScaleList, int maxListSize)
        {
            cleanupListIfNeeded(markerScaleList, maxListSize - 1);
            return MathExtensions.getMedian(markerScaleList);
        }

        /// <summary>
        /// Removes the oldest entry one call at a time until Count is at most maxListSize, e.g. 10
        /// items with a bound of 7 lose the first 3; a negative bound would empty the list and then
        /// make RemoveAt throw.
        /// </summary>
        public static void cleanupListIfNeeded<T>(List<T> l, int maxListSize)
        {
            if (l.Count > maxListSize)
            {
                l.RemoveAt(0);
                cleanupListIfNeeded(l, maxListSize);
            }
        }

        /// <summary>
        /// Logs the items as &lt;a,b,c,&gt;, with a comma after each.
        /// </summary>
        private static void sysout<T>(List<T> l)
        {
            String arrayS = "<";
            foreach (T element in l)
            {
                arrayS = arrayS + element + ",";
            }
            arrayS += ">";
            Debug.Log(arrayS);
        }

    }
}
