using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SoldeVel.Models.Devices.LANRITOR5x.Commands;
using SoldeVel.Models.LANRITOR5x;

namespace SoldeVel.Models
{
    public static class Helpers
    {
        /// <summary>
        /// Checks the size first and then the checksum.
        /// </summary>
        public static bool IsPacketValid(IDeviceCommand cmd, byte[] packetData, int payloadSize)
        {
            return PayloadSizeMatch(cmd, packetData, payloadSize) && HasValidCrc(cmd, packetData);
        }

        /// <summary>
        /// Calculates a valid CRC for a provided byte array. 
        /// </summary>
        /// <param name="payloadData">The byte array to calulate.</param>
        /// <returns>The calculated CRC.</returns>
        public static byte CalculateCrcForPayload(byte[] payloadData)
        {
            // The CRC is the byte sum of the payload, wrapping modulo 256. For example, 200 + 100
            // gives 44.
            return payloadData.Aggregate<byte, byte>(0, (current, t) => (byte)(current + t));
        }

        /// <summary>
        /// Confirms that the packet is the valid size. 
        /// </summary>
        /// <param name="cmd">The device command to request.</param>
        /// <param name="packetData">The bytes of the packet to verify.</param>
        /// <param name="packetSize">The expected size, as defined by the caller.</param>
        public static bool PayloadSizeMatch(IDeviceCommand cmd, byte[] packetData, int packetSize)
        {
            if (packetData.Length != packetSize)
            {
                return false;
            }
            var payloadSizeFromData = packetData[CommandConstants.PacketPayloadSizeOffset];
            var actualPayloadSize = packetSize - CommandConstants.PacketHeaderSize;

            return actualPayloadSize == payloadSizeFromData;
        }

        /// <summary>
        /// Verifies that the packet contains valid CRC, according to the packets header and required CRC for the send command.      
        /// </summary>
        /// <param name="cmd">The device command to request.</param>
        /// <param name="packetData">The packet to validate.</param>
        /// <returns>True if valid, false otherwise.</returns>
        public static bool HasValidCrc(IDeviceCommand cmd, byte[] packetData)
        {
            // Throws if the packet is shorter than the header.
            var expectedCrc = packetData[CommandConstants.PacketPayloadCrcOffset];
            byte actualCrc = 0;
            for (var i = CommandConstants.PacketHeaderSize; i < packetData.Length; i++)
            {
                actualCrc += packetData[i];
            }

            return expectedCrc == actualCrc;
        }

        /// <summary>
        /// Encodes the provided command by setting the correct data packates (this command has no payload). 
        /// </summary>
        /// <param name="cmd">The device command to request.</param>
        /// <param name="commandId">The command id from the LANRITOR5x message set.</param>
        public static byte[] EncodeCommandRequest(IDeviceCommand cmd, byte commandId)
        {
            var packetData = BuildPacketHeader(commandId, new byte[0]);

            // A request with no payload is exactly 4 bytes, so the size byte and CRC byte are both
            // 0.
            if (!IsPacketValid(cmd, packetData, CommandConstants.PacketHeaderSize)) return null;

            return packetData;
        }

        /// <summary>
        /// Generates the 4 byte LANRITOR command header using the required payload and checksum.
        /// </summary>
        /// <param name="commandId">the numerical id of the command being sent</param>
        /// <param name="payload">The full payload, without the header, to be sent in the request.</param>
        /// <returns>The 4 byte command header. (if the payload is 0, the payload size and crc are both 0)</returns>
        public static byte[] BuildPacketHeader(byte commandId, byte[] payload)
        {
            var crc = CalculateCrcForPayload(payload);
            return BuildPacketHeader(commandId, (byte)payload.Length, crc);
        }

        /// <summary>
        /// Generates the 4 byte LANRITOR command header using the required payload and checksum.
        /// </summary>
        /// <param name="commandId">The command ID of the command reqeust.</param>
        public static byte[] BuildPacketHeader(byte commandId, byte payloadSize = CommandConstants.PacketNoPayload, byte crc = CommandConstants.PacketNoCrc)
        {
            // byte 0: command id
            // byte 1: command termination
            // byte 2: payload size
            // byte 3: crc
            // bytes 4-n: (optional) payload 
            return new byte[] { commandId, CommandConstants.PacketCommandTermination, payloadSize, crc };
        }

        /// <summary>
        /// Copies a range of bytes from an array into a new array.     
        /// </summary>
        /// <param name="source">The source array to copy from.</param>
        /// <param name="offset">The start index of the copy.</param>
        /// <param name="length">The number of bytes to copy.</param>
        /// <returns>A copy of the bytes in a range of the source array.</returns>
        public static byte[] CopyBytes(byte[] source, int offset, int length)
        {
            var ret = new byte[length];
            Array.Copy(source, offset, ret, 0, length);
            return ret;
        }

        /// <summary>
        /// Copies exactly paddedLength bytes and decodes them with the system default encoding.
        /// Padding bytes stay in the returned string.
        /// </summary>
        public static string PaddedBytesToString(byte[] data, int offset, int paddedLength)
        {
            var tmp = new byte[paddedLength];
            for (var i = offset; i < offset + paddedLength; i++)
            {
                tmp[i - offset] = data[i];
            }
            return Encoding.Default.GetString(tmp);
        }

        /// <summary>
        /// Reverses the order a byte array. 
        /// </summary>
        /// <param name="input">The byte array to reverse the endianness.</param>
        /// <returns>A copy of the array in reverse order.</returns>
        public static byte[] ReverseEndianness(byte[] input)
        {
            var ret = new byte[input.Length];
            Array.Copy(input, ret, input.Length);
            Array.Reverse(ret);
            return ret;
        }

        /// <summary>
        /// Builds a fully packet, with a header, payload, and all terminating bytes to request the provided command. 
        /// </summary>
        /// <param name="cmd">The command to be requested.</param>
        /// <param name="commandId">The id of the command to be requested.</param>
        /// <param name="bytes">The enumeration of arguments/payload for the command being requested.</param>
        /// <param name="payloadSize">The expected payload size, without the header.</param>
        /// <returns>A byte array that represents the fully formatted data block to send for the requested command.</returns>
        public static byte[] BuildPacket(IDeviceCommand cmd, byte commandId, List<byte[]> bytes, int payloadSize)
        {
            // Flatten the list of passed bytes
            var payload = CombineBytes(bytes);
            // Returns null when the flattened arguments do not add up to the expected payload
            // size, so no wrongly sized packet gets built.
            if (payload.Length != payloadSize)
            {
                return null;
            }

            // Generate header bytes 
            var header = BuildPacketHeader(commandId, payload);

            // Combine the header and payload bytes
            var packet = header.Concat(payload).ToArray();
            return packet;
        }

        /// <summary>
        /// Joins the arrays in list order. An empty list gives an empty array.
        /// </summary>
        public static byte[] CombineBytes(List<byte[]> listOfByteArrays)
        {
            return listOfByteArrays.Aggregate(new byte[0], (current, b) => current.Concat(b).ToArray());
        }

        /// <summary>
        /// Returns an array of zeros when the range runs past the end of the source array, instead
        /// of throwing.
        /// </summary>
        public static byte[] GetRange(byte[] sourceArray, int startIndex, int length)
        {
            var ret = new byte[length];
            if (sourceArray.Length < startIndex + length) return ret;
            Array.Copy(sourceArray, startIndex, ret, 0, length);
            return ret;
        }

        public static Tuple<double, double> CalculatePitchAndRoll(int gyroX, int gyroZ)
        {
            var pitchRad = MapSensorValueToRadians(gyroX);
            var rollRad = MapSensorValueToRadians(gyroZ);

            return new Tuple<double, double>(pitchRad, rollRad);
        }
        /// <summary>
        /// Sensor values 0 to 50 map linearly from 90° down to 0°, and 205 to 255 map from 0° down
        /// to -90°. For example, 25 gives 45° and 230 gives -45°. All other values give 0.
        /// </summary>
        private static double MapSensorValueToRadians(int sensorValue)
        {
            if (sensorValue >= 0 && sensorValue <= 50)
            {
                var ratio = sensorValue / 50.0;
                var angle = 90 - ratio * 90;
                return angle * Geometry.ToRadians;
            }

            if (sensorValue >= 205 && sensorValue <= 255)
            {
                var ratio = (sensorValue - 205) / 50.0;
                var angle = -ratio * 90;
                return angle * Geometry.ToRadians;
            }

            // default fallback
            return 0.0;
        }
    }
}
