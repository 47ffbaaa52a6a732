// The library's one short example: finds an instrument with Discovery, then asks it for its info, turns the
// laser on and takes a few measurements, printing each reply.

using System;
using System.Threading;
using SoldeVel;
using SoldeVel.Models.Devices;
using SoldeVel.Models.Devices.LANRITOR5x.Commands;

Console.WriteLine(new LanritorInfo().Ping());

IDevice device = null;
var deviceFound = new ManualResetEventSlim();
var discovery = new Discovery();
discovery.NotifyDeviceFound += x =>
{
    device ??= x;
    deviceFound.Set();
};
discovery.StartDiscovery();
Console.WriteLine("Looking for a device...");
if (!deviceFound.Wait(TimeSpan.FromSeconds(30)))
{
    Console.WriteLine("No device found within 30 s.");
    discovery.StopDiscovery();
    return 1;
}

Console.WriteLine($"Found a device on {device.ComPort}.");
var replied = new AutoResetEvent(false);
device.NotifyDeviceCommand += command =>
{
    Console.WriteLine(command.Name);
    foreach (var (key, value) in command.PropertiesToKeyValueList()) Console.WriteLine($"  {key}: {value}");
    if (command is MeasurementSimpleGetCommand measurement) Console.WriteLine($"  {measurement.ToMeasurement().Overview}");
    replied.Set();
};

// The device takes the next request once it has handled the last reply.
bool Ask(Func<bool> request) =>
    SpinWait.SpinUntil(() => !device.IsWaitingForResponse, 5000) && request() && replied.WaitOne(5000);

var answered = device.Connect() && Ask(device.RequestGetInfo) && Ask(device.RequestLaserOn);
for (var i = 0; answered && i < 3; i++) answered = Ask(device.RequestGetMeasurement);
if (!answered) Console.WriteLine("The device did not answer.");

device.Disconnect();
discovery.StopDiscovery();
return answered ? 0 : 1;
