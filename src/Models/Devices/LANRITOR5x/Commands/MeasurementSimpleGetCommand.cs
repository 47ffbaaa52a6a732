/*
 * Requests a simple measurement and turns the reply into raw and derived values. ParseResponse
 * validates the packet, reads the fields by offset and computes pitch and roll from the gyro
 * readings. It then asks the device to convert distance and encoder ticks and to build a 3D point,
 * and sets the failure flags and error text. ToMeasurement copies the result into a Measurement.
 */
using SoldeVel.Models.LANRITOR5x;
using System;

namespace SoldeVel.Models.Devices.LANRITOR5x.Commands
{
    public class MeasurementSimpleGetCommand : MeasurementSimpleCommand
    {
        public override CommandTypes Id => CommandTypes.GetSimpleMeasurement;
        public override string Name => "Measurement";

        public override byte[] BuildRequest()
        {
            return BuildBasicRequest((byte)Id);
        }


        /// <summary>
        /// True only means the packet passed the size and CRC checks; a failed measurement shows in
        /// HasFailedMeasurement and LastError. The device must be non-null, because the conversions
        /// below call it directly.
        /// </summary>
        public override bool ParseResponse(byte[] packet, IDevice device)
        {
            if (!IsPacketValid(packet, PacketSize, device))
            {
                return false;
            }

            // The reply layout has no session field, so SessionId is reset to 0.
            SessionId = 0;
            ErrorCode       = BitConverter.ToUInt32(Helpers.ReverseEndianness(Helpers.GetRange(packet, ErrorCodeOffset, 4)), 0);            
            EncoderX        = BitConverter.ToInt32(Helpers.ReverseEndianness(Helpers.GetRange(packet, EncoderXOffset, 4)), 0);
            EncoderY        = BitConverter.ToInt32(Helpers.ReverseEndianness(Helpers.GetRange(packet, EncoderYOffset, 4)), 0);
            LaserDistance   = BitConverter.ToUInt32(Helpers.ReverseEndianness(Helpers.GetRange(packet, LaserDistanceOffset, 4)), 0 );
            GyroX           = BitConverter.ToInt16(Helpers.ReverseEndianness(Helpers.GetRange(packet, GyroXOffset, 2)), 0);
            GyroY           = BitConverter.ToInt16(Helpers.ReverseEndianness(Helpers.GetRange(packet, GyroYOffset, 2)), 0);
            GyroZ           = BitConverter.ToInt16(Helpers.ReverseEndianness(Helpers.GetRange(packet, GyroZOffset, 2)), 0);

            // Only the X and Z gyro axes feed pitch and roll.
            var pitchAndRoll = Helpers.CalculatePitchAndRoll(GyroX, GyroZ);
            Pitch = pitchAndRoll.Item1; 
            Roll = pitchAndRoll.Item2;

            // Only a byte value of exactly 1 counts as moved; a short packet or any other value
            // gives false.
            HasLaserMoved   = ((packet.Length > HasLaserMovedOffset) && packet[HasLaserMovedOffset] == 1);
            // The BCI byte is read only when the packet holds it. Otherwise it is 0.
            BciError        = (packet.Length > BciErrorOffset) ? packet[BciErrorOffset] : 0;

            DistanceCm = device.ConvertLaserDistanceToCmWithOffset(LaserDistance);
            AzimuthInRadians = device.ConvertTicksToRadians(EncoderX, shouldApplyHorizontalLevel:false);

            // The horizontal level is applied to the vertical encoder only, not to azimuth.
            AltitudeInRadians = device.ConvertTicksToRadians(EncoderY, shouldApplyHorizontalLevel: true);
            Point3D = device?.Create3DPoint(AzimuthInRadians, AltitudeInRadians, DistanceCm);

            // For example, X=0, Y=0 with distance 500 is a zero measurement, and so is X=120, Y=40
            // with distance 0. X=0, Y=40 with distance 500 is not.
            HasZeroMeasurement = (EncoderX == 0 && EncoderY == 0) || LaserDistance == 0;
            HasFailedMeasurement = (ErrorCode != 0) || (BciError != 0) || HasZeroMeasurement || (Point3D == null);

            FailedMeasurementDescription = device?.GetFailedMeasurementError(ErrorCode) ?? string.Empty;
            LastError = FailedMeasurementDescription;

            // LastError is replaced here, while FailedMeasurementDescription keeps the device's
            // text for ToMeasurement.
            if (HasZeroMeasurement)
            {
                LastError = "Has Zero Measurement";
            }
            return true;
        }

        /// <summary>
        /// Distance and both angles are narrowed to float. Error takes
        /// FailedMeasurementDescription, so the zero-measurement text stays only in LastError.
        /// </summary>
        public Measurement ToMeasurement()
        {
            Measurement measure = new Measurement()
            {
                SessionId = SessionId,
                DistanceCm = (float)DistanceCm,
                GyroX = GyroX,
                GyroY = GyroY,
                GyroZ = GyroZ,
                EncoderX = EncoderX,
                EncoderY = EncoderY,
                Pitch = Pitch,
                Roll = Roll,
                HasLaserMoved = HasLaserMoved,
                AzimuthRadians = (float)AzimuthInRadians,
                AltitudeRadians = (float)AltitudeInRadians,
                Point3D = this.Point3D,
                RequestResponseTimeMs = RequestResponseTimeMs,
                Error = FailedMeasurementDescription,
                ErrorCode = ErrorCode,
                HasFailedMeasurement = HasFailedMeasurement,
                BciError = BciError
            };

            return measure;
        }
    }
}
