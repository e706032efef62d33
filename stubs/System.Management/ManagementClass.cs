// Stand-in for Windows' WMI (System.Management), which Mono does not implement.
// It answers only the class that methods.getInternalIp() asks for,
// Win32_NetworkAdapterConfiguration, with this machine's adapters as
// System.Net.NetworkInformation reports them: IPEnabled, IPAddress and DefaultIPGateway.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace System.Management
{
    public class ManagementClass
    {
        private readonly string className;

        public ManagementClass(string path)
        {
            className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            // In this stub, any class name other than Win32_NetworkAdapterConfiguration throws
            // NotSupportedException, while WMI returns the instances of that class.
            if (className != "Win32_NetworkAdapterConfiguration")
                throw new NotSupportedException(className);
            List<ManagementObject> adapters = new List<ManagementObject>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                IPInterfaceProperties ipp = nic.GetIPProperties();
                // WMI lists IPv4 addresses before IPv6 ones.
                string[] ips = ipp.UnicastAddresses.Select(u => u.Address)
                    .OrderBy(a => a.AddressFamily == AddressFamily.InterNetwork ? 0 : 1)
                    .Select(a => a.ToString()).ToArray();
                string[] gateways = ipp.GatewayAddresses.Select(g => g.Address.ToString()).ToArray();
                Dictionary<string, object> properties = new Dictionary<string, object>();
                properties["IPEnabled"] = ips.Length > 0 && nic.OperationalStatus != OperationalStatus.Down;
                properties["IPAddress"] = ips.Length > 0 ? ips : null;
                properties["DefaultIPGateway"] = gateways.Length > 0 ? gateways : null;
                adapters.Add(new ManagementObject(properties));
            }
            return new ManagementObjectCollection(adapters);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> list)
        {
            objects = list;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObject : IDisposable
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> values)
        {
            properties = values;
        }

        public object this[string propertyName]
        {
            // In this stub, a property that was not filled in throws KeyNotFoundException, unlike
            // WMI, whose indexer throws ManagementException.
            get { return properties[propertyName]; }
        }

        public void Dispose()
        {
        }
    }
}
