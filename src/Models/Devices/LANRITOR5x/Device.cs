/*
 * Drives one device over a serial port. Connect opens the port and hooks OnDataReceived, and each
 * Request method sends a command's request bytes through WriteResponse. OnDataReceived gathers the
 * reply, parses it by command id and raises NotifyDeviceCommand. Only one request is outstanding
 * at a time: WriteResponse sets the waiting flag and send time, and a whole reply or Disconnect
 * clears the flag. The other methods turn raw readings into centimetres, radians and 3D points
 * using the CalibrationCommand offsets, and turn error codes into text.
 */
#region

using System;
using System.Collections.Generic;
using System.IO.Ports;
using SoldeVel.Models.Devices;
using SoldeVel.Models.Devices.LANRITOR5x.Commands;
using SoldeVel.Models.LANRITOR5x;

#endregion

namespace SoldeVel.Models.Devices.LANRITOR5x
{
    public class Device : IDevice
    {
        public delegate void ReceivedDeviceCommand(IDeviceCommand command);

        private const int SubStringCount = 5;
        private const int ByteReadLength = 32;
        private const int HorizontalStringIndex = 0;
        private const int VerticalStringIndex = 2;
        private const int TimeoutMilliseconds = 1;
        private const int BaudRate = 115200;
        private const int DataBits = 8;

        /// <summary>
        /// Raw laser distance is divided by this to get centimetres, so 12345 becomes 123.45.
        /// </summary>
        private const double OneTenthMilliMeterToCentimeter = 100.0;
        /// <summary>
        /// Calibration offsets are divided by this, so an offset of 500 becomes 0.5 cm.
        /// </summary>
        private const double OneOneHundredthMillimetersToCentimeter = 1000.0;

        /// <summary>
        /// Radians per encoder tick; ConvertTicksToRadians multiplies normalized ticks by it.
        /// </summary>
        public const double CwEncoderTickPerRadian = 0.000191747598486;
        /// <summary>
        /// Half of a 65536-value range; NormalizeTicks flips readings at this point.
        /// </summary>
        public const int MaxEncoderTicks = 32768;

        private const string RequestTicksCommand = "B";
        private const string ClearCountCommand = "!";
        private const char ResultSeparator = ':';
        private const string NewLine = "\r";

        private readonly Parity Parity = Parity.None;
        private readonly StopBits StopBits = StopBits.One;
        private readonly Handshake HandShake = Handshake.None;


        private SerialPort _serialPort;
        /// <summary>
        /// Bytes of a reply received so far; OnDataReceived appends to it until a whole packet is
        /// present and then resets it, as Disconnect also does.
        /// </summary>
        private byte[] _incomingResponse = new byte[0];

        private bool _waitingOnResponse;
        /// <summary>
        /// Set when a request is written, and used both for WriteResponse's timeout and for the
        /// reply's RequestResponseTimeMs.
        /// </summary>
        private DateTime _requestSent;

        public Device(string comPort)
        {
            ComPort = comPort;
        }

        /// <summary>
        /// Null until set, and every calibration-derived property then falls back to an offset of
        /// 0.
        /// </summary>
        public CalibrationCommand CalibrationCommand { get; protected set; } = null;
        public string ComPort { get; }
        public bool IsConnected { get; set; }
        public double CalibrationLaserOffsetCm => (CalibrationCommand?.LaserOffsetLocation ?? 0) / OneOneHundredthMillimetersToCentimeter;

        /// <summary>
        /// Subtracted from normalized ticks when ConvertTicksToRadians is asked to apply the
        /// horizontal level.
        /// </summary>
        public int CalibrationYTicketOffset => CalibrationCommand?.EncoderYOffsetFromPulse ?? 0;

        /// <summary>
        /// Fixed part of the encoder offset; EncoderOffsetCombinedCm adds the calibration part, and
        /// Create3DPoint uses the sum.
        /// </summary>
        public double EncoderOffsetCm => 7.174;

        public double CalibrationEncoderOffsetCm => (CalibrationCommand?.EncoderOffsetLocation ?? 0) / OneOneHundredthMillimetersToCentimeter;
        public double EncoderOffsetCombinedCm => EncoderOffsetCm + CalibrationEncoderOffsetCm;

        public bool IsWaitingForResponse
        {
            get => _waitingOnResponse;
            protected set
            {
                if (value == _waitingOnResponse) return;
                _waitingOnResponse = value;
            }
        }

        public bool Connect()
        {
            if (ComPort != null)
                try
                {
                    _serialPort = new SerialPort(ComPort, BaudRate, Parity, DataBits, StopBits);
                    _serialPort.Handshake = HandShake;
                    _serialPort.ReadTimeout = TimeoutMilliseconds;
                    _serialPort.WriteTimeout = TimeoutMilliseconds;
                    _serialPort.NewLine = NewLine;
                    _serialPort.Open();
                    // Handlers are attached only after Open succeeds. If Open throws, none are
                    // attached and IsConnected is not set, but _serialPort still refers to the
                    // unopened port, which WriteResponse would try to open.
                    _serialPort.DataReceived += OnDataReceived;
                    _serialPort.ErrorReceived += OnErrorReceived;

                    IsConnected = true;
                }
                catch (Exception e)
                {
                    System.Diagnostics.Debug.WriteLine($"Error connecting to USB device on {ComPort}: {e.Message}");
                    return false;
                }
            else
            {
                System.Diagnostics.Debug.WriteLine("Device com port was null.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Also works on a device that was never connected, and leaves it not waiting for a reply.
        /// </summary>
        public void Disconnect()
        {
            _serialPort?.Close();
            _serialPort?.Dispose();
            _serialPort = null;
            IsConnected = false;
            IsWaitingForResponse = false;
            // Dropping the partial bytes keeps a half-received reply from being joined to the next
            // one.
            _incomingResponse = new byte[0];
            Console.WriteLine("Device was disconnected.");
        }

        /// <summary>
        /// Raised from OnDataReceived, so handlers run on the serial port's event thread, not on
        /// the caller's thread.
        /// </summary>
        public event ReceivedDeviceCommand NotifyDeviceCommand;

        /// <summary>
        /// Each Request method returns false without sending while a reply is still pending within
        /// the timeout, or when the write fails; the parsed reply arrives later through
        /// NotifyDeviceCommand.
        /// </summary>
        public bool RequestGetInfo()
        {
            var getInfoCommand = new GetInfoCommand();
            return WriteResponse(getInfoCommand);
        }

        public bool RequestGetMeasurement()
        {
            var measurementSimpleCommand = new MeasurementSimpleGetCommand();
            return WriteResponse(measurementSimpleCommand);
        }

        public bool RequestLaserOn()
        {
            var laserOnCommand = new LaserOnCommand();
            return WriteResponse(laserOnCommand);
        }

        private void OnErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
        }

        /// <summary>
        /// Gathers the reply's raw bytes until the header's payload size says that all of it is here,
        /// which may take more than one read. Only the GetInfo, GetSimpleMeasurement and LaserOn ids
        /// are handled, any other first byte is ignored, and a reply that does not parse is not handed on.
        /// </summary>
        private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Reads only what is buffered now; the rest of a reply is appended on a later call.
            var read = new byte[_serialPort.BytesToRead];
            _serialPort.Read(read, 0, read.Length);
            _incomingResponse = Helpers.CombineBytes(new List<byte[]> { _incomingResponse, read });
            // Waits for the 4-byte header, then for the header plus the payload size held in byte
            // 2, so a payload size of 10 needs 14 bytes. Until then the bytes stay buffered and
            // the waiting flag stays set.
            if (_incomingResponse.Length < CommandConstants.PacketHeaderSize ||
                _incomingResponse.Length < CommandConstants.PacketHeaderSize + _incomingResponse[CommandConstants.PacketPayloadSizeOffset]) return;
            // The whole buffer is handed on, so any bytes past the packet that came in the same
            // read also go to the parser, and the buffer starts empty for the next reply.
            var data = _incomingResponse;
            _incomingResponse = new byte[0];
            // If no request has been sent, _requestSent still holds DateTime's default value and
            // this comes out very large.
            var requestResponseTimeMs = (DateTime.Now - _requestSent).TotalMilliseconds;

            // check the command id, and handle each response in it's own way.
            switch ((CommandTypes)data[CommandConstants.PacketIdOffset])
            {
                case CommandTypes.GetInfo:
                    {
                        var cmd = new GetInfoCommand();
                        if (!cmd.ParseResponse(data, this)) break;
                        cmd.RequestResponseTimeMs = requestResponseTimeMs;

                        // Handlers get a new GetInfoCommand built from the parsed one, with the
                        // response time set on it as well.
                        NotifyDeviceCommand?.Invoke(new GetInfoCommand(cmd)
                        {
                            RequestResponseTimeMs = requestResponseTimeMs
                        });
                        break;
                    }
                case CommandTypes.GetSimpleMeasurement:
                    {
                        var cmd = new MeasurementSimpleGetCommand();
                        if (!cmd.ParseResponse(data, this)) break;
                        cmd.RequestResponseTimeMs = requestResponseTimeMs;

                        var measurement = cmd.ToMeasurement();

                        // The measurement is passed on only when the laser did not move, the
                        // measurement did not fail and the command did not fail. Otherwise it is
                        // dropped, though the waiting flag is still cleared below.
                        if (!measurement.HasLaserMoved && !measurement.HasFailedMeasurement && !cmd.HasFailed)
                        {
                            NotifyDeviceCommand?.Invoke(cmd);
                        }

                        break;
                    }
                case CommandTypes.LaserOn:
                    {
                        var cmd = new LaserOnCommand();
                        if (!cmd.ParseResponse(data, this)) break;
                        cmd.RequestResponseTimeMs = requestResponseTimeMs;

                        NotifyDeviceCommand?.Invoke(cmd);

                        break;
                    }
            }

            // Clears the busy flag for every whole reply, including ids that were not handled, so the
            // next request can be sent.
            IsWaitingForResponse = false;
        }

        /// <summary>
        /// Refuses to send while a reply is still pending, for at most timeout milliseconds. Any
        /// exception during the send disconnects the device and returns false.
        /// </summary>
        private bool WriteResponse(IDeviceCommand command, int timeout = CommandConstants.MaximumResponseTimeout)
        {
            // With the default 5000 ms timeout, a call 3000 ms after the last send while still
            // waiting returns false. A call at 6000 ms sends anyway.
            if (IsWaitingForResponse && (DateTime.Now - _requestSent).TotalMilliseconds < timeout) return false;
            try
            {
                // The flag and time are set before the write, so a reply that arrives quickly
                // finds them already set; a failed send clears the flag through Disconnect.
                IsWaitingForResponse = true;
                var data = command.BuildRequest();
                _requestSent = DateTime.Now;
                // On a device that was never connected, _serialPort is null, so this throws and
                // the catch disconnects the device and returns false.
                if (!_serialPort.IsOpen) _serialPort.Open();

                _serialPort.Write(data, 0, data.Length);
                return true;
            }
            catch (Exception)
            {
                Disconnect();
            }

            return false;
        }

        public double ConvertLaserDistanceToCmWithOffset(uint laserDistance)
        {
            // Laser distance isn't measuring up
            if (laserDistance == 0) return 0;

            // A nonzero reading becomes centimetres plus the calibration offset: 12345 with a 0.5
            // cm offset gives 123.45 + 0.5 = 123.95.
            var laserCmMeasurement = laserDistance / OneTenthMilliMeterToCentimeter;

            return laserCmMeasurement + CalibrationLaserOffsetCm;
        }

        public double ConvertTicksToRadians(int ticks, bool shouldApplyHorizontalLevel = false)
        {
            // Readings below 32768 are negated and the rest become 65536 minus the reading, so 100
            // gives -100 and 40000 gives 25536.
            ticks = NormalizeTicks(ticks);
            // A raw 0, 32768 or 65536 normalizes to 0 or 32768, and each of these returns 0 here.
            if (ticks == 0 || ticks == MaxEncoderTicks) return 0;

            if (Math.Abs(ticks) > MaxEncoderTicks)
            {
                return 0.0;
            }

            if (shouldApplyHorizontalLevel)
            {
                ticks -= CalibrationYTicketOffset;
            }

            // Example: a raw 100 gives -100 ticks, or -0.01917 rad, which normalizing wraps to
            // about 6.26401 rad.
            return Geometry.NormalizeAngleRadians(ticks * CwEncoderTickPerRadian);
        }

        private int NormalizeTicks(int encoderValue)
        {
            return encoderValue < MaxEncoderTicks ? -encoderValue : 65536 - encoderValue;
        }

        public Point3D Create3DPoint(double azimuth, double altitude, double distanceCm)
        {
            var adjustedOffset = EncoderOffsetCombinedCm;

            var inclineDistance = -Math.Cos(altitude) * distanceCm;

            // The encoder offset and the incline distance act as the legs of a right triangle. The
            // angle whose sine is incline over the hypotenuse is then added to the azimuth.
            var distanceAdjustPrim = Math.Sqrt(adjustedOffset * adjustedOffset + inclineDistance * inclineDistance);
            var primAngleRadians = Math.Asin(inclineDistance / distanceAdjustPrim);

            // Example without calibration, at altitude 0, azimuth 0 and distance 100: the
            // hypotenuse is about 100.257 and the angle about -1.499 rad, so x = -7.174, y = 100
            // and z = 0.
            var x = -Math.Cos(azimuth + primAngleRadians) * distanceAdjustPrim;
            var y = -Math.Sin(azimuth + primAngleRadians) * distanceAdjustPrim;
            var z = -Math.Sin(altitude) * distanceCm;

            return new Point3D(x, y, z);
        }

        /// <summary>
        /// Codes not in the list fall through to a generic message, so 999 gives "999 Error
        /// (unknown), please contact support".
        /// </summary>
        public string GetFailedMeasurementError(uint ErrorCode)
        {
            return ErrorCode switch
            {
                0 => "No error",
                203 => "203: Internal Error (syntax), please contact support",
                211 => "211: Tracking measurement time too short",
                220 => "220: Internal Error (serial), please contact support",
                234 => "234: LaserDistance not in measurement range",
                252 => "252: Laser temperature too high",
                253 => "253: Laser temperature too low",
                255 => "255:Signal to low or distance not in range",
                256 => "256: Signal to high",
                257 => "257: Signal to Noise (SNR) too low (Background light too strong)",
                259 => "259:Internal Error (voltage), please contact support",
                260 => "260: Signal too unstable for measurement",
                284 => "284: Signal disturbance in the laser output",
                290 => "290: Signal disturbance in the sensor optic. e.g. laser output or receiver lens",
                _ => $"{ErrorCode} Error (unknown), please contact support"
            };
        }
    }
}
