/*
 * Runs Device against DeviceStandIn over a pseudo-terminal linked under a COM name in the working
 * directory, so the whole serial path is exercised. StartStandIn writes the values file that fixes
 * every reply. Ask sends one request and waits for its one reply on NotifyDeviceCommand. Each test
 * disposes its DeviceStandIn through using, which stops the serving thread and deletes the link.
 * The pseudo-terminal calls come from libc, so these tests need a POSIX system.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using SoldeVel.Models.Devices.LANRITOR5x;
using SoldeVel.Models.Devices.LANRITOR5x.Commands;
using SoldeVel.Stubs;
using Xunit;

namespace SoldeVel.Tests
{
    /// <summary>
    /// Device against the stand-in instrument on a pseudo-terminal, each test on its own port name.
    /// </summary>
    public class DeviceTests
    {
        /// <summary>
        /// Every key that Answer reads must be present, or its dictionary lookup throws. Extra
        /// lines such as "Piece: 64" are appended after the defaults. The Reading line is split
        /// into fields of 4,4,4,4,2,2,2,1,1 bytes, giving error code 0, EncoderX 1000, EncoderY
        /// 65000 and a distance of 12345.
        /// </summary>
        private static DeviceStandIn StartStandIn(string portName, params string[] more)
        {
            var file = Path.GetTempFileName();
            File.WriteAllLines(file, new[]
            {
                "HardwareVersion: 2.0.1", "FirmwareVersion: 3.14.159", "Serial: SN-7", "Model: TESTER",
                "ManufacturerSerial: MFR000001", "EncoderXSerial: EX-7", "EncoderYSerial: EY-7", "BatteryCount: 3",
                "LaserOn: 0 0", "Reading: 0 1000 65000 12345 25 0 230 0 0",
            }.Concat(more));
            var standIn = new DeviceStandIn(portName, file);
            // The file can be deleted at once, because the DeviceStandIn constructor reads all of
            // its lines before returning.
            File.Delete(file);
            return standIn;
        }

        /// <summary>
        /// Waiting for IsWaitingForResponse to clear comes first, since the next request waits
        /// until the last reply is handled. The handler is removed in finally so that a failed Ask
        /// leaves no collector attached for later requests on the same Device.
        /// </summary>
        private static T Ask<T>(Device device, Func<bool> request) where T : IDeviceCommand
        {
            var replies = new BlockingCollection<IDeviceCommand>();
            Device.ReceivedDeviceCommand handler = replies.Add;
            device.NotifyDeviceCommand += handler;
            try
            {
                Assert.True(SpinWait.SpinUntil(() => !device.IsWaitingForResponse, 3000));
                Assert.True(request());
                Assert.True(replies.TryTake(out var reply, 3000));
                return Assert.IsType<T>(reply);
            }
            finally
            {
                device.NotifyDeviceCommand -= handler;
            }
        }

        [Fact]
        public void ConnectAndDisconnect()
        {
            // Each test uses its own COM name, so the link one DeviceStandIn creates and deletes
            // is never another test's.
            using var standIn = StartStandIn("COM61");
            var device = new Device("COM61");
            Assert.True(device.Connect());
            Assert.True(device.IsConnected);
            device.Disconnect();
            Assert.False(device.IsConnected);
        }

        [Fact]
        public void DeviceInfoHasTheStandInsValues()
        {
            using var standIn = StartStandIn("COM62");
            var device = new Device("COM62");
            device.Connect();
            var info = Ask<GetInfoCommand>(device, device.RequestGetInfo);
            device.Disconnect();

            // Text fields arrive zero-padded to fixed widths, hence TrimEnd. "MFR000001" fills its
            // nine bytes exactly and needs no trim.
            Assert.Equal("2.0.1", info.HardwareVersionString);
            Assert.Equal("3.14.159", info.FirmwareVersionString);
            Assert.Equal("SN-7", info.Serial.TrimEnd('\0'));
            Assert.Equal("TESTER", info.Model.TrimEnd('\0'));
            Assert.Equal("MFR000001", info.ManufacturerSerial);
            Assert.Equal("EX-7", info.EncoderXSerial.TrimEnd('\0'));
            Assert.Equal("EY-7", info.EncoderYSerial.TrimEnd('\0'));
            Assert.Equal(3, info.BatteryCount);
        }

        [Fact]
        public void DeviceInfoArrivingInTwoPiecesIsJoined()
        {
            // The info reply is 4 header bytes plus 72 payload bytes. With "Piece: 64" it goes out
            // as 64 bytes, then 12 more after 50 ms. EncoderYSerial, at bytes 59 to 74, straddles
            // the split, and BatteryCount is the last byte.
            using var standIn = StartStandIn("COM66", "Piece: 64");
            var device = new Device("COM66");
            device.Connect();
            var info = Ask<GetInfoCommand>(device, device.RequestGetInfo);
            device.Disconnect();

            Assert.Equal("EY-7", info.EncoderYSerial.TrimEnd('\0'));
            Assert.Equal(3, info.BatteryCount);
        }

        [Fact]
        public void MeasurementKeepsBytesAbove0x7F()
        {
            using var standIn = StartStandIn("COM63");
            var device = new Device("COM63");
            device.Connect();
            var measurement = Ask<MeasurementSimpleGetCommand>(device, device.RequestGetMeasurement);
            device.Disconnect();

            // 1000 is sent as 00 00 03 E8 and 65000 as 00 00 FD E8, so a read that lost or altered
            // bytes above 0x7F would change these values.
            Assert.Equal(1000, measurement.EncoderX);
            Assert.Equal(65000, measurement.EncoderY);
            Assert.Equal(123.45, measurement.DistanceCm, 9);
            // ToString prints seven decimals, so this confirms Point3D was built from the same
            // conversions while ignoring rounding below that precision.
            var expected = device.Create3DPoint(device.ConvertTicksToRadians(1000), device.ConvertTicksToRadians(65000, true), 123.45);
            Assert.Equal(expected.ToString(), measurement.Point3D.ToString());
        }

        [Fact]
        public void LaserOnReplyIsHandedOn()
        {
            using var standIn = StartStandIn("COM64");
            var device = new Device("COM64");
            device.Connect();
            var laserOn = Ask<LaserOnCommand>(device, device.RequestLaserOn);
            device.Disconnect();

            // "LaserOn: 0 0" sends a 4-byte error code of 0 followed by a 1-byte 0.
            Assert.Equal(0u, laserOn.ErrorCode);
            Assert.Equal("No error", laserOn.LastError);
        }

        [Fact]
        public void RequestBeforeConnectFailsAndOneAfterIsAnswered()
        {
            using var standIn = StartStandIn("COM65");
            var device = new Device("COM65");
            // A request on an unconnected Device returns false without leaving it waiting, so the
            // Ask after Connect is not held up.
            Assert.False(device.RequestGetInfo());
            Assert.False(device.IsWaitingForResponse);

            device.Connect();
            Ask<GetInfoCommand>(device, device.RequestGetInfo);
            device.Disconnect();
        }

        [Fact]
        public void ConnectToAMissingPortFails()
        {
            // No test creates a COM69 link, so Connect finds no port and returns false rather than
            // throwing.
            Assert.False(new Device("COM69").Connect());
        }
    }
}
