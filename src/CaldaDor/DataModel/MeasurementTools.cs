/*
 * Plain data types for measurements: points in space, walls made of points plus the ids of lines
 * that meet them, measured lines, and a container that also holds the camera height. Equality on
 * each type compares contents, not references.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CaldaDor.DataModel
{

    /// <summary>
    /// point with coordinates in space
    /// </summary>
    public class Point : IEquatable<Point>
    {
        public double x { get; set; }
        public double y { get; set; }
        public double z { get; set; }

        public bool Equals(Point other)
        {
            // Coordinates are compared exactly, with no tolerance, so (1,2,3) and (1,2,3.0000001)
            // are unequal.
            return
                other != null &&
                x == other.x &&
                y == other.y &&
                z == other.z;
        }

        /// <summary>
        /// prints pretty version
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "(" + x + "," + y + "," + z + ")";
        }
    }
    public class Wall : IEquatable<Wall>
    {
        /// <summary>
        /// id of represented node
        /// </summary>
        public string uniqueId { get; set; }
        public bool trim { get; set; }
        /// <summary>
        /// points belonging to this wall
        /// </summary>
        public List<Point> points { get; set; }
        /// <summary>
        /// ids of lines that are incident (i.e. meet) this wall
        /// </summary>
        public List<string> incidentLines { get; set; }

        public bool Equals(Wall other)
        {
            // uniqueId is not compared. points and incidentLines must match element by element in
            // the same order, with points compared by Point.Equals. These lists must not be null
            // on either wall, because SequenceEqual throws on a null source.
            return
                other != null &&
                other.trim == trim &&
                other.points.SequenceEqual(points) &&
                other.incidentLines.SequenceEqual(incidentLines);
        }
    }
    public class Line : IEquatable<Line>
    {
        public List<Point> points { get; set; }

        [Obsolete("will be gone in the future, dont use, calculated length yourself", true)]
        public double length { get; set; }

        public string uniqueId { get; set; }

        public bool Equals(Line other)
        {
            // Compares the id and the points in order. The obsolete length plays no part in
            // equality.
            return
                other != null &&
                other.uniqueId == uniqueId &&
                other.points.SequenceEqual(points);
        }

        public override string ToString()
        {
            // Produces text like "l1: (0,0,0) (1,0,0) " with a trailing space after the last
            // point. points must not be null.
            string d = uniqueId + ": ";
            foreach (var item in points)
            {
                d = d + item.ToString() + " ";
            }
            return d;
        }
    }
    public class MeasurementTools
    {
        public List<Wall> walls { get; set; }
        public List<Line> lines { get; set; }
        public double cameraHeight { get; set; }
        [Obsolete("Use SlideContainer.Settings.unitSystem instead", true)]
        public string unitSystem { get; set; }
    }
}
