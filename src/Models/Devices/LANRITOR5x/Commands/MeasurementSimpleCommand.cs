/*
 * Holds the result of a simple measurement. This covers raw readings from the packet (error code,
 * encoder counts, laser distance, gyro axes, laser-moved flag, BCI byte) and values derived from
 * them (distance in cm, angles in radians, pitch, roll, 3D point and failure flags). It builds and
 * parses nothing itself. The offset constants describe the reply layout that
 * MeasurementSimpleGetCommand reads when it fills the properties. The copy constructor, Overview
 * and PropertiesToKeyValueList duplicate and display a result.
 */
using SoldeVel.Models.LANRITOR5x;
using System;
using System.Collections.Generic;

namespace SoldeVel.Models.Devices.LANRITOR5x.Commands
{
    public class MeasurementSimpleCommand : DeviceCommand
    {
        public MeasurementSimpleCommand() { }

        /// <summary>
        /// Copies each field, including LastError and the timing; Point3D is assigned as is, not
        /// rebuilt.
        /// </summary>
        public MeasurementSimpleCommand(MeasurementSimpleCommand cmd)
        {
            SessionId = cmd.SessionId;
            ErrorCode = cmd.ErrorCode;
            EncoderX = cmd.EncoderX;
            EncoderY = cmd.EncoderY;
            LaserDistance = cmd.LaserDistance;
            DistanceCm = cmd.DistanceCm;
            GyroX = cmd.GyroX;
            GyroY = cmd.GyroY;
            GyroZ = cmd.GyroZ;
            Pitch = cmd.Pitch;
            Roll = cmd.Roll;
            HasLaserMoved = cmd.HasLaserMoved;
            BciError = cmd.BciError;
            AzimuthInRadians = cmd.AzimuthInRadians;
            AltitudeInRadians = cmd.AltitudeInRadians;
            Point3D = cmd.Point3D;
            FailedMeasurementDescription = cmd.FailedMeasurementDescription;
            HasZeroMeasurement = cmd.HasZeroMeasurement;
            HasFailedMeasurement = cmd.HasFailedMeasurement;
            RequestResponseTimeMs = cmd.RequestResponseTimeMs;
            LastError = cmd.LastError;
        }
        /// <summary>
        /// Reply layout: the error code is at 4..7, encoder X at 8..11, encoder Y at 12..15 and
        /// laser distance at 16..19, each as a 4-byte value. The three gyro axes are 2-byte values
        /// at 20..25, followed by one byte for laser moved (26) and one for BCI (27).
        /// </summary>
        protected const int ErrorCodeOffset = 4;
        protected const int EncoderXOffset = 8;
        protected const int EncoderYOffset = 12;
        protected const int LaserDistanceOffset = 16;
        protected const int GyroXOffset = 20;
        protected const int GyroYOffset = 22;
        protected const int GyroZOffset = 24;
        protected const int HasLaserMovedOffset = 26;
        protected const int BciErrorOffset = 27;

        protected const int PacketSize = CommandConstants.PacketHeaderSize + PayloadSize;   // status field packet size
        /// <summary>
        /// Offsets 4 through 27 span 24 bytes, which is this payload size.
        /// </summary>
        protected const int PayloadSize = 24;       // status field packetsize without preamble or crc

        public override string Name => "MeasurementSimple";
        public uint SessionId { get; set; } = 0;
        public uint ErrorCode { get; set; } = 0;
        public int EncoderX { get; set; } = 0;
        public int EncoderY { get; set; } = 0;
        public uint LaserDistance { get; set; } = 0;
        public short GyroX { get; set; } = 0;
        public short GyroY { get; set; } = 0;
        public short GyroZ { get; set; } = 0;
        public int BciError { get; set; } = 0;
        public bool HasLaserMoved { get; set; } = false;
        public Point3D Point3D { get; set; } = null;
        public double AzimuthInRadians { get; set; } = 0.0;
        public double AltitudeInRadians { get; set; } = 0.0;
        public double DistanceCm { get; set; } = 0.0;
        public bool HasFailedMeasurement { get; set; } = false;
        public bool HasZeroMeasurement { get; set; } = false;
        public string FailedMeasurementDescription { get; set; } = null;

        public double Pitch { get; set; } = 0;
        public double Roll { get; set; } = 0;

        /// <summary>
        /// Looks only at the two raw error values. HasFailedMeasurement, set during parsing, is the
        /// broader flag that also counts zero readings and a missing point.
        /// </summary>
        public override bool HasFailed => (BciError != 0) || (ErrorCode != 0);

        /// <summary>
        /// One-line summary, for example "x:1200 y:-35 d:152.4 hm:False bciError:0 (18ms)".
        /// </summary>
        public string Overview => $"x:{EncoderX} y:{EncoderY} d:{DistanceCm} hm:{HasLaserMoved} bciError:{BciError} ({RequestResponseTimeMs}ms)";

        /// <summary>
        /// The angle entries pass the radian values through Geometry.RadiansToDegrees, and a null
        /// Point3D prints as an empty value.
        /// </summary>
        public override List<Tuple<string, string>> PropertiesToKeyValueList()
        {
            var list = new List<Tuple<string, string>>
            {
                { new Tuple<string,string>("ErrorCode", $"{ErrorCode}") },
                { new Tuple<string,string>("BciError", $"{BciError}") },
                { new Tuple<string,string>("EncoderX", $"{EncoderX}") },
                { new Tuple<string,string>("EncoderY", $"{EncoderY}") },
                { new Tuple<string,string>("EncoderXDeg", $"{Geometry.RadiansToDegrees(AzimuthInRadians)}") },
                { new Tuple<string,string>("EncoderYDeg", $"{Geometry.RadiansToDegrees(AltitudeInRadians)}") },
                { new Tuple<string,string>("LaserDistance", $"{LaserDistance}") },
                { new Tuple<string,string>("DistanceCm", $"{DistanceCm}") },
                { new Tuple<string,string>("Point3D", $"{Point3D}") },
                { new Tuple<string,string>("SessionId", $"{SessionId}") },
                { new Tuple<string,string>("GyroX", $"{GyroX}") },
                { new Tuple<string,string>("GyroY", $"{GyroY}") },
                { new Tuple<string,string>("GyroZ", $"{GyroZ}") },
                { new Tuple<string,string>("Pitch", $"{Pitch}") },
                { new Tuple<string,string>("Roll", $"{Roll}") },
                { new Tuple<string,string>("HasLaserMoved", $"{HasLaserMoved}") },
            };

            return list;
        }

    }
}
