/*
 * Holds a device's calibration values (encoder, laser and gyro offsets) as a command object that
 * can be copied and listed as name/value pairs for display. It reads no packet itself, so the
 * values are set from outside through the properties.
 */
using System;
using System.Collections.Generic;

namespace SoldeVel.Models.Devices.LANRITOR5x.Commands
{
    public class CalibrationCommand : DeviceCommand
    {
        public CalibrationCommand() { }

        /// <summary>
        /// Copies the six calibration values and the timing; LastError and PacketDetails keep their
        /// defaults.
        /// </summary>
        public CalibrationCommand(CalibrationCommand cmd)
        {
            EncoderYOffsetFromPulse = cmd.EncoderYOffsetFromPulse;  
            GyroXCalibration = cmd.GyroXCalibration;
            GryoYCalibration = cmd.GryoYCalibration;
            GryoZCalibration = cmd.GryoZCalibration;
            EncoderOffsetLocation = cmd.EncoderOffsetLocation;
            LaserOffsetLocation = cmd.LaserOffsetLocation;
            RequestResponseTimeMs = cmd.RequestResponseTimeMs;
        }

        public override string Name => "GetCalibration";
        public int EncoderYOffsetFromPulse { get; set; }
        public short EncoderOffsetLocation { get; set; }
        public short LaserOffsetLocation { get; set; }
        public short GyroXCalibration { get; set; }
        public short GryoYCalibration { get; set; }
        public short GryoZCalibration { get; set; }

        /// <summary>
        /// Only the Y encoder offset is checked. Any nonzero value, positive or negative, counts as
        /// valid, and 0 means the calibration is treated as unset whatever the other fields hold.
        /// </summary>
        public bool IsCalibrationValid()
        {
            return EncoderYOffsetFromPulse != 0;
        }

        /// <summary>
        /// Keys match the property names, including the Gryo spelling, in a fixed order.
        /// </summary>
        public override List<Tuple<string, string>> PropertiesToKeyValueList()
        {
            var list = new List<Tuple<string, string>>
            {
                { new Tuple<string,string>("EncoderYOffsetFromPulse", $"{EncoderYOffsetFromPulse}") },
                { new Tuple<string,string>("EncoderOffsetLocation", $"{EncoderOffsetLocation}") },
                { new Tuple<string,string>("LaserOffsetLocation", $"{LaserOffsetLocation}") },
                { new Tuple<string,string>("GyroXCalibration", $"{GyroXCalibration}") },
                { new Tuple<string,string>("GryoYCalibration", $"{GryoYCalibration}") },
                { new Tuple<string,string>("GryoZCalibration", $"{GryoZCalibration}") },
            };

            return list;
        }

    }
}
