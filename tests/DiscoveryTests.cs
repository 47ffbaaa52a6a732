/*
 * Drives Discovery through the System.Management searcher, which lists every working-directory
 * entry named COM<n>. Creating or deleting an empty file therefore adds or removes a port. Ports
 * collects the ComPort of each found or lost report, and Reports waits for one given port within a
 * time limit.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SoldeVel.Tests
{
    /// <summary>
    /// Discovery through the WMI stand-in, which lists the COM entries of the working directory. Each test has its
    /// own class, so that the three run side by side, and its own port name.
    /// </summary>
    public static class DiscoveryWatch
    {
        /// <summary>
        /// The tests subscribe before calling StartDiscovery, so no early report is missed. The
        /// blocking collection lets the test wait on reports with a timeout.
        /// </summary>
        public static BlockingCollection<string> Ports(Discovery discovery, bool lost)
        {
            var ports = new BlockingCollection<string>();
            if (lost) discovery.NotifyDeviceLost += x => ports.Add(x.ComPort);
            else discovery.NotifyDeviceFound += x => ports.Add(x.ComPort);
            return ports;
        }

        public static bool Reports(this BlockingCollection<string> ports, string port, int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            // The limit covers the whole call: each take gets only the time left. That time is
            // clamped at 0 because TryTake treats −1 as waiting forever and rejects other negative
            // values. Reports for other ports are taken and dropped.
            while (ports.TryTake(out var reported, Math.Max(0, milliseconds - (int)watch.ElapsedMilliseconds)))
            {
                if (reported == port) return true;
            }

            return false;
        }
    }

    public class DiscoveryFoundTests
    {
        [Fact]
        public void ANewPortIsReportedOnce()
        {
            // An empty file named COM71 is enough for it to be listed as a port.
            File.WriteAllText("COM71", "");
            var discovery = new Discovery();
            var found = DiscoveryWatch.Ports(discovery, lost: false);
            discovery.StartDiscovery();

            // The port is found within 15 s and not reported again in the next 11 s while it still
            // exists.
            Assert.True(found.Reports("COM71", 15000));
            Assert.False(found.Reports("COM71", 11000));
            discovery.StopDiscovery();
            File.Delete("COM71");
        }
    }

    public class DiscoveryLostTests
    {
        [Fact]
        public void ARemovedPortIsReportedLost()
        {
            File.WriteAllText("COM72", "");
            var discovery = new Discovery();
            var found = DiscoveryWatch.Ports(discovery, lost: false);
            var lost = DiscoveryWatch.Ports(discovery, lost: true);
            discovery.StartDiscovery();
            Assert.True(found.Reports("COM72", 15000));

            // Deleting the entry is the only change, and it must appear as a lost report within 15
            // s.
            File.Delete("COM72");
            Assert.True(lost.Reports("COM72", 15000));
            discovery.StopDiscovery();
        }
    }

    public class DiscoveryStopTests
    {
        [Fact]
        public void NothingIsReportedAfterStopDiscovery()
        {
            var discovery = new Discovery();
            var found = DiscoveryWatch.Ports(discovery, lost: false);
            discovery.StartDiscovery();
            discovery.StopDiscovery();

            File.WriteAllText("COM73", "");
            // Discovery stops before COM73 exists, so any report within 12 s would have to come
            // from a scan after StopDiscovery.
            Assert.False(found.Reports("COM73", 12000));
            File.Delete("COM73");
        }
    }
}
