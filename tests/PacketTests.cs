/*
 * Checks the packet layout of the commands without opening a port. A packet is a 4-byte header
 * (command id, 0x01, payload size, one-byte CRC) followed by the payload. Reply builds well-formed
 * replies with Helpers.BuildPacket. The tests then shorten a reply or bump its CRC by hand and
 * expect the parse to be refused.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SoldeVel.Models;
using SoldeVel.Models.Devices.LANRITOR5x;
using SoldeVel.Models.Devices.LANRITOR5x.Commands;
using Xunit;

namespace SoldeVel.Tests
{
    public class PacketTests
    {
        private readonly Device _device = new("COM9");

        /// <summary>
        /// Pads with zero bytes to the field width. A longer text is not cut and would shift every
        /// later field.
        /// </summary>
        private static byte[] Text(string text, int length) => Encoding.ASCII.GetBytes(text.PadRight(length, '\0'));

        /// <summary>
        /// The size passed is the true total of the fields, so BuildPacket never returns null here,
        /// as it does when the size is wrong.
        /// </summary>
        private static byte[] Reply(byte id, params byte[][] fields)
        {
            var list = fields.ToList();
            return Helpers.BuildPacket(null, id, list, fields.Sum(x => x.Length));
        }

        [Fact]
        public void RequestsAreTheCommandIdWithAnEmptyPayload()
        {
            // A request is the id, 0x01, a zero size and the zero CRC of an empty payload.
            Assert.Equal(new byte[] { 0x00, 0x01, 0, 0 }, new GetInfoCommand().BuildRequest());
            Assert.Equal(new byte[] { 0x31, 0x01, 0, 0 }, new MeasurementSimpleGetCommand().BuildRequest());
            Assert.Equal(new byte[] { 0x04, 0x01, 0, 0 }, new LaserOnCommand().BuildRequest());
        }

        [Fact]
        public void CrcIsTheByteSumOfThePayload()
        {
            // 200 + 100 = 300, which is 44 modulo 256. The header is id 4, 0x01, size 2, CRC 44,
            // and changing a payload byte to 101 breaks the sum.
            Assert.Equal(44, Helpers.CalculateCrcForPayload(new byte[] { 200, 100 }));
            var packet = new byte[] { 4, 1, 2, 44, 200, 100 };
            Assert.True(Helpers.HasValidCrc(null, packet));
            packet[5] = 101;
            Assert.False(Helpers.HasValidCrc(null, packet));
        }

        [Fact]
        public void SizeCheckNeedsTheLengthAndTheSizeByte()
        {
            var packet = new byte[] { 4, 1, 2, 44, 200, 100 };
            // The length must equal 4 header bytes plus the size byte's count. 6 passes and 7
            // fails, and a size byte of 3 against a length of 6 also fails.
            Assert.True(Helpers.PayloadSizeMatch(null, packet, 6));
            Assert.False(Helpers.PayloadSizeMatch(null, packet, 7));
            packet[2] = 3;
            Assert.False(Helpers.PayloadSizeMatch(null, packet, 6));
        }

        [Fact]
        public void BuildPacketJoinsHeaderAndPayloadOrRefusesAWrongSize()
        {
            var parts = new List<byte[]> { new byte[] { 200 }, new byte[] { 100, 1 } };
            // 200 + 100 + 1 = 301, so the CRC is 45. A size that disagrees with the parts, 4 for 3
            // bytes, yields null.
            Assert.Equal(new byte[] { 9, 1, 3, 45, 200, 100, 1 }, Helpers.BuildPacket(null, 9, parts, 3));
            Assert.Null(Helpers.BuildPacket(null, 9, parts, 4));
        }

        [Fact]
        public void GetInfoParsesTheIdentityOrRejectsAShortReplyOrABadCrc()
        {
            // The payload is 3 + 3 + 16 + 8 + 9 + 16 + 16 + 1 = 72 bytes, so the whole reply is 76
            // bytes long.
            var reply = Reply(0x00, new byte[] { 1, 2, 3 }, new byte[] { 4, 5, 16 }, Text("SN-0042", 16), Text("MODEL-7", 8),
                Text("MFR000001", 9), Text("EX-1", 16), Text("EY-2", 16), new byte[] { 2 });
            var cmd = new GetInfoCommand();

            Assert.True(cmd.ParseResponse(reply, _device));
            Assert.Equal("1.2.3", cmd.HardwareVersionString);
            Assert.Equal("SN-0042", cmd.Serial.TrimEnd('\0'));
            Assert.Equal("EY-2", cmd.EncoderYSerial.TrimEnd('\0'));
            Assert.Equal(2, cmd.BatteryCount);

            // The serial starts at byte 10, after the header and both versions. Zeroing its first
            // byte and resealing the CRC makes Serial read "NOT SET!".
            reply[10] = 0;
            reply[3] = Helpers.CalculateCrcForPayload(reply.Skip(4).ToArray());
            Assert.True(cmd.ParseResponse(reply, _device));
            Assert.Equal("NOT SET!", cmd.Serial);

            // 75 bytes is one short of 76, and a CRC off by one is refused even at full length.
            Assert.False(new GetInfoCommand().ParseResponse(reply.Take(75).ToArray(), _device));
            reply[3]++;
            Assert.False(new GetInfoCommand().ParseResponse(reply, _device));
        }

        /// <summary>
        /// Each number is reversed from BitConverter's order to big-endian on a little-endian
        /// machine, as DeviceStandIn's Numbers writes it. The payload is 16 + 6 + 2 = 24 bytes, or
        /// 28 with the header.
        /// </summary>
        private static byte[] MeasurementReply(uint errorCode, int encoderX, int encoderY, uint distance, byte moved, byte bciError = 0) =>
            Reply(0x31, Helpers.ReverseEndianness(System.BitConverter.GetBytes(errorCode)),
                Helpers.ReverseEndianness(System.BitConverter.GetBytes(encoderX)),
                Helpers.ReverseEndianness(System.BitConverter.GetBytes(encoderY)),
                Helpers.ReverseEndianness(System.BitConverter.GetBytes(distance)),
                new byte[] { 0, 25, 0, 0, 0, 230 }, new[] { moved, bciError });

        [Fact]
        public void MeasurementParsesReadingsOrRejectsAWrongLength()
        {
            var cmd = new MeasurementSimpleGetCommand();

            Assert.True(cmd.ParseResponse(MeasurementReply(0, 1000, 65000, 12345, 0), _device));
            Assert.Equal(1000, cmd.EncoderX);
            Assert.Equal(65000, cmd.EncoderY);
            Assert.Equal(123.45, cmd.DistanceCm, 6);
            Assert.Equal(45 * Geometry.ToRadians, cmd.Pitch, 6);
            Assert.Equal(-45 * Geometry.ToRadians, cmd.Roll, 6);
            Assert.Equal(_device.ConvertTicksToRadians(1000), cmd.AzimuthInRadians, 9);
            Assert.Equal(_device.ConvertTicksToRadians(65000, true), cmd.AltitudeInRadians, 9);
            Assert.False(cmd.HasLaserMoved);
            Assert.False(cmd.HasFailedMeasurement);
            Assert.Equal("No error", cmd.LastError);
            Assert.True(cmd.ToMeasurement().IsValid);

            // 27 bytes is one short, and 12 bytes stops inside the encoder fields, so both are
            // refused.
            Assert.False(new MeasurementSimpleGetCommand().ParseResponse(MeasurementReply(0, 1, 1, 1, 0).Take(27).ToArray(), _device));
            Assert.False(new MeasurementSimpleGetCommand().ParseResponse(MeasurementReply(0, 1, 1, 1, 0).Take(12).ToArray(), _device));
        }

        [Fact]
        public void MeasurementFlagsErrorsZeroReadingsMovementAndBciErrors()
        {
            var cmd = new MeasurementSimpleGetCommand();

            // With code 252 and the moved flag set, the reply still parses, but the command counts
            // as failed and its measurement is invalid.
            cmd.ParseResponse(MeasurementReply(252, 1000, 2000, 5000, 1), _device);
            Assert.True(cmd.HasLaserMoved);
            Assert.True(cmd.HasFailed);
            Assert.Equal("252: Laser temperature too high", cmd.LastError);
            Assert.False(cmd.ToMeasurement().IsValid);

            // Even with error code 0, a distance of 0 counts as a failed measurement and gets its
            // own text.
            cmd.ParseResponse(MeasurementReply(0, 1000, 2000, 0, 0), _device);
            Assert.True(cmd.HasZeroMeasurement);
            Assert.True(cmd.HasFailedMeasurement);
            Assert.Equal("Has Zero Measurement", cmd.LastError);

            // A bciError byte of 1 on its own makes the command fail and the measurement invalid.
            cmd.ParseResponse(MeasurementReply(0, 1000, 2000, 5000, 0, 1), _device);
            Assert.True(cmd.HasFailed);
            Assert.False(cmd.ToMeasurement().IsValid);
        }

        [Fact]
        public void LaserOnParsesTheErrorCodesOrRejectsABadCrcOrAShortReply()
        {
            // A 4-byte big-endian error code, here 234, is followed by the 1-byte BciError, making
            // 9 bytes with the header.
            var reply = Reply(0x04, new byte[] { 0, 0, 0, 234 }, new byte[] { 0 });
            var cmd = new LaserOnCommand();

            Assert.True(cmd.ParseResponse(reply, _device));
            Assert.Equal(234u, cmd.ErrorCode);
            Assert.True(cmd.HasFailed);
            Assert.Equal("234: LaserDistance not in measurement range", cmd.LastError);
            // A zero error code with a BciError of 1 still parses.
            Assert.True(cmd.ParseResponse(Reply(0x04, new byte[4], new byte[] { 1 }), _device));
            Assert.Equal(1, cmd.BciError);

            reply[3]++;
            // A CRC off by one, or a reply cut to 8 bytes, is refused.
            Assert.False(new LaserOnCommand().ParseResponse(reply, _device));
            Assert.False(new LaserOnCommand().ParseResponse(reply.Take(8).ToArray(), _device));
        }
    }
}
