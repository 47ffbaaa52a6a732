/*
 * Contract for device commands: build the request bytes, parse the reply with the device's help,
 * and expose the name, id, error text and fields as name/value pairs.
 */
using SoldeVel.Models.LANRITOR5x;
using System;
using System.Collections.Generic;

namespace SoldeVel.Models.Devices.LANRITOR5x.Commands
{
    public interface IDeviceCommand
    {
        string Name { get; }
        CommandTypes Id { get; }
        string LastError { get; set; }
        string PacketDetails { get; set; }
        bool ParseResponse(byte[] packet, IDevice device);
        byte[] BuildRequest();
        List<Tuple<string, string>> PropertiesToKeyValueList();        
    }
}
