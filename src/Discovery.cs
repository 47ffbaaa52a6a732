#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Timers;
using SoldeVel.Models.Devices;
using SoldeVel.Models.Devices.LANRITOR5x;

#endregion

namespace SoldeVel
{
    /// <summary>
    /// Polls WMI every ten seconds for serial port devices and raises an event the first time each
    /// COM port is seen, and another once a scan no longer sees it.
    /// </summary>
    public class Discovery
    {
        public delegate void DeviceHandler(IDevice device);

        private const string ExpectedDeviceName = "FT232R USB UART";
        private const string ExpectedDisplayName = "USB Serial Port";
        /// <summary>
        /// Interval in milliseconds between polls of the device list.
        /// </summary>
        private const int DiscoveryInterval = 10000;

        /// <summary>
        /// Holds every device reported and not lost since, which keeps the same COM port from being
        /// reported twice. A scan that ran to its end removes the entries whose port it did not see.
        /// </summary>
        private readonly List<IDevice> _foundDevices = new();
        private Timer _discoveryTimer;

        public event DeviceHandler NotifyDeviceFound;
        public event DeviceHandler NotifyDeviceLost;

        /// <summary>
        /// Calling this again while the timer is running does nothing, and calling it after
        /// StopDiscovery restarts the same timer.
        /// </summary>
        public void StartDiscovery()
        {
            if (_discoveryTimer == null)
            {
                _discoveryTimer = new Timer(DiscoveryInterval);
                _discoveryTimer.Elapsed += CheckForDevices;
                _discoveryTimer.Start();
            }
            else if (!_discoveryTimer.Enabled)
            {
                _discoveryTimer.Start();
            }
        }

        /// <summary>
        /// Runs on a timer thread, so NotifyDeviceFound handlers are called off the thread that
        /// started discovery. Ticks that overlap, when a query outlasts the interval, take their
        /// turns. The searcher, its results and each entity are released after use.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void CheckForDevices(object sender, ElapsedEventArgs e)
        {
            using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity");
            using var results = searcher.Get();
            var seenPorts = new HashSet<string>();
            foreach (var obj in results)
            {
                using var entity = obj;
                // Stops the scan partway through once StopDiscovery has been called, instead of
                // enumerating every entity.
                if (!_discoveryTimer.Enabled)
                {
                    return;
                }

                var deviceName = obj["Caption"]?.ToString();
                var comPort = ExtractComPort(deviceName);
                // A device must show the expected display name and carry a COM port in its
                // caption, which this scan then counts as seen, and its port must not be known already.
                if (deviceName != null && deviceName.Contains(ExpectedDisplayName) && comPort != null &&
                    seenPorts.Add(comPort) && !_foundDevices.Any(x => x.ComPort.Equals(comPort)))
                {
                    System.Diagnostics.Debug.WriteLine($"Found device: {deviceName} on com port {comPort}");
                    var device = new Device(comPort);
                    _foundDevices.Add(device);
                    NotifyDeviceFound?.Invoke(device);
                }
            }

            foreach (var device in _foundDevices.Where(x => !seenPorts.Contains(x.ComPort)).ToList())
            {
                _foundDevices.Remove(device);
                NotifyDeviceLost?.Invoke(device);
            }
        }

        /// <summary>
        /// Returns "COMn" for the first COM number in the caption, or null when there is none.
        /// </summary>
        private string ExtractComPort(string deviceName)
        {
            if (deviceName == null) return null;
            var regex = new Regex(@"COM(\d+)");
            var match = regex.Match(deviceName);

            if (match.Success)
                return $"COM{int.Parse(match.Groups[1].Value)}";
            return null;
        }

        public void StopDiscovery()
        {
            _discoveryTimer?.Stop();
        }
    }
}
