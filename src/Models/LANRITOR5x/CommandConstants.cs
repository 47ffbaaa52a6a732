/*
 * Shared packet-layout offsets, plus reply timeouts in milliseconds for the command protocol.
 */
using System;

namespace SoldeVel.Models.LANRITOR5x
{
    internal class CommandConstants
    {
        public static readonly int maximumResponseTimeoutSingleMeasurementShort = (int)TimeSpan.FromSeconds(10).TotalMilliseconds;
        public static readonly int maximumResponseTimeoutSingleMeasurementLong = (int)TimeSpan.FromMinutes(30).TotalMilliseconds;

        public const int UnknownBatteryLevel = -1;

        // LANRITOR500 Message Set - Command Data Link
        // LANRITOR Packet Overview
        public const int PacketIdOffset = 0;
        /// <summary>
        /// Header layout: the id is at byte 0, the termination at 1, the payload size at 2 and the
        /// checksum at 3, and the payload follows the 4-byte header.
        /// </summary>
        public const int PacketPayloadSizeOffset = 2;
        public const int PacketPayloadCrcOffset = 3;
        public const int PacketHeaderSize = 4;
        public const byte PacketCommandTermination = 0x01;  // always 0x01
        public const byte PacketNoPayload = 0x00;
        public const byte PacketNoCrc = 0x00;

        /// <summary>
        /// Default wait in WriteResponse before a pending reply is given up.
        /// </summary>
        public const int MaximumResponseTimeout = 5000;
        public const int MaximumResponseTimeoutTrackingMeasurement = 30000;
    }
}
