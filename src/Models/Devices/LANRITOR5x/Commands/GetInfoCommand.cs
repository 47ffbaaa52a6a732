/*
 * Requests and decodes the device identity reply: versions, serial numbers, model and battery
 * count. BuildRequest sends only the GetInfo id. ParseResponse validates size and CRC through the
 * base class, then slices fixed offsets of the packet into byte and string properties. The copy
 * constructor and PropertiesToKeyValueList let a parsed result be duplicated and shown as
 * name/value pairs, and the static helpers convert a version between "major.minor.patch" text and
 * three bytes.
 */
using SoldeVel.Models.LANRITOR5x;
using System;
using System.Collections.Generic;


namespace SoldeVel.Models.Devices.LANRITOR5x.Commands
{
    public class GetInfoCommand : DeviceCommand
    {
        public GetInfoCommand() { }

        /// <summary>
        /// Copies every parsed field. The two version arrays are assigned by reference, so the copy
        /// and the source share the same byte arrays.
        /// </summary>
        public GetInfoCommand(GetInfoCommand cmd)
        {
            HardwareVersion = cmd.HardwareVersion;
            FirmwareVersion = cmd.FirmwareVersion;
            HardwareVersionString = cmd.HardwareVersionString;
            FirmwareVersionString = cmd.FirmwareVersionString;
            Serial = cmd.Serial;
            Model = cmd.Model;
            ManufacturerSerial = cmd.ManufacturerSerial;
            EncoderXSerial = cmd.EncoderXSerial;
            EncoderYSerial = cmd.EncoderYSerial;
            BatteryCount = cmd.BatteryCount;
            RequestResponseTimeMs = cmd.RequestResponseTimeMs;
        }


        /// <summary>
        /// Field layout: the versions take 3 bytes each (4..6 and 7..9), the serial 16 (10..25),
        /// the model 8 (26..33), the manufacturer serial 9 (34..42) and each encoder serial 16
        /// (43..58 and 59..74). The battery count is the single byte at 75.
        /// </summary>
        protected const int HardwareVersionOffset = 4;
        protected const int FirmwareVersionOffset = 7;
        protected const int LanritorSerialOffset = 10;
        protected const int LanritorModelOffset = 26;
        protected const int ManufacturerSerialOffset = 34;
        protected const int EncoderXSerialOffset = 43;
        protected const int EncoderYSerialOffset = 59;
        protected const int BatteryCountOffset = 75;

        /// <summary>
        /// 76 covers offsets 0..75, so the battery byte at 75 is the last byte ParseResponse reads.
        /// </summary>
        protected const int PacketSize = 76;    // status field packet size
        protected const int PayloadSize = 72;   // status field packetsize without preamble or crc

        public byte[] HardwareVersion { get; set; }
        public byte[] FirmwareVersion { get; set; }
        public string HardwareVersionString { get; set; }
        public string FirmwareVersionString { get; set; }
        public string Serial { get; set; }
        public string Model { get; set; }
        public string ManufacturerSerial { get; set; }
        public string EncoderXSerial { get; set; }
        public string EncoderYSerial { get; set; }
        public byte BatteryCount { get; set; }

        public override CommandTypes Id => CommandTypes.GetInfo;

        public override string Name => "GetInfo";

        public override byte[] BuildRequest()
        {
            return BuildBasicRequest((byte)Id);
        }

        public override bool ParseResponse(byte[] packet, IDevice device)
        {
            if (!IsPacketValid(packet, PacketSize, device))
            {
                return false;
            }

            HardwareVersion = Helpers.CopyBytes(packet, HardwareVersionOffset, 3);
            HardwareVersionString = ConvertMajorMinorPatchToString(HardwareVersion);

            FirmwareVersion = Helpers.CopyBytes(packet, FirmwareVersionOffset, 3);
            FirmwareVersionString = ConvertMajorMinorPatchToString(FirmwareVersion);

            // A zero first byte marks an unset serial, which shows "NOT SET!" instead of the
            // decoded 16 padded bytes.
            Serial = packet[LanritorSerialOffset] == 0 ? "NOT SET!" : Helpers.PaddedBytesToString(packet, LanritorSerialOffset, 16);
            Model = Helpers.PaddedBytesToString(packet, LanritorModelOffset, 8);
            ManufacturerSerial = Helpers.PaddedBytesToString(packet, ManufacturerSerialOffset, 9);
            EncoderXSerial = Helpers.PaddedBytesToString(packet, EncoderXSerialOffset, 16);
            EncoderYSerial = Helpers.PaddedBytesToString(packet, EncoderYSerialOffset, 16);
            BatteryCount = packet[BatteryCountOffset];

            return true;

        }

        public override List<Tuple<string, string>> PropertiesToKeyValueList()
        {
            var list = new List<Tuple<string, string>>
            {
                { new Tuple<string,string>("HardwareVersion", $"{HardwareVersionString}") },
                { new Tuple<string,string>("FirmwareVersion", $"{FirmwareVersionString}") },
                { new Tuple<string,string>("Serial", $"{Serial}") },
                { new Tuple<string,string>("Model", $"{Model}") },
                { new Tuple<string,string>("ManufacturerSerial", $"{ManufacturerSerial}") },
                { new Tuple<string,string>("EncoderXSerial", $"{EncoderXSerial}") },
                { new Tuple<string,string>("EncoderYSerial", $"{EncoderYSerial}") },
                { new Tuple<string,string>("BatteryCount", $"{BatteryCount}") }
            };

            return list;
        }

        /// <summary>
        /// Splits on '.' and converts the first three parts, so "1.4.12" gives {1, 4, 12}. Extra
        /// parts are ignored. Fewer than three parts throw IndexOutOfRangeException, and a part
        /// above 255 makes Convert.ToByte throw OverflowException.
        /// </summary>
        public static byte[] ConvertMajorMinorPatchToBytes(string version)
        {
            string[] splitVersion = version.Split('.');

            byte major = Convert.ToByte(splitVersion[0]);
            byte minor = Convert.ToByte(splitVersion[1]);
            byte patch = Convert.ToByte(splitVersion[2]);

            return new byte[] { major, minor, patch };
        }

        /// <summary>
        /// Reverses the conversion above using the first three bytes, so {2, 0, 7} gives "2.0.7".
        /// An array shorter than three throws.
        /// </summary>
        public static string ConvertMajorMinorPatchToString(byte[] bytes)
        {
            return $"{bytes[0]}.{bytes[1]}.{bytes[2]}";
        }
    }
}
