// A plain stand-in for WMI (System.Management), which only Windows has; src/SoldeVel.csproj uses it on every
// other system. It answers the one query that Discovery makes: each entry named COM<n> in the working directory
// (the link that stubs/DeviceStandIn makes, or any serial port linked there) is a Win32_PnPEntity with the
// Caption "USB Serial Port (COM<n>)".

using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _query;

        public ManagementObjectSearcher(string query)
        {
            _query = query;
        }

        public ManagementObjectCollection Get()
        {
            if (_query != "SELECT * FROM Win32_PnPEntity")
                throw new NotSupportedException($"The WMI stand-in does not answer: {_query}");

            return new ManagementObjectCollection(Directory.GetFileSystemEntries(".").Select(Path.GetFileName)
                .Where(x => Regex.IsMatch(x, @"^COM\d+$")).Select(x => new ManagementObject($"USB Serial Port ({x})")));
        }

        // The stand-in holds nothing to release; Discovery disposes the searcher, its results and each object as WMI's need.
        public void Dispose() { }
    }

    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        public ManagementObjectCollection(IEnumerable<ManagementObject> objects) : base(objects) { }

        public void Dispose() { }
    }

    public class ManagementObject : IDisposable
    {
        private readonly string _caption;

        public ManagementObject(string caption)
        {
            _caption = caption;
        }

        public object this[string propertyName] =>
            propertyName == "Caption" ? _caption : throw new NotSupportedException($"The WMI stand-in has no {propertyName}");

        public void Dispose() { }
    }
}
