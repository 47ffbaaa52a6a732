#region

using System;

#endregion

namespace SoldeVel.Models
{
    public static class Geometry
    {
        /// <summary>
        /// Multiply degrees by this to get radians; divide radians by it to get degrees.
        /// </summary>
        public const double ToRadians = Math.PI / 180;
        public const double EqualityTolerance = 0.0001;
        /// <summary>
        /// Default distance at which CloseTo treats two points as the same.
        /// </summary>
        public const double PointDistanceEqualityTolerance = 0.15875;

        public const double TwoPI = Math.PI * 2;

        public static double RadiansToDegrees(double radians)
        {
            return radians / ToRadians;
        }

        /// <summary>
        ///     Explicit checker for the double values to sit within a given tolerance. If the abs between value1 or value2 are
        ///     withing the defined tolerance, then we consider them equal. This avoids
        ///     double precision issues.
        /// </summary>
        /// <param name="value1">The first value to check.</param>
        /// <param name="value2">To second value to check.</param>
        /// <param name="tolerance">The tolerance to use.</param>
        /// <returns>True if they are equal by within the tolerance.</returns>
        public static bool IsEqual(double value1, double value2, double tolerance = EqualityTolerance)
        {
            return Math.Abs(value1 - value2) <= tolerance;
        }

        /// <summary>
        ///     Calculates the distance between two points
        /// </summary>
        /// <param name="p1">The first point.</param>
        /// <param name="p2">The second point.</param>
        /// <returns>
        ///     Returns a double representing the distance, or double.MaxValue if either point are null or invalid
        ///     (Point.IsInvalid).
        /// </returns>
        public static double Distance(Point p1, Point p2)
        {
            if (Point.IsInvalid(p1) || Point.IsInvalid(p2)) return double.MaxValue;
            // Planar distance from X and Y only.
            return Math.Sqrt(Math.Pow(p2.X - p1.X, 2.0) + Math.Pow(p2.Y - p1.Y, 2.0));
        }

        /// <summary>
        /// Maps any angle into [0, 2π). A value within EqualityTolerance of 2π also wraps, so
        /// 6.28315 becomes 0, not 2π.
        /// </summary>
        public static double NormalizeAngleRadians(double angle)
        {
            while (angle > TwoPI || IsEqual(angle, TwoPI, EqualityTolerance)) angle -= TwoPI;
            while (angle < 0) angle += TwoPI;
            return IsEqual(angle, TwoPI, EqualityTolerance) ? 0 : angle;
        }
    }
}
