/*
 * Holds one reading's raw encoder, laser, gyro and battery values, along with derived angles,
 * points and error state. Device passes a measurement on only when it has neither flag set.
 */
namespace SoldeVel.Models.Devices.LANRITOR5x
{
    public class Measurement
    {
        public uint SessionId { get; set; }
        public Point3D Point3D { get; set; }
        public Point Point2D { get; set; }
        public float AzimuthRadians { get; set; }
        public int EncoderX { get; set; }
        public float AltitudeRadians { get; set; }
        public int EncoderY { get; set; }
        public float DistanceCm { get; set; }
        public short GyroX { get; set; }
        public short GyroY { get; set; }
        public short GyroZ { get; set; }
        public double Pitch { get; set; }
        public double Roll { get; set; }

        public uint BatteryVoltage { get; set; }
        /// <summary>
        /// -1 marks an unknown level until one is set.
        /// </summary>
        public int BatteryLevel { get; set; } = -1;

        public float LaserTemperatureCelsius { get; set; }
        public uint ErrorCode { get; set; }
        public string Error { get; set; } = string.Empty;

        public bool HasLaserMoved { get; set; }
        public bool HasFailedMeasurement { get; set; }
        /// <summary>
        /// True only when the error code is 0 and neither flag is set.
        /// </summary>
        public bool IsValid => ErrorCode == 0 && !HasLaserMoved && !HasFailedMeasurement;

        public double RequestResponseTimeMs { get; set; }

        public int BciError { get; set; }

        /// <summary>
        /// One-line summary of encoders, distance, move flag, voltage and response time.
        /// </summary>
        public string Overview =>
            $"x:{EncoderX} y:{EncoderY} d:{DistanceCm} hm:{HasLaserMoved} mv:{BatteryVoltage} ({RequestResponseTimeMs}ms)";
    }
}
