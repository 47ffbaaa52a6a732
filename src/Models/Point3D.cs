namespace SoldeVel.Models
{
    /// <summary>
    /// A Point with a height, as Device.Create3DPoint builds it from a measurement.
    /// </summary>
    public class Point3D : Point
    {
        public Point3D(double x, double y, double z) : base(x, y)
        {
            Z = z;
        }

        /// <summary>
        ///     Z coord of the point.
        /// </summary>
        public double Z { get; set; }

        public override string ToString()
        {
            return $"({X:F7},{Y:F7},{Z:F7})";
        }
    }
}
