/*
 * Byte command ids sent to the device. A command casts its Id to a byte for the request, and each
 * Description attribute gives a readable label.
 */
using System.ComponentModel;
using System.Text;

namespace SoldeVel.Models.LANRITOR5x
{
    public enum CommandTypes : byte
    {
        [Description("Unknown")]
        Unknown = 0XFF,
        [Description("Get Device Info")]
        GetInfo = 0X00,
        [Description("Get Device Status")]
        GetStatus = 0X01,
        [Description("Get Device Calibration")]
        GetCalibration = 0X02,
        [Description("Take Measurement")]
        GetMeasurement = 0X03,
        [Description("Turn Laser On")]
        LaserOn = 0X04,
        [Description("Turn Laser Off")]
        LaserOff = 0X05,
        [Description("Reboot Device")]
        Reboot = 0X06,
        [Description("Power Down device")]
        PowerDown = 0X07,
        [Description("Encoder Reset")]
        EncoderReset = 0X08,
        [Description("Set Device Calibration")]
        SetCalibration = 0X09,
        /// <summary>
        /// Values are hexadecimal, so SetInfo is 16 and Echo 17, not 10 and 11, and GetGyro (0x0B)
        /// is 11.
        /// </summary>
        [Description("Set Device Info")]
        SetInfo = 0X10,
        [Description("Ping Pong")]
        Echo = 0X11,
        [Description("Get Gyro")]
        GetGyro = 0x0B,
        [Description("Get Encoders")]
        GetEncoders = 0x15,
        [Description("Tracking Measurement")]
        GetTrackingMeasurement = 0x17,
        [Description("BCI Pattern")]
        GetPattern = 0x18,
        [Description("BCI Pattern2")]
        GetPattern2 = 0x19,
        [Description("Tracking Only Measurement")]
        GetTrackingOnlyMeasurement = 0x20,
        [Description("Take Simple Measurement")]
        GetSimpleMeasurement = 0x31,
        [Description("Get Laser Temperature")]
        GetLaserTemperature = 0x32,
        [Description("Get Laser Signal")]
        GetLaserSignal = 0x33,
        [Description("Get Dimextix Serial")]
        GetDimetixSerial = 0x34

    }
}
