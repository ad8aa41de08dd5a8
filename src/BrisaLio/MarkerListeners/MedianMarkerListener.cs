/*
 * Smooths each marker report before passing it to a wrapped listener: scale and position become
 * medians over the newest reports, and QuaternionAvg.calc averages rotation over a sliding window.
 * All histories and the previous rotation average are static, so every instance feeds and reads
 * the same windows. Each helper trims a list from the front before use; onMarkerFound runs
 * calcMedian on the scale list before calcStandardDeviation so both see the same values.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace BrisaLio.MarkerListeners
{

    public class MedianMarkerListener : MarkerListener
    {

        /// <summary>
        /// At 1, scale and position pass through unchanged; above 1 it sets the window for both
        /// medians.
        /// </summary>
        public static int medianArraySize = 1;
        public static int rotArraySize = 5;

        private static List<Vector3> markerPosList = new List<Vector3>();
        private static List<Quaternion> markerRotList = new List<Quaternion>();
        private static List<float> markerScaleList = new List<float>();

        private static Vector3 currentPosMedian = new Vector3();
        /// <summary>
        /// Previous rotation result, given to QuaternionAvg.calc as its reference on the next
        /// report.
        /// </summary>
        private static Quaternion currentRotAvg;
        private static float currentScaleMedian = 0;
        private static float avgScaleDeviation = 0;

        private MarkerListener target;

        public MedianMarkerListener(MarkerListener target)
        {
            this.target = target;
        }

        public void onMarkerFound(Vector3 markerWorldPos, Quaternion markerWorldRot, float markerWorldScale)
        {
            onMarkerFound(markerWorldPos, markerWorldRot, markerWorldScale, this.target);
        }

        [Obsolete("Should only be used for unit tests, will be removed in the future!")]
        public static void onMarkerFound(Vector3 markerWorldPos, Quaternion markerWorldRot, float markerWorldScale, MarkerListener target)
        {

            if (medianArraySize==1)
            {
                currentScaleMedian = markerWorldScale;
                currentPosMedian = markerWorldPos;
            }
            else
            {
                // The new scale is appended first, and calcMedian trims this same list to the
                // window, so the deviation below covers exactly the values the median used.
                markerScaleList.Add(markerWorldScale);
                currentScaleMedian = calcMedian(markerScaleList, medianArraySize);
                avgScaleDeviation = calcStandardDeviation(currentScaleMedian, markerScaleList);

                currentPosMedian = calcMedianPos(markerWorldPos, markerPosList, medianArraySize);
            }

            currentRotAvg = calcAvgRot(currentRotAvg, markerWorldRot, markerRotList, rotArraySize);
            
            target.onMarkerFound(currentPosMedian, currentRotAvg, currentScaleMedian);
        }

        public static float calcStandardDeviation(float median, List<float> values)
        {
            float avgDeviation = 0;
            for (int n = 0; n < values.Count; n++)
            {
                avgDeviation += (values[n] - median) * (values[n] - median);
            }
            return Mathf.Sqrt(avgDeviation / (values.Count - 1));
        }

        public static Quaternion calcAvgRot(Quaternion currentRotAvg, Quaternion markerWorldRot, List<Quaternion> markerRotList, int maxListSize)
        {
            cleanupListIfNeeded(markerRotList, maxListSize - 1);
            markerRotList.Add(markerWorldRot);

            // With a single stored rotation the sample is returned as is, so the default field
            // value is not used as the reference.
            if (markerRotList.Count == 1)
            {
                return markerWorldRot;
            }
            else
            {
                return QuaternionAvg.calc(markerRotList, currentRotAvg, false);
            }
            
        }

        public static Vector3 calcMedianPos(Vector3 markerWorldPos, List<Vector3> markerPosList, int maxListSize)
        {
            // Trimming to one below the bound before appending leaves at most maxListSize entries,
            // so the per-axis calcMedian calls remove nothing more.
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
            // Trims to maxListSize itself, because callers append before calling.
            cleanupListIfNeeded(markerScaleList, maxListSize);
            float median1, median2;
            MathExtensions.getMedian(markerScaleList, out median1, out median2);
            // Differing middle values are averaged, e.g. 2 and 3 give 2.5; equal ones are returned
            // as they are.
            if (median1==median2)
            {
                return median1;
            }
            else
            {
                return (median1 + median2) / 2;
            }
        }

        /// <summary>
        /// Removes the oldest entry one call at a time until Count is at most maxListSize; a
        /// negative bound would reach an empty list and make RemoveAt throw.
        /// </summary>
        public static void cleanupListIfNeeded<T>(List<T> l, int maxListSize)
        {
            if (l.Count > maxListSize)
            {
                l.RemoveAt(0);
                cleanupListIfNeeded(l, maxListSize);
            }
        }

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
