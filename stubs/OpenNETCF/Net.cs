// Stand-in for OpenNETCF.Net (network adapters of the device): hands on to System.Net.NetworkInformation.
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace OpenNETCF.Net
{
    public enum AdapterType { Other, Ethernet }

    public class Adapter
    {
        readonly NetworkInterface nic;

        internal Adapter(NetworkInterface nic) { this.nic = nic; }

        public string Name { get { return nic.Name; } }
        public byte[] MacAddress { get { return nic.GetPhysicalAddress().GetAddressBytes(); } }

        public AdapterType Type
        {
            get { return nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet ? AdapterType.Ethernet : AdapterType.Other; }
        }

        public string CurrentIpAddress
        {
            get
            {
                foreach (UnicastIPAddressInformation address in nic.GetIPProperties().UnicastAddresses)
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                        return address.Address.ToString();
                return "0.0.0.0";
            }
        }

        /// <summary>
        /// Makes the adapter take up changed settings; the host's adapters keep theirs.
        /// </summary>
        public void RebindAdapter() { }
    }

    public class AdapterCollection : List<Adapter> { }

    public static class Networking
    {
        public static AdapterCollection GetAdapters()
        {
            AdapterCollection adapters = new AdapterCollection();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                adapters.Add(new Adapter(nic));
            return adapters;
        }
    }
}
