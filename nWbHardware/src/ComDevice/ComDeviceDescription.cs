/*
 * Holds a serial port device's description: the constructor stores an id, name, description and
 * port name, and the read-only properties return them unchanged to IComDevice callers.
 */
using OpenNETCF.Win32;

namespace nWbHardware.ComDevice
{
	internal class ComDevice : nHardware.IComDevice
	{
		private nHardware.ComDeviceId m_id;
		private string m_name;
		private string m_description;
		private string m_portName;
		
		public ComDevice(nHardware.ComDeviceId id, string name, string description, string portname)
		{
			m_id = id;
			m_name = name;
			m_description = description;
			m_portName = portname;
		}
		
		public nHardware.ComDeviceId Id
		{
			get { return m_id; }
		}
		public string Name
		{
			get { return m_name; }
		}
		public string Description
		{
			get { return m_description; }
		}
		public string PortName
		{
			get { return m_portName; }
		}
	}
}
