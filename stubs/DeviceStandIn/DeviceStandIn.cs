// A plain stand-in for the laser measuring instrument, for machines that have none. It is not a copy of any
// firmware: it is written from the command classes in src/ and answers their requests in the layout that they
// parse, on a pseudo-terminal that it links in the working directory under the given port name (for example
// COM5), so that Device opens it as its ComPort. All values come from the text file named on its command line.
//   dotnet run --project stubs/DeviceStandIn -- COM5 stubs/DeviceStandIn/readings.txt

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace SoldeVel.Stubs
{
    public sealed class DeviceStandIn : IDisposable
    {
        private const int ReadWriteNoControllingTerminal = 2 | 0x100; // O_RDWR | O_NOCTTY
        private const short PollIn = 1;

        private readonly string _portName;
        private readonly int _master;
        private readonly int _slave;
        private readonly Dictionary<string, string> _values = new();
        private readonly List<string> _readings = new();
        private readonly Thread _thread;
        private volatile bool _stopping;
        private int _nextReading;

        public DeviceStandIn(string portName, string valuesFile)
        {
            foreach (var line in File.ReadAllLines(valuesFile).Where(x => x.Contains(':') && !x.StartsWith("#")))
            {
                var key = line.Substring(0, line.IndexOf(':')).Trim();
                var value = line.Substring(line.IndexOf(':') + 1).Trim();
                if (key == "Reading") _readings.Add(value);
                else _values[key] = value;
            }

            _master = posix_openpt(ReadWriteNoControllingTerminal);
            if (_master < 0 || grantpt(_master) != 0 || unlockpt(_master) != 0)
                throw new IOException($"No pseudo-terminal: errno {Marshal.GetLastWin32Error()}");
            var slavePath = Marshal.PtrToStringAnsi(ptsname(_master));
            // Holding the slave open keeps reads of the master from failing between a caller's connects.
            _slave = open(slavePath, ReadWriteNoControllingTerminal);

            _portName = portName;
            File.Delete(portName);
            File.CreateSymbolicLink(portName, slavePath);
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public static void Main(string[] args)
        {
            var stop = new ManualResetEventSlim();
            using var standIn = new DeviceStandIn(args[0], args[1]);
            using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, x => { x.Cancel = true; stop.Set(); });
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
            Console.WriteLine($"Device stand-in on {args[0]}, values from {args[1]}. Ctrl+C stops it.");
            stop.Wait();
        }

        public void Dispose()
        {
            _stopping = true;
            _thread.Join();
            File.Delete(_portName);
            close(_slave);
            close(_master);
        }

        /// <summary>
        /// Reads 4-byte requests (id, 0x01, 0, 0) and answers each one.
        /// </summary>
        private void Serve()
        {
            var pending = new List<byte>();
            var buffer = new byte[256];
            var pollFds = new[] { new PollFd { Fd = _master, Events = PollIn } };
            while (!_stopping)
            {
                if (poll(pollFds, 1, 100) <= 0) continue;
                var count = (int)read(_master, buffer, buffer.Length);
                if (count <= 0) continue;
                pending.AddRange(buffer.Take(count));
                while (pending.Count >= 4)
                {
                    Answer(pending[0]);
                    pending.RemoveRange(0, 4);
                }
            }
        }

        private void Answer(byte id)
        {
            byte[] payload;
            switch (id)
            {
                case 0x00:
                    payload = Version("HardwareVersion").Concat(Version("FirmwareVersion"))
                        .Concat(Text("Serial", 16)).Concat(Text("Model", 8)).Concat(Text("ManufacturerSerial", 9))
                        .Concat(Text("EncoderXSerial", 16)).Concat(Text("EncoderYSerial", 16))
                        .Concat(Numbers(_values["BatteryCount"], 1)).ToArray();
                    break;
                case 0x31:
                    payload = Numbers(_readings[_nextReading++ % _readings.Count], 4, 4, 4, 4, 2, 2, 2, 1, 1);
                    break;
                case 0x04:
                    payload = Numbers(_values["LaserOn"], 4, 1);
                    Console.WriteLine("Laser on.");
                    break;
                default:
                    Console.WriteLine($"Request 0x{id:X2} is not answered.");
                    return;
            }

            var packet = new byte[] { id, 0x01, (byte)payload.Length, (byte)payload.Sum(x => x) }.Concat(payload).ToArray();
            // A USB serial adapter may hand a reply on in pieces: "Piece: n" in the values file writes n bytes at a time.
            var piece = _values.TryGetValue("Piece", out var size) ? int.Parse(size) : packet.Length;
            for (var i = 0; i < packet.Length; i += piece, Thread.Sleep(piece < packet.Length ? 50 : 0))
                write(_master, packet.Skip(i).ToArray(), Math.Min(piece, packet.Length - i));
        }

        private byte[] Version(string key) => _values[key].Split('.').Select(byte.Parse).ToArray();

        private byte[] Text(string key, int size)
        {
            var text = new byte[size];
            var bytes = System.Text.Encoding.ASCII.GetBytes(_values[key]);
            Array.Copy(bytes, text, Math.Min(size, bytes.Length));
            return text;
        }

        /// <summary>
        /// The numbers of a line, each big-endian in its size of bytes.
        /// </summary>
        private static byte[] Numbers(string line, params int[] sizes)
        {
            var numbers = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(long.Parse).ToArray();
            return sizes.SelectMany((size, i) => Enumerable.Range(0, size).Select(b => (byte)(numbers[i] >> (8 * (size - 1 - b))))).ToArray();
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int Fd;
            public short Events;
            public short Revents;
        }

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
        [DllImport("libc")] private static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int poll([In, Out] PollFd[] fds, nuint count, int timeout);
        [DllImport("libc", SetLastError = true)] private static extern nint read(int fd, byte[] buffer, nint count);
        [DllImport("libc", SetLastError = true)] private static extern nint write(int fd, byte[] buffer, nint count);
    }
}
