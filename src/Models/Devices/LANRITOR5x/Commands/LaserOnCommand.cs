/*
 * Turns the device laser on and decodes the status reply. The request carries only the LaserOn id.
 * After the size and CRC checks, the reply yields a 32-bit error code and an optional BCI byte,
 * and the device turns the error code into LastError text. HasFailed reports either value being
 * nonzero.
 */
using SoldeVel.Models.LANRITOR5x;
using System;
using System.Collections.Generic;

namespace SoldeVel.Models.Devices.LANRITOR5x.Commands
{
    public class LaserOnCommand : DeviceCommand
    {
        const int ErrorCodeOffset = 4;
        const int BciErrorOffset = 8;   
        /// <summary>
        /// The 5-byte payload is the 4-byte error code at offsets 4..7 plus the BCI byte at 8.
        /// </summary>
        const int PacketSize = CommandConstants.PacketHeaderSize + PayloadSize; // status field packet size
        protected const int PayloadSize = 5; // status field packetsize without preamble or crc


        public LaserOnCommand() { }
        public LaserOnCommand(LaserOnCommand cmd)
        {
            ErrorCode = cmd.ErrorCode;
            BciError = cmd.BciError;
            RequestResponseTimeMs = cmd.RequestResponseTimeMs;
            LastError = cmd.LastError;
        }

        public override CommandTypes Id => CommandTypes.LaserOn;
        public override string Name => "LaserOn";
        public uint ErrorCode { get; set; }
        public int BciError { get; set; }   
        
        public override bool HasFailed => (BciError != 0) || (ErrorCode != 0);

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

            // The error code is the four bytes at offsets 4..7, put through
            // Helpers.ReverseEndianness before BitConverter reads them as an unsigned 32-bit
            // value.
            ErrorCode = BitConverter.ToUInt32(Helpers.ReverseEndianness(Helpers.GetRange(packet, ErrorCodeOffset, 4)), 0);
            // The BCI byte is read only when the packet holds it. Otherwise it is treated as 0.
            BciError = (packet.Length > BciErrorOffset) ? packet[BciErrorOffset] : 0;   

            // With no device, LastError becomes empty, yet a nonzero code still makes HasFailed
            // true.
            LastError = device?.GetFailedMeasurementError(ErrorCode) ?? string.Empty;
            
            return true;
        }

        public override List<Tuple<string, string>> PropertiesToKeyValueList()
        {
            var list = new List<Tuple<string, string>>
            {
                { new Tuple<string,string>("ErrorCode", $"{ErrorCode}") },
                { new Tuple<string,string>("BciError", $"{BciError}") },
                { new Tuple<string,string>("LastError", $"{LastError}") },
            };

            return list;
        }
    }
}
