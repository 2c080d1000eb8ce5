/*
 * Reads and changes the wired network settings of the device through OpenNETCF adapter calls and
 * the registry. Each adapter lookup takes the first adapter whose type is Ethernet. MacAddress and
 * the WebBox branch of GetIPAddress read from that adapter. SetIPAddress writes the TCP/IP
 * registry values and then rebinds the adapter so they are applied. Off the WebBox, the IP address
 * comes from a DNS lookup of the host name, and SetIPAddress does nothing.
 */
using System;
using OpenNETCF.Net;
using System.Net;
using nHardware;
using OpenNETCF.Win32;

namespace nWbHardware.Comm
{
    public class Ethernet : IIpAdapter
    {
        private const string LANAdapterName = "LAN90001";

        public Ethernet()
        { }

        public string MacAddress
        {
            get
            {
                string address = "NO_ADAPTER";
                try
                {
                    Adapter adapter = GetAdapterByType();

                    // Formats the first six bytes as two-digit uppercase hex joined by dashes:
                    // bytes 0x00,0x1A,0x2B,0x3C,0x4D,0x5E give 00-1A-2B-3C-4D-5E. With no Ethernet
                    // adapter the result stays NO_ADAPTER.
                    if (adapter != null)
                        address = String.Format("{0:X2}-{1:X2}-{2:X2}-{3:X2}-{4:X2}-{5:X2}",
                            adapter.MacAddress[0], adapter.MacAddress[1], adapter.MacAddress[2],
                            adapter.MacAddress[3], adapter.MacAddress[4], adapter.MacAddress[5]);
                }
                catch (Exception ex)
                {
                    address = "EXCEPTION";
                    throw new ApplicationException("GetMacAddress FAILED!", ex);
                }
                return address;
            }
        }

        public string GetIPAddress()
        {
            string ip = IPAddress.Any.ToString();
            try
            {
                if (cHardware.IsWebBox)
                {
                    Adapter adapter = GetAdapterByType();
                    if (adapter != null)
                    {
                        ip = adapter.CurrentIpAddress;
                    }
                }
                else
                {
                    string strHostName = System.Net.Dns.GetHostName();
                    System.Net.IPHostEntry ipEntry = System.Net.Dns.GetHostEntry(strHostName);
                    // Takes the first resolved address, whatever its address family.
                    ip = ipEntry.AddressList[0].ToString();
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException("GetIPAddress FAILED!", ex);
            }
            return ip;
        }

        public void SetIPAddress(bool dhcp, string[] ipAddresses, string[] subNets, string[] gateways, string[] dns)
        {
            if (cHardware.IsWebBox)
            {
                RegistryKey key = Registry.LocalMachine.CreateSubKey("\\Comm\\LAN90001\\Parms\\TcpIp");
                // Stored as a DWORD 1 or 0. With DHCP on, the static address values already in the
                // key are left as they are.
                key.SetValue("EnableDHCP", dhcp == true ? (uint)1 : (uint)0);
                if (dhcp == false)
                {
                    if (dns != null) key.SetValue("DNS", dns);
                    if (gateways != null) key.SetValue("DefaultGateway", gateways);
                    // The address and mask arrays are written on every static setup, while DNS and
                    // gateway keep their old values when passed as null.
                    key.SetValue("IpAddress", ipAddresses);
                    key.SetValue("Subnetmask", subNets);
                }
                key.Close();

                Adapter adapter = GetAdapterByType();
                // The rebind applies the values written above. Without an Ethernet adapter they
                // are stored but not applied now.
                if (adapter != null) adapter.RebindAdapter();
            }
        }

        private static Adapter GetAdapterByType()
        {
            Adapter adapter = null;
            AdapterCollection adapters = Networking.GetAdapters();
            if (adapters != null)
            {
                foreach (Adapter adp in adapters)
                {
                    // Returns the first match in enumeration order. A null collection or no match
                    // gives null.
                    if (AdapterType.Ethernet == adp.Type)
                    {
                        adapter = adp;
                        break;
                    }
                }
            }
            return adapter;
        }

        private static Adapter GetAdapterByName(string adapterName)
        {
            Adapter adapter = null;
            AdapterCollection adapters = Networking.GetAdapters();
            foreach (Adapter adp in adapters)
            {
                // The name comparison ignores case.
                if (String.Compare(adp.Name, adapterName, true) == 0)
                {
                    adapter = adp;
                    break;
                }
            }
            return adapter;
        }
    }
}
