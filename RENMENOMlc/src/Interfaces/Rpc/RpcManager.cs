/*
 * Answers JSON remote-procedure requests given as text and returns the reply as JSON text.
 * GetRpcResponse pulls proc, id, version and format out with regular expressions, deserializes the
 * request into the type that proc needs, and hands it to PerformRequest, which dispatches to one
 * handler per proc. Each handler reads records through ODB2.Instance and the ReadOdb overloads and
 * builds a JsonResponse. Handlers keep their last response and its read time in static fields.
 * While RpcUtils.OdbCanBeAccessed returns false for that time, they return the kept response with
 * the new id instead of reading again. Failures along the way become JsonResponseError objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using RENMENO.Data.Odb.AccessLayer;
using RENMENO.Data.Odb.Types;
using RENMENO.Data.Odb.Types.Generated;
using static RENMENO.Data.Xml.Transformation.ContentGenerator;
using LitJson;
using RENMENO.Net.RemoteOdb2;

namespace RENMENO.Mlc.Interfaces.Rpc
{
    /// <summary>
    /// Every member is static, so the cached responses and timestamps below are shared by all
    /// callers in the process. A cached response object is changed in place when its id is
    /// overwritten for a later request.
    /// </summary>
    internal class RpcManager
    {
	    /// <summary>
	    /// Read times per device key, the hex "ssss:nnnnnnnn" text built by GetDevices.
	    /// GetProcessDataChannels reuses a cached entry only when both this dictionary and
	    /// LastGetProcessDataChannelsResponses hold the key.
	    /// </summary>
	    private static readonly Dictionary<string, DateTime> LastGetProcessDataChannelsRequestTimes = new Dictionary<string, DateTime>();
	    private static readonly
	    	Dictionary<string, JsonResponse<Hashtable>> LastGetProcessDataChannelsResponses =
		        new Dictionary<string, JsonResponse<Hashtable>>();
	    
	    /// <summary>
	    /// MinValue marks "never read", but it is the null check on the matching response field
	    /// that forces the first read.
	    /// </summary>
	    private static DateTime _lastGetDevicesRequestTime = DateTime.MinValue;
	    private static JsonResponse<JsonGetDevicesResponseResult> _lastGetDevicesResponse;
	    
	    private static DateTime _lastGetPlantOverviewRequestTime = DateTime.MinValue;
	    private static JsonResponse<JsonGetPlantOverviewResponseResult> _lastGetPlantOverviewResponse;
	    
	    /// <summary>
	    /// One slot for GetProcessData, not one per device set: a request for different devices
	    /// replaces both the cached response and its time.
	    /// </summary>
	    private static DateTime _lastGetProcessDataRequestTime = DateTime.MinValue;
	    private static JsonResponse<JsonGetProcessDataResponseResult> _lastGetProcessDataResponse;
	    
	    
		/// <summary>
		/// Ten seconds, the window passed to RpcUtils.OdbCanBeAccessed together with each stored
		/// read time.
		/// </summary>
		private static readonly TimeSpan OdbAccessTimeSpan = new TimeSpan(0, 0, 0, 10);


	    /// <summary>
	    /// Turns request text into a reply in two guarded phases. First the header fields are
	    /// checked; failures there give errors with an empty proc and id "4294967295". Then the
	    /// request is deserialized by proc. Only after both phases does PerformRequest run the
	    /// handler.
	    /// </summary>
	    public static string GetRpcResponse(string request)
        {
	    	JsonRequestBase requestData = null;
	    	string proc;

			try
	        {
		        // The patterns accept spaces around the colon but require each value to be a
		        // quoted string. The id must be quoted digits, so "id":"17" gives "17" while
		        // "id":17 gives no match. In the version pattern the dot matches any character,
		        // but the exact comparison below still demands "1.0".
		        Regex procRegex = new Regex(@"""proc""( )*:( )*""(?<Request>([0-9a-zA-Z-_])+)""");
		        Regex idRegex = new Regex(@"""id""( )*:( )*""(?<ID>[0-9]+)""");
		        Regex versionRegex = new Regex(@"""version""( )*:( )*""(?<Version>[0-9]+.[0-9]+)""");
		        Regex formatRegex = new Regex(@"""format""( )*:( )*""(?<Format>([0-9a-zA-Z-_])+)""");

		        Match procMatch = procRegex.Match(request);
		        Match versionMatch = versionRegex.Match(request);
		        Match formatMatch = formatRegex.Match(request);
		        Match idMatch = idRegex.Match(request);

		        // A group from a failed match converts to an empty string, so a missing field does
		        // not throw here. A missing version leads to the "Version is not supported" reply,
		        // and a missing id is echoed back as empty.
		        proc = procMatch.Groups["Request"].ToString();
		        string version = versionMatch.Groups["Version"].ToString();
		        string format = formatMatch.Groups["Format"].ToString();
		        string id = idMatch.Groups["ID"].ToString();

				// Version is checked before format, so a request wrong in both reports only the
				// version.
				if(version != "1.0")
				{
					return JsonMapper.ToJson(new JsonResponseError(proc, id, "Version is not supported"));
				}

				if(format != "JSON")
				{
					return JsonMapper.ToJson(new JsonResponseError(proc, id, "Format is not supported"));
				}
	        }
	        catch (Exception)
	        {
		        // The id is unknown at this point, so uint.MaxValue ("4294967295") marks the error
		        // reply, with an empty proc.
		        return JsonMapper.ToJson(new JsonResponseError(string.Empty, UInt32.MaxValue.ToString(), "Unknown Error"));
	        }

	        try
	        {
		        // The proc picks the concrete request type, and PerformRequest later casts to
		        // exactly these types. A case added here needs the matching type and cast there.
		        // GetPlantOverview and GetDevices carry no parameters and use the base type.
		        switch (proc)
		        {
			        case "GetProcessDataChannels":
				        try
				        {
					        requestData = JsonMapper.ToObject<JsonRequest<JsonGetProcessDataChannelsRequestParams>>(request);
				        }
				        catch (JsonException)
				        {
					        // Mapper errors are replaced by one fixed message, which the catch
					        // below turns into the reply text.
					        throw new Exception("Invalid Json request!");
				        }
				        break;
			        case "GetProcessData":
						try
						{
							requestData = JsonMapper.ToObject<JsonRequest<JsonGetProcessDataRequestParams>>(request);
						}
						catch (JsonException)
						{
							throw new Exception("Invalid Json request!");
						}
				        break;
					case "GetPlantOverview":
					case "GetDevices":
						try
						{
							requestData = JsonMapper.ToObject<JsonRequestBase>(request);
						}
						catch (JsonException)
						{
							throw new Exception("Invalid Json request!");
						}
				        break;
			        default:
				        throw new Exception("Unknown proc!");
		        }
	        }
	        catch (Exception serializationException)
	        {
		        // Error replies from this phase also use an empty proc and id "4294967295", even
		        // when the header regexes found a real id.
		        if (serializationException.Message != null)
		        {
			        return
				        JsonMapper.ToJson(new JsonResponseError(string.Empty, UInt32.MaxValue.ToString(),
				                                                serializationException.Message));
		        }
	        }
			
			return PerformRequest(requestData);
        }

	    /// <summary>
	    /// Lists the devices known to the session and drops entry 0 as the local device. It then
	    /// reads a name record for each remaining device to build key and name pairs.
	    /// </summary>
	    private static string GetDevices(string id)
	    {
			// Within the window the previous list is served again with only its id replaced, and
			// no device list is read.
			if(_lastGetDevicesResponse != null && !RpcUtils.OdbCanBeAccessed(_lastGetDevicesRequestTime, OdbAccessTimeSpan))
			{
				//Update the tag
				_lastGetDevicesResponse.id = id;
				return JsonMapper.ToJson(_lastGetDevicesResponse);
			}

			JsonResponse<JsonGetDevicesResponseResult> response = new JsonResponse<JsonGetDevicesResponseResult>("GetDevices", id);
			
			// The timestamp is stored before the read, so the window is measured from when reading
			// began.
			_lastGetDevicesRequestTime = DateTime.Now;
			ushort[] deviceListUshort;
		    uint[] deviceListUint;
			// The two arrays are parallel: entry i of each together addresses one device.
			short returnCode = ODB2.Instance.GetDeviceList(Session.SessionID, out deviceListUshort, out deviceListUint);
			if(returnCode<0)
			{
				// A negative return code raises a parameterless Exception, and PerformRequest puts
				// that exception's default message into the error reply.
				throw new Exception();
			}

		    // The result is sized for remote devices only: three list entries give 2 devices. One
		    // or zero entries give 0, and the loop below does not run.
		    response.result = deviceListUshort.Length > 0 ? new JsonGetDevicesResponseResult(deviceListUshort.Length - 1) : new JsonGetDevicesResponseResult(0);
			
			if(deviceListUshort.Length > 1)
			{
				//Start at 1 since the first entry is the local device
				for(int i = 1; i < deviceListUshort.Length; i++)
				{
					// Entry i lands at index i-1. The key prints the two ids as 4 and 8 lowercase
					// hex digits, so 0x7A and 0x12345 give "007a:00012345". GetProcessData and
					// GetProcessDataChannels split this text on ':' and parse each half as hex.
					FormatC1Str deviceName = ReadOdb<FormatC1Str>(new OdbAddress(0x5800, 0x821E00), deviceListUshort[i], deviceListUint[i]);
			    	response.result.devices[i-1] = new JsonDevice()
			    	{
			    		key = string.Format("{0:x4}:{1:x8}", deviceListUshort[i], deviceListUint[i]),
			    		name = deviceName.STR32.Value
			    	};
				}
			}

			// Cached only after every name read succeeded.
			_lastGetDevicesResponse = response;
			return JsonMapper.ToJson(response);
	    }


	    /// <summary>
	    /// Builds five fixed overview entries, at indexes 0 to 4, from records of the local device
	    /// (address 0, 0). They are grid power, energy today, total energy, a health text and, when
	    /// health is "Alm", a message text. The code relies on result.overview holding at least
	    /// five slots once the response is constructed.
	    /// </summary>
	    private static string GetPlantOverview(string id)
	    {
			if(_lastGetPlantOverviewResponse != null && !RpcUtils.OdbCanBeAccessed(_lastGetPlantOverviewRequestTime, OdbAccessTimeSpan))
			{
				//Update the tag
				_lastGetPlantOverviewResponse.id = id;
				return JsonMapper.ToJson(_lastGetPlantOverviewResponse);
			}


		    JsonResponse<JsonGetPlantOverviewResponseResult> plantResponse = new JsonResponse<JsonGetPlantOverviewResponseResult>("GetPlantOverview", id);
		    _lastGetPlantOverviewRequestTime = DateTime.Now;

		    // The three-argument overload with true reads a range of 256 LRIs starting at the
		    // given one.
		    FormatC0S32 curPower = ReadOdb<FormatC0S32>(0x5100, 0x263F00, true);
		    plantResponse.result.overview[0] = new JsonChannel
		                                       	{
		                                       		meta = "GriPwr",
													name = TagListTranslation.Translate("GridMs.TotW"),
													value = curPower.Sum.Value.ToString(),
													unit = "W"
												};
		    
			FormatC2 dayYield = ReadOdb<FormatC2>(0x5400, 0x262200, true);
		    // The record is divided by 1000 to give kWh, so 12345 becomes 12.345. ToString uses
		    // the current culture, which decides the decimal separator.
		    plantResponse.result.overview[1] = new JsonChannel
		                                       	{
		                                       		meta = "GriEgyTdy",
													name = TagListTranslation.Translate("Metering.DyWhOut"),
													value = (dayYield.Sum.Value / 1000.0).ToString(),
													unit = "kWh"
												};

		    FormatC2 totalYield = ReadOdb<FormatC2>(0x5400, 0x260100, true);
		    plantResponse.result.overview[2] = new JsonChannel
		                                       	{
		                                       		meta = "GriEgyTot",
													name = TagListTranslation.Translate("Metering.TotWhOut"),
													value = (totalYield.Sum.Value / 1000d).ToString(),     
													unit = "kWh"
												};


			// A state record lists tags with counts. The first tag with a nonzero count is taken
			// as current, and 0 means no tag is set.
			FormatC1State healthState = ReadOdb<FormatC1State>(0x5180, 0x214800, true);

			uint currentHealth = 0;
			foreach(C1TagEntry tagEntry in healthState.Tags)
			{
			    if (tagEntry.TagCnt.Value > 0)
			    {
				    currentHealth = tagEntry.Tag.Value;
					break;
			    }
			}
		    string healthText;
		    if (currentHealth == 0)
		    {
			    healthText = String.Empty;
		    }
		    else
		    {
				// With false, only the single LRI equal to the tag number is read, and its TagName
				// supplies the text.
				Format46 tagName = ReadOdb<Format46>(0x5D00, currentHealth, false);
				healthText = tagName.TagName.Value;
		    }
		    plantResponse.result.overview[3] = new JsonChannel
				                                   {
					                                   meta = "OpStt",
					                                   name = TagListTranslation.Translate("Operation.Health"),
					                                   value = healthText
				                                   };


		    // statusText, and so the Msg value, stays null unless the health text is exactly
		    // "Alm". In that case a second state record is scanned the same way for its first set
		    // tag.
		    string statusText = null;
			if(healthText== "Alm")
			{
				FormatC1State infoState = ReadOdb<FormatC1State>(0x5180, 0x414900, true);

				currentHealth = 0;
			    foreach(C1TagEntry tageEntry in infoState.Tags)
			    {
				    if (tageEntry.TagCnt.Value > 0)
				    {
					    currentHealth = tageEntry.Tag.Value;
					    break;
				    }
			    }

			    if (currentHealth == 0)
			    {
				    statusText = String.Empty;
			    }
			    else
			    {
					Format46 tagName = ReadOdb<Format46>(0x5D00, currentHealth, false);
					statusText = tagName.TagName.Value;
			    }
			}
		    plantResponse.result.overview[4] = new JsonChannel
		                                       	{
			                                       	meta = "Msg",
													name = TagListTranslation.Translate("Operation.Evt.Msg"),
			                                       	value = statusText
		                                       	};

			_lastGetPlantOverviewResponse = plantResponse;
			return JsonMapper.ToJson(plantResponse);
	    }
		
	    /// <summary>
	    /// Returns process data for each requested device in request order. For each device it
	    /// reads either the named channels or all of them through ReadChannels.
	    /// </summary>
	    private static string GetProcessData(string id, JsonGetProcessDataDevice[] devices)
	    {
			// Within the ten second window a matching request gets the cached body with its own id.
			if(_lastGetProcessDataResponse != null && !RpcUtils.OdbCanBeAccessed(_lastGetProcessDataRequestTime, OdbAccessTimeSpan))
			{
				// The cached and requested device lists must have equal length before keys and
				// channels are compared pair by pair.
				bool match = devices.Length == _lastGetProcessDataResponse.result.devices.Length;

				// The cache is reused only when the same device keys appear in the same order with
				// equal channel lists.
				if(match)
				{
					for(int i = 0; i < devices.Length; i++)
					{
						if(devices[i].key != _lastGetProcessDataResponse.result.devices[i].key)
						{
							match = false;
							break;
						}

						if(!RpcUtils.ChannelsAreEqual(devices[i].channels, _lastGetProcessDataResponse.result.devices[i].channels))
						{
							// A request that leaves channels null asks for everything. It still
							// matches a cached device whose channel count equals the number of
							// entries in RpcUtils.ProcessDataAddresses.
							if(devices[i].channels == null && _lastGetProcessDataResponse.result.devices[i].channels.Length == RpcUtils.ProcessDataAddresses.Count)
							{
								continue;
							}

							match = false;
							break;
						}
					}
				}

				if(match)
				{
					_lastGetProcessDataResponse.id = id;
					return JsonMapper.ToJson(_lastGetProcessDataResponse);
				}
			}


			// The nested initializer result = {...} sets devices on the result object the
			// constructor already created; it does not create a new result.
			JsonResponse<JsonGetProcessDataResponseResult> processDataResponse = new JsonResponse<JsonGetProcessDataResponseResult>("GetProcessData", id)
			                                                                     {
			                                                                     	result = {devices = new JsonDevice[devices.Length]}
			                                                                     };

		    //Get the time where the odb was read to check whether it changes
		    _lastGetProcessDataRequestTime = DateTime.Now;
			
			// The index keeps each output device at the same position as its request entry.
			int deviceIndex = 0;
			foreach(JsonGetProcessDataDevice device in devices)
			{
				processDataResponse.result.devices[deviceIndex] = new JsonDevice {key = device.key};
				// A key such as "007a:00012345" yields 0x7A and 0x12345. A key without ':' or with
				// non-hex text throws, and PerformRequest reports that as "Invalid parameters!".
				string[] deviceData = device.key.Split(':');
				ushort susyId = ushort.Parse(deviceData[0], NumberStyles.AllowHexSpecifier);
				uint serNr = uint.Parse(deviceData[1], NumberStyles.AllowHexSpecifier);
				
				//Read all channels or given ones
				if(device.channels == null)
				{
					// Null channels means every channel ReadChannels knows.
					processDataResponse.result.devices[deviceIndex].channels = ReadChannels(null, susyId, serNr).ToArray();
				}
				else
				{
					List<string> channelList = new List<string>();
					channelList.AddRange(device.channels);
					
					processDataResponse.result.devices[deviceIndex].channels = ReadChannels(channelList, susyId, serNr).ToArray();
				}
				deviceIndex++;
			}



		    // Stored even when the device set differs from the cached one, so the next cache check
		    // compares against this request.
		    _lastGetProcessDataResponse = processDataResponse;
		    return JsonMapper.ToJson(processDataResponse);
	    }


		/// <summary>
		/// Reports which known channels a device has by probing each channel's address with
		/// IsRecordAvailable. It returns them in a Hashtable keyed by the device key.
		/// </summary>
		private static string GetProcessDataChannels(string id, string device)
		{
			if(LastGetProcessDataChannelsResponses.ContainsKey(device) && LastGetProcessDataChannelsRequestTimes.ContainsKey(device))
			{
				if(!RpcUtils.OdbCanBeAccessed(LastGetProcessDataChannelsRequestTimes[device], OdbAccessTimeSpan))
				{
					// While the window is open, the cached list is returned with the new id.
					LastGetProcessDataChannelsResponses[device].id = id;
					return JsonMapper.ToJson(LastGetProcessDataChannelsResponses[device]);
				}

				// Both entries are removed because the Add below throws on a key that is already
				// present.
				LastGetProcessDataChannelsRequestTimes.Remove(device);
				LastGetProcessDataChannelsResponses.Remove(device);
			}
			// The time is stored before the ODB reads; a read that throws leaves a timestamp with no
			// response, which the next call for this device overwrites.
			LastGetProcessDataChannelsRequestTimes[device] = DateTime.Now;

			string[] deviceArr = device.Split(':');
			// Same hex parsing as GetProcessData; a malformed key throws here and becomes "Invalid
			// parameters!" in PerformRequest.
			ushort susiId = ushort.Parse(deviceArr[0], NumberStyles.AllowHexSpecifier);
			uint serNr = uint.Parse(deviceArr[1], NumberStyles.AllowHexSpecifier);

			List<string> currentChannels = new List<string>();
			// Channel names come from the description table but addresses come from the address
			// table, so every description key needs an address entry or the lookup throws.
			foreach(string channel in RpcUtils.ProcessDataDescriptions.Keys)
			{
				OdbAddress address = RpcUtils.ProcessDataAddresses[channel];
				if(IsRecordAvailable(susiId, serNr, address.ObjectId.ID, address.LRI.Value))
				{
					currentChannels.Add(channel);
				}
			}



			JsonResponse<Hashtable> processDataChannelsResponse = new JsonResponse<Hashtable>("GetProcessDataChannels", id)
			{
				result = new Hashtable {{device, currentChannels.ToArray()}}
			};

			// The response key is absent here: either it was removed above or it was never stored,
			// because a timestamp alone does not pass the cache check.
			LastGetProcessDataChannelsResponses.Add(device, processDataChannelsResponse);
			return JsonMapper.ToJson(processDataChannelsResponse);
		}

		/// <summary>
		/// Reads a description record from device 0, 0 at the object id one above the value's
		/// object, over the range starting at lri. It returns that record's Desc1 as a float.
		/// ReadChannels multiplies each raw value by this factor, so a raw 2345 with factor 0.001
		/// gives 2.345.
		/// </summary>
		private static float GetScaleFactor(ushort objectId, uint lri)
		{
			FormatDesc lriDescription = ReadOdb<FormatDesc>(new OdbAddress((ushort)(objectId + 1), lri), 0, 0);
			if(lriDescription == null)
			{
				return 1.0f;
			}
			return lriDescription.Desc1.toF32.Value;
		}

		/// <summary>
		/// Probes one LRI on the given device and reports only return code 0 as available. Positive
		/// codes count as missing here, whereas ReadOdb only rejects negative ones.
		/// </summary>
		private static bool IsRecordAvailable(ushort susyId, uint serNr, ushort objectId, uint lri)
		{

			uint byteCount = 0, accessAuthorization = 0;
			byte[] buffer = new byte[200];


			short returnCode = ODB2.Instance.Read(Session.SessionID,
			                                      susyId,
			                                      serNr,
			                                      objectId,
			                                      15, 
			                                      0,
			                                      lri,
			                                      lri,
			                                      0,
			                                      4,
			                                      ref buffer,
			                                      ref byteCount,
			                                      ref accessAuthorization);
			
			return returnCode == 0;
		}


		/// <summary>
		/// Dispatches a deserialized request to its handler, and any exception becomes a
		/// JsonResponseError carrying the request's own proc and id. A proc not listed leaves the
		/// empty string, but GetRpcResponse rejects such procs before this point.
		/// </summary>
		private static string PerformRequest(JsonRequestBase request)
		{
			string jsonResponse = string.Empty;
			
	        try
	        {
		        switch (request.proc)
		        {
			        case "GetPlantOverview":
				        jsonResponse = GetPlantOverview(request.id);
						break;
			        case "GetDevices":
				        jsonResponse = GetDevices(request.id);
						break;
			        case "GetProcessData":
				        // The cast holds because GetRpcResponse deserialized this exact type for
				        // this proc.
				        JsonRequest<JsonGetProcessDataRequestParams> getProcessDataRequest =
				        (JsonRequest<JsonGetProcessDataRequestParams>) request;
				        
				        if(getProcessDataRequest.param == null)
				        {
					        throw new Exception("No parameters supplied!");
				        }
				        
				        // Every failure inside the handler, from a bad key to a failed read,
				        // reaches the client only as "Invalid parameters!".
				        try
				        {
					        jsonResponse = GetProcessData(getProcessDataRequest.id, getProcessDataRequest.param.devices);
				        }
				        catch (Exception)
				        {
					        throw new Exception("Invalid parameters!");
				        }
						break;
			        case "GetProcessDataChannels":
						JsonRequest<JsonGetProcessDataChannelsRequestParams> getProcessDataChannelsRequest =
						(JsonRequest<JsonGetProcessDataChannelsRequestParams>) request;
						if (getProcessDataChannelsRequest.param == null)
						{
							throw new Exception("No parameters supplied!");
						}
						try
						{
							// Same wrapping as GetProcessData: any failure in the handler is
							// reported as "Invalid parameters!".
							jsonResponse = GetProcessDataChannels(request.id, getProcessDataChannelsRequest.param.device);
						}
						catch (Exception)
						{
							throw new Exception("Invalid parameters!");
						}
			    
						break;
		        }
	        }
	        catch (Exception requestException)
	        {
		        if (requestException.Message != null)
		        {
			        JsonResponseError errorResponse = new JsonResponseError(request.proc, request.id, requestException.Message);
			        jsonResponse = JsonMapper.ToJson(errorResponse);
		        }
	        }
			return jsonResponse;
		}


	    /// <summary>
	    /// Reads a fixed set of channels for one device, testing each name in this order. Output
	    /// order follows this code, not the request, and requested names it does not know are
	    /// skipped. Each value is the record's Avg or Sum times GetScaleFactor, written with the
	    /// current culture.
	    /// </summary>
	    private static List<JsonChannel> ReadChannels(ICollection<string> channels, ushort susyId, uint serNr)
	    {
		    List<JsonChannel> parseredChannels = new List<JsonChannel>();

			bool all = (channels == null);

		    if (all  || channels.Contains("Ipv"))
		    {
		    	// The address lookup throws if a channel name is missing from
		    	// RpcUtils.ProcessDataAddresses.
		    	FormatC0S32 ipv = ReadOdb<FormatC0S32>(RpcUtils.ProcessDataAddresses["Ipv"], susyId, serNr);
				float scaleFactor = GetScaleFactor(RpcUtils.ProcessDataAddresses["Ipv"].ObjectId.ID, RpcUtils.ProcessDataAddresses["Ipv"].LRI.Value);
		    	JsonChannel ipvChannel = new JsonChannel
		    	{
		    		meta = "Ipv",
					name = RpcUtils.ProcessDataDescriptions["Ipv"],
					unit = "A",
					value = (ipv.Avg.Value * scaleFactor).ToString()
		    	};

		    	parseredChannels.Add(ipvChannel);
		    }
		    if (all  || channels.Contains("Upv-Ist"))
		    {
				FormatC0S32 upvIst = ReadOdb<FormatC0S32>(RpcUtils.ProcessDataAddresses["Upv-Ist"], susyId, serNr);
				float scaleFactor = GetScaleFactor(RpcUtils.ProcessDataAddresses["Upv-Ist"].ObjectId.ID, RpcUtils.ProcessDataAddresses["Upv-Ist"].LRI.Value);
				JsonChannel upvIstChannel = new JsonChannel
				                            	{
				                            		meta = "Upv-Ist",
				                            		name = RpcUtils.ProcessDataDescriptions["Upv-Ist"],
				                            		unit = "V",
				                            		value = (upvIst.Avg.Value * scaleFactor).ToString()
				                            	};
				parseredChannels.Add(upvIstChannel);
			}
		    if (all  || channels.Contains("WindVel m/s"))
		    {
		    	// Unsigned averages are cast to float before scaling.
		    	FormatC0U32 windVel = ReadOdb<FormatC0U32>(RpcUtils.ProcessDataAddresses["WindVel m/s"], susyId, serNr);
				float scaleFactor = GetScaleFactor(RpcUtils.ProcessDataAddresses["WindVel m/s"].ObjectId.ID, RpcUtils.ProcessDataAddresses["WindVel m/s"].LRI.Value);
				JsonChannel windVelChannel = new JsonChannel()
				                             	{
				                             		meta = "WindVel m/s",
				                             		name = RpcUtils.ProcessDataDescriptions["WindVel m/s"],
				                             		unit = "m/s",
				                             		value = ((float)windVel.Avg.Value * scaleFactor).ToString()
				                             	};
				parseredChannels.Add(windVelChannel);
			}
		    if (all  || channels.Contains("TmpAmb C"))
		    {
		    	FormatC0S32 tmpAmb = ReadOdb<FormatC0S32>(RpcUtils.ProcessDataAddresses["TmpAmb C"], susyId, serNr);
				float scaleFactor = GetScaleFactor(RpcUtils.ProcessDataAddresses["TmpAmb C"].ObjectId.ID, RpcUtils.ProcessDataAddresses["TmpAmb C"].LRI.Value);
				JsonChannel tmpAmbChannel = new JsonChannel
				                            	{
				                            		meta = "TmpAmb C",
				                            		name = RpcUtils.ProcessDataDescriptions["TmpAmb C"],
				                            		unit = "°C",
				                            		value = (tmpAmb.Avg.Value * scaleFactor).ToString()
				                            	};
				parseredChannels.Add(tmpAmbChannel);
		    }
		    if (all  || channels.Contains("IntSolIrr"))
		    {
		    	FormatC0S32 intSolIrr = ReadOdb<FormatC0S32>(RpcUtils.ProcessDataAddresses["IntSolIrr"], susyId, serNr);
				float scaleFactor = GetScaleFactor(RpcUtils.ProcessDataAddresses["IntSolIrr"].ObjectId.ID, RpcUtils.ProcessDataAddresses["IntSolIrr"].LRI.Value);
				JsonChannel intSolIrrChannel = new JsonChannel
				                               	{
				                               		meta = "IntSolIrr",
				                               		name = RpcUtils.ProcessDataDescriptions["IntSolIrr"],
				                               		unit = "W/m^2",
				                               		value = (intSolIrr.Avg.Value * scaleFactor).ToString()
				                               	};
				parseredChannels.Add(intSolIrrChannel);
			}
		    if (all  || channels.Contains("Fac"))
		    {
		    	FormatC0U32 fac = ReadOdb<FormatC0U32>(RpcUtils.ProcessDataAddresses["Fac"], susyId, serNr);
				float scaleFactor = GetScaleFactor(RpcUtils.ProcessDataAddresses["Fac"].ObjectId.ID, RpcUtils.ProcessDataAddresses["Fac"].LRI.Value);
				JsonChannel facChannel = new JsonChannel
				                         	{
				                         		meta = "Fac",
				                         		name = RpcUtils.ProcessDataDescriptions["Fac"],
				                         		unit = "Hz",
				                         		value = ((float)fac.Avg.Value * scaleFactor).ToString()
				                         	};
				parseredChannels.Add(facChannel);
			}
		    if (all  || channels.Contains("Iac-Ist"))
		    {
		    	FormatC0U32 iacIst = ReadOdb<FormatC0U32>(RpcUtils.ProcessDataAddresses["Iac-Ist"], susyId, serNr);
				float scaleFactor = GetScaleFactor(RpcUtils.ProcessDataAddresses["Iac-Ist"].ObjectId.ID, RpcUtils.ProcessDataAddresses["Iac-Ist"].LRI.Value);
				JsonChannel iacChannel = new JsonChannel
				                         	{
				                         		meta = "Iac-Ist",
				                         		name = RpcUtils.ProcessDataDescriptions["Iac-Ist"],
				                         		unit = "A",
				                         		value = ((float)iacIst.Avg.Value * scaleFactor).ToString()
				                         	};
				parseredChannels.Add(iacChannel);
			}
		    if (all  || channels.Contains("Pac"))
		    {
		    	// Pac uses the record's Sum rather than its Avg.
		    	FormatC0S32 pac = ReadOdb<FormatC0S32>(RpcUtils.ProcessDataAddresses["Pac"], susyId, serNr);
				float scaleFactor = GetScaleFactor(RpcUtils.ProcessDataAddresses["Pac"].ObjectId.ID, RpcUtils.ProcessDataAddresses["Pac"].LRI.Value);
				JsonChannel pacChannel = new JsonChannel
				                         	{
				                         		meta = "Pac",
				                         		name = RpcUtils.ProcessDataDescriptions["Pac"],
				                         		unit = "W",
				                         		value = (pac.Sum.Value * scaleFactor).ToString()
				                         	};
				parseredChannels.Add(pacChannel);
			}
		    if (all  || channels.Contains("Riso"))
		    {
		    	FormatC0U32 riso = ReadOdb<FormatC0U32>(RpcUtils.ProcessDataAddresses["Riso"], susyId, serNr);
				float scaleFactor = GetScaleFactor(RpcUtils.ProcessDataAddresses["Riso"].ObjectId.ID, RpcUtils.ProcessDataAddresses["Riso"].LRI.Value);
		    	JsonChannel risoChannel = new JsonChannel
				                          	{
				                          		meta = "Riso",
				                          		name = RpcUtils.ProcessDataDescriptions["Riso"],
				                          		unit = "Ohm",
				                          		value = ((float)riso.Avg.Value * scaleFactor).ToString()
				                          	};
				parseredChannels.Add(risoChannel);
		    }
		    if (all  || channels.Contains("TmpMdul C"))
		    {
		    	FormatC0S32 tmpMdul = ReadOdb<FormatC0S32>(RpcUtils.ProcessDataAddresses["TmpMdul C"], susyId, serNr);
				float scaleFactor = GetScaleFactor(RpcUtils.ProcessDataAddresses["TmpMdul C"].ObjectId.ID, RpcUtils.ProcessDataAddresses["TmpMdul C"].LRI.Value);
				JsonChannel tmpMdulChannel = new JsonChannel
				                             	{
				                             		meta = "TmpMdul C",
				                             		name = RpcUtils.ProcessDataDescriptions["TmpMdul C"],
				                             		unit = "°C",
				                             		value = (tmpMdul.Avg.Value * scaleFactor).ToString()
				                             	};
				parseredChannels.Add(tmpMdulChannel);
		    }
		    if (all  || channels.Contains("h-On"))
		    {
		    	// The scaled value is divided by 3600 to give hours, so 7200 becomes 2.
		    	FormatC2 hOn = ReadOdb<FormatC2>(RpcUtils.ProcessDataAddresses["h-On"], susyId, serNr);
				float scaleFactor = GetScaleFactor(RpcUtils.ProcessDataAddresses["h-On"].ObjectId.ID, RpcUtils.ProcessDataAddresses["h-On"].LRI.Value);
				JsonChannel hOnChannel = new JsonChannel
				                         	{
				                         		meta = "h-On",
				                         		name = RpcUtils.ProcessDataDescriptions["h-On"],
				                         		unit = "h",
				                         		value = (hOn.Sum.Value * scaleFactor / 60.0f / 60.0f).ToString()
				                         	};
				    parseredChannels.Add(hOnChannel);
		    }
		    if (all  || channels.Contains("h-Total"))
		    {
		    	FormatC2 hTotal = ReadOdb<FormatC2>(RpcUtils.ProcessDataAddresses["h-Total"], susyId, serNr);
				float scaleFactor = GetScaleFactor(RpcUtils.ProcessDataAddresses["h-Total"].ObjectId.ID, RpcUtils.ProcessDataAddresses["h-Total"].LRI.Value);
				JsonChannel hTotalChannel = new JsonChannel
				                            	{
				                            		meta = "h-Total",
				                            		name = RpcUtils.ProcessDataDescriptions["h-Total"],
				                            		unit = "h",
				                            		value = (hTotal.Sum.Value * scaleFactor / 60.0f / 60.0f).ToString()
				                            	};
		    	parseredChannels.Add(hTotalChannel);
			    
		    }
		    if (all  || channels.Contains("E-Total"))
		    {
		    	// Divided by 1000 to give kWh, so a scaled 5000 becomes 5.
		    	FormatC2 eTotal = ReadOdb<FormatC2>(RpcUtils.ProcessDataAddresses["E-Total"], susyId, serNr);
				float scaleFactor = GetScaleFactor(RpcUtils.ProcessDataAddresses["E-Total"].ObjectId.ID, RpcUtils.ProcessDataAddresses["E-Total"].LRI.Value);
				JsonChannel eTotalChannel = new JsonChannel
				                            	{
				                            		meta = "E-Total",
				                            		name = RpcUtils.ProcessDataDescriptions["E-Total"],
				                            		unit = "kWh",
				                            		value = (eTotal.Sum.Value * scaleFactor / 1000.0).ToString()
				                            	};
		    	parseredChannels.Add(eTotalChannel);
		    }
		    if (all  || channels.Contains("Netz-Ein"))
		    {
				FormatC2 netzEin = ReadOdb<FormatC2>(RpcUtils.ProcessDataAddresses["Netz-Ein"], susyId, serNr);
				float scaleFactor = GetScaleFactor(RpcUtils.ProcessDataAddresses["Netz-Ein"].ObjectId.ID, RpcUtils.ProcessDataAddresses["Netz-Ein"].LRI.Value);
				// No unit is set for this channel.
				JsonChannel netzEinChannel = new JsonChannel
				                             	{
				                             		meta = "Netz-Ein",
				                             		name = RpcUtils.ProcessDataDescriptions["Netz-Ein"],
				                             		value = (netzEin.Sum.Value * scaleFactor).ToString()
				                             	};
				parseredChannels.Add(netzEinChannel);
		    }

			return parseredChannels;
	    }

		/// <summary>
		/// Core read: with isLri true it requests LRIs from address.LRI to address.LRI + 255,
		/// otherwise only that one LRI. It then deserializes the resulting buffer into a new T,
		/// starting at offset 0.
		/// </summary>
		private static T ReadOdb<T>(OdbAddress address, DeviceAddress dev, bool isLri) where T : OdbRecord, new()
		{

			uint byteCount = 0, accessAuthorization = 0;
			// Starts empty and is passed by ref; the code deserializes whatever buffer the call
			// leaves here.
			byte[] buffer = new byte[0];

			int offset = 0;
			T retVal = new T();
			
			uint upperBound = isLri ? address.LRI.Value + 255 : address.LRI.Value;
			short returnCode = ODB2.Instance.Read(Session.SessionID,
			                                      dev.SusyId,
			                                      dev.SerialNumber,
			                                      address.ObjectId.ID,
			                                      15,
			                                      0,
			                                      address.LRI.Value,
			                                      upperBound,
			                                      0,
			                                      uint.MaxValue,
			                                      ref buffer,
			                                      ref byteCount,
			                                      ref accessAuthorization);
			// On a negative return code the freshly constructed T is returned without being
			// deserialized, and no exception is raised.
			if (returnCode < 0)
			{
				return retVal;
			}

			retVal.Deserialize(buffer, ref offset);
			return retVal;
		}
		/// <summary>
		/// Always reads the LRI range for the given device.
		/// </summary>
		private static T ReadOdb<T>(OdbAddress address, ushort susyId, uint serNr) where T : OdbRecord, new()
		{
			return ReadOdb<T>(address, new DeviceAddress(susyId, serNr), true);
		}

		/// <summary>
		/// Reads from the local device, addressed as 0, 0.
		/// </summary>
		private static T ReadOdb<T>(ushort objectId, uint lri, bool isLri) where T : OdbRecord, new()
		{
			return ReadOdb<T>(new OdbAddress(objectId, lri), new DeviceAddress(0, 0), isLri);
		}
    }
}
