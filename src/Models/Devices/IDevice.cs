/*
 * Contract for a connected instrument. Commands call its conversion and error-text methods while
 * parsing replies, and callers use it to connect, send requests and receive parsed commands
 * through NotifyDeviceCommand.
 */
namespace SoldeVel.Models.Devices
{
    public interface IDevice
    {
        event LANRITOR5x.Device.ReceivedDeviceCommand NotifyDeviceCommand;

        string ComPort { get; }
        bool IsConnected { get; }
        bool IsWaitingForResponse { get; } 
        
        bool Connect();
        void Disconnect();
        bool RequestGetInfo();
        bool RequestGetMeasurement();   
        bool RequestLaserOn();
        
        double ConvertLaserDistanceToCmWithOffset(uint laserDistance);
        /// <summary>
        /// Measurement parsing passes true only for the vertical encoder.
        /// </summary>
        double ConvertTicksToRadians(int ticks, bool shouldApplyHorizontalLevel = false);
        Point3D Create3DPoint(double azimuth, double altitude, double distanceCm); 
        string GetFailedMeasurementError(uint ErrorCode);   
    }
}
