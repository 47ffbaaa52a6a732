using System;
using System.Linq;
using System.Numerics;

namespace SoldeVel.Models
{
    /// <summary>
    /// A mutable 2D point. Equality and ordering use a tolerance, so two nearby points can compare
    /// equal.
    /// </summary>
    public class Point
    {
        public Point()
        {
        }

        public Point(Point point)
        {
            X = point.X;
            Y = point.Y;
        }

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public Point(Vector2 vector)
        {
            X = vector.X;
            Y = vector.Y;
        }

        /// <summary>
        ///     A Zero Origin Point
        /// </summary>
        public static Point ZERO_ORIGIN => new(0, 0);

        public object Clone()
        {
            return Clone(this);
        }

        /// <summary>
        /// Orders by X and then by Y, with each axis compared within EqualityTolerance. Throws if
        /// obj is not a Point.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is Point point)) throw new ArgumentException();

            if (Geometry.IsEqual(X, point.X))
            {
                if (Geometry.IsEqual(Y, point.Y))
                {
                    return 0;
                }

                return Y < point.Y ? -1 : 1;
            }

            return X < point.X ? -1 : 1;
        }

        /// <summary>
        ///     X coord of the point.
        /// </summary>
        public double X { get; set; }
        /// <summary>
        ///     Y coord of the point.
        /// </summary>
        public double Y { get; set; }
        /// <summary>
        ///     Returns a new Vector2 (float) of this points x/y coords.
        /// </summary>
        public Vector2 Vector => new((float)X, (float)Y);
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Compares within EqualityTolerance, so the result can differ from the exact comparison
        /// that GetHashCode relies on.
        /// </summary>
        public bool Equals(Point point)
        {
            return point != null && Geometry.IsEqual(X, point.X) && Geometry.IsEqual(Y, point.Y);
        }

        public bool Equals(Point point, double tolerance)
        {
            return point != null && Geometry.IsEqual(X, point.X, tolerance) &&
                   Geometry.IsEqual(Y, point.Y, tolerance);
        }

        /// <summary>
        ///     Rotates this point about a center (origin) point an angle.
        /// </summary>
        /// <param name="origin">The point to rotate around. In the case of a shape, this is likely the shape center.</param>
        /// <param name="angleRadians">The angle to rotate self, in radians.</param>
        public void Rotate(Point origin, double angleRadians)
        {
            // Standard 2D rotation about origin: positive angles turn counterclockwise when Y
            // points up.
            var cos = Math.Cos(angleRadians);
            var sin = Math.Sin(angleRadians);

            var newX = cos * (X - origin.X) - sin * (Y - origin.Y) + origin.X;
            var newY = sin * (X - origin.X) + cos * (Y - origin.Y) + origin.Y;

            X = newX;
            Y = newY;
        }

        /// <summary>
        ///     Flips the horizontal, or X coordinate, of self.
        /// </summary>
        public void Mirror()
        {
            X = -X;
        }

        /// <summary>
        ///     Flips the vertical, or Y coordinate, of self.
        /// </summary>
        public void FlipVertical()
        {
            Y = -Y;
        }


        /// <summary>
        /// Prints seven decimal places so that small differences still show.
        /// </summary>
        public override string ToString()
        {
            return $"({X:F7},{Y:F7})";
        }

        /// <summary>
        ///     Calculates the angle of a point to self, in radians.
        /// </summary>
        /// <param name="point">The destionation point.</param>
        /// <returns>THe angle in radians between self and the destination point.</returns>
        public double RadiansTo(Point point)
        {
            // Returns an angle in (-π, π], not normalized to [0, 2π).
            return Math.Atan2(point.Y - Y, point.X - X);
        }

        /// <summary>
        ///     Checks if self is close to another point. Close is defined by default as Geometry.PointDistanceEqualityTolerance.
        /// </summary>
        /// <param name="point">The other point to check.</param>
        /// <param name="tolerance">The tolerance used to check if two points are "Close"</param>
        public bool CloseTo(Point point, double tolerance = Geometry.PointDistanceEqualityTolerance)
        {
            // Returns false when either point is null or has a NaN coordinate, because Distance
            // then returns double.MaxValue.
            return point != null && Geometry.Distance(this, point) <= tolerance;
        }

        /// <summary>
        ///     Rotates self about the origin by an angle.
        /// </summary>
        /// <param name="angleRadians">The angle to rotate self.</param>
        public void Rotate(double angleRadians)
        {
            Rotate(ZERO_ORIGIN, angleRadians);
        }


        /// <summary>
        ///     Clones the provided point, and returns null if the point is null.
        /// </summary>
        /// <param name="point">The point to clone.</param>
        /// <returns>A clone of the provided point, or null.</returns>
        public static Point Clone(Point point)
        {
            if (point != null) return new Point(point);

            return null;
        }

        /// <summary>
        ///     Confirms that a point has valid coordinates.
        /// </summary>
        public static bool IsValid(Point point)
        {
            return point != null && !double.IsNaN(point.X) && !double.IsNaN(point.Y);
        }

        public static bool IsInvalid(Point point)
        {
            return !IsValid(point);
        }

        public void Offset(Point point)
        {
            if (point != null) Offset(point.X, point.Y);
        }

        public void Offset(double dx, double dy)
        {
            X += dx;
            Y += dy;
        }

        /// <summary>
        /// True when either coordinate is within 0.5 of zero, so the point lies near an axis, not
        /// only at the origin.
        /// </summary>
        public static bool HasZeroZero(Point point)
        {
            return IsValid(point) && (Math.Abs(point.X) <= 0.5 || Math.Abs(point.Y) <= 0.5);
        }

        public double Distance(Point b)
        {
            return Geometry.Distance(this, b);
        }

        public static Point operator -(Point a, Point b)
        {
            return new Point(a.X - b.X, a.Y - b.Y);
        }

        /// <summary>
        /// Two invalid points (null or NaN) count as equal, and an invalid and a valid point never
        /// do.
        /// </summary>
        public static bool PointsAreEqual(Point a, Point b)
        {
            // If the first one is valid, we can use the points Equals method
            if (IsValid(a)) return a.Equals(b);

            // if the first is invalid, but the second is valid, we can consider these not equal(only 1 is invalid). 
            if (IsValid(b)) return false;

            // Both a and b are invalid points, we consider this equal.
            return true;
        }


        /// <summary>
        /// Changes this point in place and returns the same instance so calls can be chained.
        /// </summary>
        public Point Round(int places = 5)
        {
            X = Math.Round(X, places);
            Y = Math.Round(Y, places);
            return this;
        }


        public void Scale(double scaleValue)
        {
            X *= scaleValue;
            Y *= scaleValue;
        }

        /// <summary>
        /// Hashes the exact coordinates, so points that Equals treats as equal within tolerance can
        /// still hash differently.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = 17;
            hash = hash * 23 + X.GetHashCode();
            hash = hash * 23 + Y.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Throws on an empty list.
        /// </summary>
        public static Point Average(System.Collections.Generic.List<Point> points)
        {
            return new Point(points.Average(x => x.X), points.Average(y => y.Y));
        }
    }
}
