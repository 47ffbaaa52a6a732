/*
 * Base for every device command. Subclasses override BuildRequest and ParseResponse and use the
 * protected helpers to encode a request from a command id and to check a reply's size and CRC
 * before reading fields. The defaults are Name "Unknown", Id Unknown, a null request, a false
 * parse, HasFailed false and an empty property list.
 */
using SoldeVel.Models.LANRITOR5x;
using System;
using System.Collections.Generic;


namespace SoldeVel.Models.Devices.LANRITOR5x.Commands
{
    public class DeviceCommand : IDeviceCommand
    {
        public double RequestResponseTimeMs { get; set; }
        
        public virtual string Name => "Unknown";        
        public virtual CommandTypes Id => CommandTypes.Unknown; 
        public string LastError { get; set; } = string.Empty;
        public string PacketDetails {  get; set; } = string.Empty;

        public virtual bool HasFailed => false;

        public virtual bool ParseResponse(byte[] packet, IDevice device)
        {
            return false;
        }

        protected bool ParseAckResponse(byte commandId, byte[] packet, IDevice device)
        {
            return DecodeAckCommandResponse(this, commandId, packet, device);
        }

        public virtual byte[] BuildRequest()
        {
            return null;
        }

        protected byte[] BuildBasicRequest(byte commandId)
        {
            return Helpers.EncodeCommandRequest(this, commandId);
        }        

        /// <summary>
        /// Size is checked before CRC, so a packet of the wrong length is rejected without reading
        /// its checksum.
        /// </summary>
        protected bool IsPacketValid(byte[] packetData, int payloadSize, IDevice device)
        {
            if (!Helpers.PayloadSizeMatch(this, packetData, payloadSize))
            {
                return false;
            }

            if (!Helpers.HasValidCrc(this, packetData))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// An acknowledgement passes only when it is valid as a 4-byte payload and bytes 0..3 are
        /// exactly the command id, 1, 0 and 0. For example, with LaserOn (0x04) the bytes 04 01 00
        /// 00 succeed and 04 01 05 00 fail.
        /// </summary>
        public bool DecodeAckCommandResponse(IDeviceCommand cmd, byte commandId, byte[] packet, IDevice device)
        {
            int payloadSize = 4; // 1 for command id, 1 for response, 1 for error, 1 for bci error;

            if (!IsPacketValid(packet, payloadSize, device))
            {
                return false;
            }

            if (packet[0] != commandId || packet[1] != 1 || packet[2] != 0 || packet[3] != 0) // success bci error
            {
                return false;
            }

            return true;
        }

        public virtual List<Tuple<string, string>> PropertiesToKeyValueList()
        {
            return new List<Tuple<string, string>>();
        }
    }
}
