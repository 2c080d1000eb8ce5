using System;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Collections.Generic;

using RENMENO.Net.OdbCom;

namespace RENMENO.Net.RemoteOdb2
{
	/// <summary>
	///  Writer for exporting ODB device content as XML
	/// </summary>
	public class OdbXmlWriter
	{
		/// <summary>
		/// The writer always reads through the shared ODB2 instance, never through a per-client
		/// one.
		/// </summary>
		ODB2 _odb;
        /// <summary>
        /// Object ids in this list are skipped for every device; a duplicate entry has no extra
        /// effect.
        /// </summary>
        System.Collections.Generic.List<UInt16> _exportRestrictionFilter;
	
		/// <summary>
		/// Default constructor
		/// </summary>
		public OdbXmlWriter()
		{
			_odb = ODB2.Instance;
            SetUpRestrictionFilter();
		}

        /// <summary>
        /// Constructor which optionally excludes communication and diagnosis objects from the export
        /// </summary>
        /// <param name="shortVersion">true to exclude communication and diagnosis objects</param>
        public OdbXmlWriter(bool shortVersion)
        {
            _odb = ODB2.Instance;
            SetUpRestrictionFilter();

            // Short export adds communication, flash and diagnosis objects to the base filter,
            // which always holds RegFilterMask.
            if (shortVersion)
            {
                _exportRestrictionFilter.Add((UInt16)odb_Object.ObjectId.WebboxWANCommunication); /// 0x5d00
                _exportRestrictionFilter.Add((UInt16)odb_Object.ObjectId.RDComFlashMemory); /// 0x6d00
                _exportRestrictionFilter.Add((UInt16)odb_Object.ObjectId.DCDeviceBindsOfAC); /// 0x7000
                _exportRestrictionFilter.Add((UInt16)odb_Object.ObjectId.DiagnosisConnectionUser); /// 0x7010
                _exportRestrictionFilter.Add((UInt16)odb_Object.ObjectId.DiagnosisUserReconnectHours); /// 0x7012
                _exportRestrictionFilter.Add((UInt16)odb_Object.ObjectId.DiagnosisUserSendMail); /// 0x7014
                _exportRestrictionFilter.Add((UInt16)odb_Object.ObjectId.DiagnosisUserFTPUpload); /// 0x7016
                _exportRestrictionFilter.Add((UInt16)odb_Object.ObjectId.DiagnosisConnectDaily); /// 0x7020
            }
        }


        /// <summary>
        /// Replaces the filter list, so it must run before any id is added in the constructor.
        /// </summary>
        private void SetUpRestrictionFilter()
        {
            _exportRestrictionFilter = new List<UInt16>()
            {
                /// The object regFilterMask (0xfffd) must not be exported. Other adapter
                /// may allow or disallow the usage of this object/register
                (UInt16)odb_Object.ObjectId.RegFilterMask, /// 0xfffD 
            };
        }

		
		/// <summary>
		/// Initialize the passed XmlTextWriter and write the common header.
		/// </summary>
		static XmlTextWriter WriteOdbHead(string fileName)
		{
			XmlTextWriter writer = null;

			try
			{ 
				// ASCII is enough here because record data is written as BinHex and ids as hex
				// digits.
				writer = new XmlTextWriter(fileName, System.Text.Encoding.ASCII);
				writer.Formatting = Formatting.Indented;

				writer.WriteStartDocument(); 
				writer.WriteStartElement("odb");
			}
			catch (Exception)
			{
				throw;
			}

			return writer;
		}
		
		/// <summary>
		/// Write the closing tags and end the document
		/// </summary>
		static void WriteOdbFooter(XmlTextWriter writer)
		{
			/// Close the main element and the document
			try
			{
				writer.WriteEndElement();
				writer.WriteEndDocument();
				writer.Flush();
				writer.Close();
			}
			catch (Exception)
			{
				throw;
			}
		}


		/// <summary>
		/// Writes the whole ODB2 structure
		/// </summary>
		/// <param name="filename">Complete path for the output file</param>
		/// <returns>true, if the export was successful</returns>
		public bool WriteOdb(string filename)
		{
			/// No exceptions thrown => we assume it was ok
			bool result = false;
			// A header failure propagates before any device is read, so no footer is written.
			XmlTextWriter writer = null;

			try
			{
				writer = WriteOdbHead(filename);
			}
			catch(Exception)
			{
				throw;
			}

			UInt16[] devList;
			UInt32[] snList;

			// The device and serial lists are indexed in parallel; devList[i] belongs to
			// snList[i].
			ODB2.Instance.GetDeviceList(Session.SessionID, out devList, out snList);


			try
			{
				// Iterate all devices
				for (int devId = 0; devId < devList.Length; devId++)
                {
                    // A device that reports failure stops the whole export, and later devices are
                    // not written.
                    if (!WriteDevice(writer, devList[devId], snList[devId]))
                    {
                        break;
                    }
				} // for devId

                // Set even when the loop stopped early, so the return value only reports that no
                // exception occurred.
                result = true;
			} // try
			catch(Exception)
			{
				throw;
			} // catch
			finally
			{
				// Runs on success and on exception, so the root element is closed and the file
				// flushed and closed in both cases.
				OdbXmlWriter.WriteOdbFooter(writer);
			}

			return result;
		}


		/// <summary>
		/// Writes the device begin element and attributes, triggers the scanning of 
		/// all objects and writes the device end element
		/// </summary>
		/// <param name="writer">Baseclass to write xml items</param>
		/// <param name="devSId">Device ID</param>
		/// <param name="devSN">Device serial number</param>
		/// <returns>true if the writing was successful, false otherwise</returns>
		protected virtual bool WriteDevice(XmlTextWriter writer, UInt16 devSId, UInt32 devSN)
		{
			Boolean result = true;
			try
			{
				// Start device node
				writer.WriteStartElement("device");
				// The device id attribute combines the ODB id and the serial number into one
				// string.
				writer.WriteAttributeString("id", RemoteOdbUtils.DeviceId(devSId, devSN));

				// Get list of objects for this device
				UInt16[] objList;
				ODB2.Instance.GetObjectList(Session.SessionID, devSId, devSN , out objList);

				// Iterate all objects
                foreach (UInt16 currObjId in objList)
                {
                    // Filtered objects still count towards the result below, so a device with only
                    // filtered objects returns true.
                    if (!_exportRestrictionFilter.Contains(currObjId))
                    {
                        if (!WriteObject(writer, devSId, devSN, currObjId))
                        {
                            break;
                        }
                    }

					// Stays true for a device with an empty object list, so WriteOdb
					// continues with the next device.
					result = true;
				} // for j
			} // try
			catch(Exception)
			{
				throw;
			} // catch
			finally
			{
				// finish device node
				writer.WriteEndElement();
			}

			return result;
		}

		/// <summary>
		/// Writes the object begin element and attributes, triggers the scanning of 
		/// all records and writes the object end element
		/// </summary>
		/// <param name="writer">Baseclass to write xml items</param>
		/// <param name="devSId">Device ID</param>
		/// <param name="devSN">Device serial number</param>
		/// <param name="objectId">Object ID</param>
		/// <returns>true if the writing was successful, false otherwise</returns>
		protected virtual bool WriteObject(XmlTextWriter writer, UInt16 devSId, UInt32 devSN, UInt16 objectId)
		{
			uint[] lriList = null;
			odb_ObjectStruct objStruct;
	
			// Get object information	
			_odb.GetObjectInfo( Session.SessionID, devSId, devSN, objectId, out objStruct );

			try
			{
				// Start object node
				writer.WriteStartElement("object");
				// Object ids are written as four lowercase hex digits, e.g. 0x5d00 gives "5d00".
				writer.WriteAttributeString("id", String.Format(CultureInfo.InvariantCulture, "{0:x4}", objectId));
				writer.WriteAttributeString("format", Convert.ToString(objStruct.RecForm, CultureInfo.InvariantCulture));
				writer.WriteAttributeString("records", Convert.ToString(objStruct.RecCnt, CultureInfo.InvariantCulture));
				writer.WriteAttributeString("recsize", Convert.ToString(objStruct.RecSize, CultureInfo.InvariantCulture));
				writer.WriteAttributeString("read", Convert.ToString(objStruct.RdAcc, CultureInfo.InvariantCulture));
				writer.WriteAttributeString("write", Convert.ToString(objStruct.WrAcc, CultureInfo.InvariantCulture));

		
				// check if the particular object has LRIs, instead of selecting the group by recordid 
				if (objStruct.HasLRIs)
				{
					// Use LRIList from device
					if (RemoteOdbUtils.GetLriListFromObject(devSId, devSN, objectId, ref lriList) && lriList != null)
					{
                        /// The LRIList contains duplicate LRIs. To avoid duplicate exports and a
                        /// bunch of lowlevel ODB requests we filter out the duplicates.
                        List<UInt32> reductedLriList = new List<UInt32>();
                        // Linear Contains makes this quadratic in list length; order of first
                        // occurrence is kept.
                        foreach (UInt32 lri in lriList)
                        {
                            if (!reductedLriList.Contains(lri))
                            {
                                reductedLriList.Add(lri);
                            }
                        }

						// Iterate all LRI records of the reduced list
						foreach (uint currLri in reductedLriList)
						{
                            // A record that cannot be read stops the remaining records of this
                            // object, but the object is still closed and counted as written.
                            if (!WriteRecord(writer, devSId, devSN, objectId, currLri, objStruct.RecSize))
                            {
                                break;
                            }
						} // foreach (uint currLri in reductedLriList)	
					}
				} //  if (objStruct.HasLRIs)
				else
				{
					// Iterate all records
					for (uint recordId = 0; recordId < objStruct.RecCnt; recordId++)
					{
                        if (!WriteRecord(writer, devSId, devSN, objectId, recordId, objStruct.RecSize))
                        {
                            break;
                        }
					}		
				}
			} // try
			catch (Exception)
			{
				throw;
			} // catch
			finally
			{
				// finish object node
				writer.WriteEndElement();
			}

			// Always true, so a failing object never stops the device loop.
			return true;
		}



		/// <summary>
		/// Reads the specified record from the device and writes it to the xml element. 
		/// It also checks if the record can be read and if the size of the returned data
		/// block is bigger than the specified size of the record. In such case it splits
		/// the data to records of the required size.
		/// </summary>
		/// <param name="writer">XML writer object</param>
		/// <param name="devSId">The ODB identification of the device</param>
		/// <param name="devSN">The serial number of the device</param>
		/// <param name="objectId">Object ID</param>
		/// <param name="recordId">Record Number</param>
        /// <param name="recSize">Size of each record</param>
		/// <returns>true if the record was exported. false in any error case</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
        protected virtual bool WriteRecord(XmlTextWriter writer, UInt16 devSId, UInt32 devSN, UInt16 objectId, UInt32 recordId, UInt32 recSize)
        {
            UInt16 recHdl = 0;
            UInt32 readStartId = 0;
            UInt32 readEndId = 0;
			UInt32 readRecSize = 0;
            readRecSize = recSize;

            /// object info of given object in the device
            odb_ObjectStruct objStruct;
            short result;
			byte[] data = null;


		    /// Get information about the given object type
			_odb.GetObjectInfo(Session.SessionID, devSId, devSN, objectId, out objStruct);

			// Reads exactly one record: start and end are both recordId; the device may widen the
			// range and its record size through the ref values.
			result = _odb.BeginOperation(Session.SessionID, devSId, devSN, objectId, 15, 0, recordId, recordId, ref recHdl, ref readStartId, ref readEndId, ref readRecSize);

			if (result < 0)
                return false;

            /// ----------------------------------------------------------------------        
            /// The following case can occur when you try to access other LRIs than the 
            /// ODB container states.
            /// ----------------------------------------------------------------------        
            // if ODBStatus is RD_ACC_ERROR
			if ((readStartId == 0xffffffff && readEndId == 0xffffffff) || result == 6)
			{
				// The operation handle must be released even when nothing is read.
				_odb.EndOperation(Session.SessionID, recHdl);
				return false;
			}
         
            // Record count times size, e.g. size 8 and range 3..5 gives 8 * 3 = 24 bytes.
            uint dataSize = readRecSize * (readEndId - readStartId + 1);
            // The handle is ended right after this read, whatever its result.
            result = _odb.ReadRec(Session.SessionID, recHdl, readStartId, readEndId, 0, uint.MaxValue, ref data, dataSize, ref dataSize);

            _odb.EndOperation(Session.SessionID, recHdl);

            if (result < 0)
				return false;
            
			if(data.Length > 0)
		    {
				try
                {
					/// If the returned record is bigger than the specified record size. Split it
					/// into records
					if (data.Length > readRecSize)
					{		
						// Split it to index records
                        int recCount = data.Length / (int)readRecSize;
                        // Integer division: with 24 bytes and size 8 gives three slices of 8;
                        // trailing bytes left over by the split are not written.
                        int recLength = data.Length / recCount ;
                        for (int j = 0; j < recCount; j++)
						{
							// Start the individual record node with the specified id
							writer.WriteStartElement("record");
							// Every slice carries the same requested id, written as eight hex
							// digits.
							writer.WriteAttributeString("id", String.Format(CultureInfo.InvariantCulture, "{0:x8}", recordId));
							writer.WriteBinHex(data, j * recLength, recLength);
							// End the individual record node
							writer.WriteEndElement();	
						}
					}
					else
					{
						// Record is same size as specified or smaller (this should not happen)
						// Just dump the data to the record node
						writer.WriteStartElement("record");
						writer.WriteAttributeString("id", String.Format(CultureInfo.InvariantCulture, "{0:x8}", recordId));
						writer.WriteBinHex(data, 0, data.Length);
						writer.WriteEndElement();	

					}

			      } // try
	              catch(Exception)
	              {
	                throw;
	              } // catch
		  }
          return true;
        }
	}
}
