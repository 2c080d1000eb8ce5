using System;
using System.IO;
using System.Collections;
using nWebBox.DeviceProfiles;
using nRenmenoData.Slave;
using nWbLogging;
using static nRenmenoData.RenmenoData;

namespace nDataBase.Interface.RenmenoData
{
	/// <summary>
	/// DataBase interface for presentation of the WebBox as an virtual inverter.
	/// For logging technical components (e.g. IMK) the box has to be addressed using the 
	/// sun net bus adress 10.
	/// </summary>
	public class DBIF_SunnyBeam
	{
		nRenmenoData.Slave.RenmenoDataSlave mysds;

		public DBIF_SunnyBeam(RenmenoDataSlave sds)
		{
			mysds = sds;
			// Handlers must be attached before AddDevice so the slave can ask for channels and
			// data straight away.
			InitSlave();
		}

		private void InitSlave()
		{
			mysds.GetChannelList += new RenmenoDataSlave.SlaveEventHandler(HdlEvt_GetChannelList);
			mysds.GetChannelData += new RenmenoDataSlave.SlaveEventHandler(HdlEvt_GetChannelData);

			mysds.AddDevice(myDevInfo);
		}

		public void HdlEvt_GetChannelList(object sender, SlaveEventArgs seArgs)
		{
			mysds.AddChannelList(seArgs.DevInfo, myChInfoList);
		}
		
		public void HdlEvt_GetChannelData(object sender, SlaveEventArgs seArgs)
		{
			// When no device is online no channel data is added, so the virtual inverter gives no
			// spot values.
			if (IsPlantOnline())
				mysds.AddChannelData(seArgs.DevInfo, mySpotData);
		}

		private bool IsPlantOnline()
		{
			foreach(string devKey in cDataBase.DeviceKeys())
			{
				if (cDataBase.IsDeviceOnline(devKey)) return true;
			}

			return false;
		}
		
		private cDevInfo myDevInfo
		{
			get
			{
				cDevInfo di = new cDevInfo();
				di.DevType = "WebBox02";
				di.CInfoType = "WebBox02";
				// Throws if the hardware serial number is not a plain unsigned decimal.
				di.uiDevSn = UInt32.Parse(nWebBox.Info.cWebBox.HW_SerialNo);
				di.usNetAdr = 10;

				return di;
			}
		}

		private cChInfo[] myChInfoList
		{
			get 
			{
				ArrayList al = new ArrayList();
				cChInfo ch = new cChInfo();

				ch.bNo = 0;
				ch.usType = 2305;
				ch.usFormat = 257;
				ch.usLevel = 15; //normal user
				//textfield length always the same!
				ch.Name = "Pac            ";
				ch.Unit = "W      ";
				ch.fGain = 1; //stored to memory
				ch.fOffset = 0;
				al.Add(ch);

				ch = new cChInfo();
				ch.bNo = 1;
				ch.usType = 2308;
				ch.usFormat = 258;
				ch.usLevel = 15; //normal user
				//textfield length always the same!
				ch.Name = "E-Total        ";
				ch.Unit = "kWh    ";
				ch.fGain = 0.001f; // stored to memory
				ch.fOffset = 0;
				al.Add(ch);

				// Channel numbers 0 and 1 must match the order in which mySpotData writes its
				// values.
				cChInfo[] cia = (cChInfo[])al.ToArray(typeof(cChInfo));

				return cia;
			}
		}

		private byte[] mySpotData
		{
			// === SpotData
			get 
			{
				MemoryStream ms = new MemoryStream();
				BinaryWriter bw = new BinaryWriter(ms);

				// Pac is sent as watts in two bytes; the cast truncates, and values above 65535 do
				// not fit.
				bw.Write((ushort)cDataBase.PlantPower);
				// E-Total is sent as an integer scaled by 1000 and divided back by the gain of
				// 0.001, e.g. 12.345 kWh is sent as 12345.
				bw.Write((uint)(cDataBase.PlantEnergyTotal * 1000));
				bw.Flush();

				return ms.ToArray();
			}
		}
	}

}
