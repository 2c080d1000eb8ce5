/*
 * Implements a JSON request/response protocol on top of a CommLayer. Bytes from the sub-layer are
 * decoded as UTF-16 text, parsed into a Json_Object and checked for the version, proc, id and
 * format tags. The proc name then selects a handler, which writes a result object into the shared
 * response. Each request builds a fresh DBIF_PlantData from the optional password and stores it in
 * _dataBase, which every handler then uses; the lock in ProcessRequest keeps one request at a time
 * on an instance, so handlers see the database built for their own request. Handlers report
 * failures by throwing ApplicationException, whose message is returned to the client in an error
 * object, while any other exception is logged and reported only as UNKNOWN. The bin handlers
 * combine cached area data in cDataBase with device reads started through _dataBase, answering
 * pending until a read has filled the cache.
 */
using System;
using System.Text;
using System.Collections;

using nWbLogging;
using nWbProtocolStack;
using nDataBase;
using nDataBase.Interface;
using nDataBase.Interface.RenmenoData;
using nDataBase.BinDataDB;
using static nRenmenoData.Master.Operations;
using nWebExchange;
using static nWebExchange.PlantControl;

namespace nWebBox.Interfaces.Json
{
	/// <summary>
	/// Sits above a sub-layer and sends each reply back down with the same CommArgs the request
	/// arrived with, so the answer travels the path the request came in on.
	/// </summary>
	public class JsonRPC : CommLayer
	{
		/// <summary>
		/// Passed to the CommLayer base together with the name; a request must carry a version
		/// equal to PROTOCOL_VERSION and a format equal to PROTOCOL_NAME, and both values are
		/// echoed into every response.
		/// </summary>
		public const ushort PROTOCOL_ID = 0;
		public const string PROTOCOL_NAME = "JSON";
		public const string PROTOCOL_VERSION = "1.0"; 

		/// <summary>
		/// Keys of the JSON request and response objects; the same names are used both to read
		/// parameters and to build results, so renaming one changes the wire format in both
		/// directions.
		/// </summary>
		private const string TagVersion = "version";
		private const string TagProcedure = "proc";
		private const string TagId = "id";
		private const string TagFormat = "format";
		private const string TagKey = "key";
		private const string TagMeta = "meta";
		private const string TagName = "name";
		private const string TagValue = "value";
		private const string TagUnit = "unit";
		private const string TagMin = "min";
		private const string TagMax = "max";
		private const string TagOptions = "options";
		private const string TagParameters = "params";
		private const string TagPassword = "passwd";
		private const string TagError = "error";
		private const string TagResult = "result";
		private const string TagDevice = "device";
		private const string TagDevices = "devices";
		private const string TagChannels = "channels";
		private const string TagChildren = "children";
		private const string TagOverview = "overview";
		private const string TagDeviceCount = "totalDevicesReturned";
		private const string TagIndex = "index";
		private const string TagChange = "change";
		private const string TagStart = "start";
		private const string TagSize = "size";
		private const string TagMode = "mode";
		private const string TagData = "data";

		/// <summary>
		/// Replaced at the start of every ProcessRequest with an instance bound to that request's
		/// access level; the handlers read it only while the lock in ProcessRequest is held.
		/// </summary>
		private DBIF_PlantData _dataBase;

		/// <summary>
		/// Konstruktor: Hier Konstruktor für Basisklasse aufrufen
		/// </summary>
		public JsonRPC(CommLayer subLayer) : base(PROTOCOL_ID, PROTOCOL_NAME, 0, subLayer)
		{
			// strTest is static, so the filler text is built once by the first instance and shared
			// by all later ones.
			if (strTest == null)
			{
				// Capacity is set above the stop length so appending never regrows the buffer;
				// each pass adds 33 characters, so the loop ends after 776 passes at 25608
				// characters, the first length not below 0x6400.
				StringBuilder sb = new StringBuilder(0x6800);
				while(sb.Length < 0x6400) 
				{
					sb.Append("1234567890abcdefghijklmnopqrstuvw");
				}
				strTest = sb.ToString();
			}
		}
		
		/// <summary>
		/// Erhält Daten vom Submodul
		/// Jedes Protokoll muß diese Funktion implementieren.
		/// </summary>
		/// <param name="data"> Datenbytes</param>
		/// <param name="args"> Argument-Klasse</param>
		public override void RxDataFromSubLayer(byte[] data, CommArgs args)
		{
			// Requests are read as UTF-16 little-endian text and responses are encoded the same
			// way, so a client must use that encoding in both directions.
			string strRequest = Encoding.Unicode.GetString(data, 0, data.Length);
			string strResponse = ProcessRequest(strRequest);
			// A null response would send nothing; otherwise the encoded reply goes down with the
			// original args.
			if (strResponse != null)
			{
				byte[] dataOut = Encoding.Unicode.GetBytes(strResponse);
				base.TxDataToSubLayer(dataOut, args);
			}
		}

		/// <summary>
		/// Filler text served by the PerformanceTest procedure; it is filled by the constructor.
		/// </summary>
		static string strTest;

		public string ProcessRequest(string request)
		{
			// Serializes requests on this instance, which matters because _dataBase is replaced
			// per request and read by every handler.
			lock(this)
			{
				// Tick counts for the debug log: t1 ends up as parse time and t2 as dispatch time,
				// and the serialize and total times are derived after the response is built.
				int t0 = System.Environment.TickCount;
				int t1 = t0;
				int t2 = t0;
				int t3 = t0;
				Json_Object jsonResponse = new Json_Object();
				try			// We need a response as in any case
				{
					// Passed by reference to Parse, starting at the beginning of the request text.
					int i = 0;
					// Version and format are set before parsing, so even the answer to unparsable
					// input carries them.
					jsonResponse[TagVersion] = new Json_String(PROTOCOL_VERSION);
					jsonResponse[TagFormat] = new Json_String(PROTOCOL_NAME);
					Json_Object jsonRequest = Json_Object.Parse(request, ref i);
					t1 = System.Environment.TickCount - t0;
					// Each required tag is checked before it is used; proc and id are copied into
					// the response as soon as they are found, so an error raised later still
					// reports them.
					if(jsonRequest[TagVersion] == null)
					{
						throw new ApplicationException("Invalid request: Missing tag version");
					}
					if(jsonRequest[TagProcedure] == null)
					{
						throw new ApplicationException("Invalid request: Missing tag proc");
					}
					jsonResponse[TagProcedure] = jsonRequest[TagProcedure] as Json_String;
					if(jsonRequest[TagId] == null)
					{
						throw new ApplicationException("Invalid request: Missing tag id");
					}
					jsonResponse[TagId] = jsonRequest[TagId] as Json_String;
					if(jsonRequest[TagFormat] == null)
					{
						throw new ApplicationException("Invalid request: Missing tag format");
					}
					// Version and format must match the constants exactly; string inequality in C#
					// is ordinal and case-sensitive, so 1.00 or json is rejected.
					if(PROTOCOL_VERSION !=
						(jsonRequest[TagVersion] as Json_String).Content)
					{
						throw new ApplicationException("Invalid request: Unsupported protocol version");
					}
					if(PROTOCOL_NAME !=
						(jsonRequest[TagFormat] as Json_String).Content)
					{
						throw new ApplicationException("Invalid request: Unsupported format");
					}
					// Without a passwd tag the database is opened with NO_ACCESS; with one, the
					// access level comes from AuthenticateMD5, so every handler below runs under
					// the level of this request.
					string passwd = null;
					if(jsonRequest[TagPassword] != null)
					{
						passwd = (jsonRequest[TagPassword]
							as Json_String).Content;
					}
					if(passwd != null)
					{
						_dataBase = new DBIF_PlantData(
							nSecurity.cSecurity.AuthenticateMD5(passwd));
					}
					else
					{
						_dataBase = new DBIF_PlantData(
							nSecurity.AccessLevels.NO_ACCESS);
					}
					string strProc =
						(jsonRequest[TagProcedure] as Json_String).Content;
					// Each case either writes its result into jsonResponse or throws; an unknown
					// name falls to the default and comes back as an error object.
					switch(strProc)
					{
						case "GetPlantOverview":
							GetPlantOverview(jsonResponse);
							break;
						case "GetDevices":
							GetDevices(jsonResponse);
							break;
						case "GetProcessDataChannels":
							GetProcessDataChannels(jsonResponse, 
								jsonRequest[TagParameters]);
							break;
						case "GetProcessData":
							GetProcessData(jsonResponse, 
								jsonRequest[TagParameters]);
							break;
						case "GetParameterChannels":
							GetParameterChannels(jsonResponse, 
								jsonRequest[TagParameters]);
							break;
						case "GetParameter":
							GetParameter(jsonResponse, 
								jsonRequest[TagParameters]);
							break;
						case "SetParameter":
							SetParameter(jsonResponse, 
								jsonRequest[TagParameters]);
							break;
						case "SetLimit":
							SetLimit(jsonResponse, 
								jsonRequest[TagParameters]);
							break;
						case "GetBInfo":
							GetBInfo(jsonResponse, 
								jsonRequest[TagParameters]);
							break;
						case "GetBin":
							GetBin(jsonResponse, 
								jsonRequest[TagParameters]);
							break;
						case "GetBinStatus":
							GetBinStatus(jsonResponse);
							break;
						case "SetBin":
							SetBin(jsonResponse, 
								jsonRequest[TagParameters]);
							break;
						case "BinAbort":
							BinAbort(jsonResponse); 
							break;
						case "ClearCache":
							ClearBinDB(jsonResponse); 
							break;
						// PerformanceTest bypasses the JSON response: the id tag is parsed as a
						// character count, and that many characters of strTest are returned raw,
						// with no timing logged. For example, id 100 returns the first 100
						// characters; a non-numeric id, a negative count or one above 25608 throws
						// and is answered by the general handler below.
						case "PerformanceTest":
							int l = int.Parse(((Json_String) jsonRequest[TagId]).Content);
							string s = strTest.Substring(0, l);
							return s;
						default:
							throw new ApplicationException(
								"Not supported procedure: " + strProc);
					}
				}
				catch(ApplicationException Ex)
				{
					// Client-visible errors: the exception message is returned as error.message,
					// and placeholders keep proc and id present when the failure came before they
					// were copied.
					if(jsonResponse[TagProcedure] == null)
					{
						jsonResponse[TagProcedure] = new Json_String("UNKNOWN");
					}
					if(jsonResponse[TagId] == null)
					{
						jsonResponse[TagId] = new Json_String("ERROR");
					}
					Json_Object je = new Json_Object();
					je["message"] = new Json_String(Ex.Message);
					jsonResponse[TagError] = je;
					cEventLog.Service.Warning("WebBox", "Json", "Json", evt.UNKNOWN_EVENT, Ex.Message);
				}
				catch(Exception ex)
				{
					// Any other exception reaches the client only as UNKNOWN; its real message
					// goes to the event log.
					if(jsonResponse[TagProcedure] == null)
					{
						jsonResponse[TagProcedure] = new Json_String("UNKNOWN");
					}
					if(jsonResponse[TagId] == null)
					{
						jsonResponse[TagId] = new Json_String("ERROR");
					}
					Json_Object je = new Json_Object();
					je["message"] = new Json_String("UNKNOWN");
					jsonResponse[TagError] = je;
					cEventLog.Service.Warning("WebBox", "Json", "Json", evt.UNKNOWN_EVENT, ex.Message);
				}
				// t2 subtracts the parse time to leave only the dispatch time, and t4 subtracts
				// both to leave the serialization time. Example: parse done at 3 ms, handler done
				// at 10 ms and serialization done at 12 ms give t1 3, t2 7, t4 2 and t5 12.
				t2 = System.Environment.TickCount - t0 - t1;
				string strResponce = jsonResponse.ToJsonString();
				int t4 = System.Environment.TickCount - t0 - t2 - t1;
				int t5 = System.Environment.TickCount - t0;
				cEventLog.DebugMsg(PROTOCOL_NAME, "ProcessRequest\nparse\t{0}ms\nprocess\t{1}ms\nserialize\t{2}\ntotal\t{3}", t1, t2, t4, t5);
				return strResponce;
			}
		}

		/// <summary>
		/// Sends an already encoded frame down unchanged, without going through ProcessRequest.
		/// </summary>
		public void OnFrameToSubLayer(byte[] data, CommArgs args)
		{
			base.TxDataToSubLayer(data, args);
		}

		/// <summary>
		/// Writes result.overview as an array of meta, translated name, unit and value for each
		/// item the database returns; an empty item set gives an empty array, and a Value that is
		/// not a string is passed on as null.
		/// </summary>
		private void GetPlantOverview(Json_Object jsonResponse)
		{
			DBIF_PlantData.ChValItem[] itemSet = _dataBase.GetPlantOverview();
			Json_Object jo = new Json_Object();
			Json_Array jaOverview = new Json_Array();
			foreach(DBIF_PlantData.ChValItem item in itemSet)
			{
				Json_Object jo2 = new Json_Object();
				jo2[TagMeta] = new Json_String(item.Meta);
				// The displayed name is the translation of meta, while meta itself is kept because
				// it is what SetParameter and SetLimit expect back.
				jo2[TagName] = new Json_String(Translation.TChannelName(item.Meta));
				jo2[TagUnit] = new Json_String(item.Unit);
				jo2[TagValue] = new Json_String(item.Value as string);
				jaOverview.Add(jo2);
			}
			jo.Add(TagOverview, jaOverview);
			jsonResponse[TagResult] = jo;
		}

		/// <summary>
		/// Recursively turns the descendants of deviceKey into an array of key/name objects,
		/// nesting a children array under each device that has children. Array.Sort orders children
		/// by cTreeDevice's own comparison, and the recursion is as deep as the device tree.
		/// </summary>
		private Json_Array GetJsonChildren(ref cTreeStructure treeStructure, 
			string deviceKey)
		{
			// get children of the device
			// add to tree
			Json_Array jaReturn = new Json_Array();
			Json_Array jaChildren = new Json_Array();
			cTreeDevice[] children = treeStructure.GetChildren(deviceKey);
			Array.Sort(children);
			foreach(cTreeDevice child in children)
			{
				Json_Object jo = new Json_Object();
				jo[TagKey] = new Json_String(child.Key);
				jo[TagName] = new Json_String(child.Name);
				if(child.HasChildren)
				{
					// Each recursive call returns a new array, so siblings never share a children
					// list.
					jaChildren = GetJsonChildren(ref treeStructure, child.Key);
					jo[TagChildren] = jaChildren;
				}
				jaReturn.Add(jo);
			}
			return jaReturn;
		}

		/// <summary>
		/// Builds result.devices as a tree: only logical top-level devices and orphans appear at
		/// the top, and all others are reached through the nested children arrays.
		/// totalDevicesReturned counts every key in the table, not just the top level.
		/// </summary>
		private void GetDevices(Json_Object jsonResponse)
		{
			Hashtable keyTable = new Hashtable();
			_dataBase.GetDeviceKeys(ref keyTable);
			// An empty key table is answered with an error object but no exception, so nothing is
			// logged and the response has no result.
			if(keyTable.Count == 0)
			{
				Json_Object jo = new Json_Object();
				jo["message"] = new Json_String("totalDevices is null");
				jsonResponse[TagError] = jo;
				return;
			}
			Json_Object jo2 = new Json_Object();
			cTreeStructure treeStructure = null;
			cTreeDevice[] rootNodes = null;
			try
			{
				// The current GroupCriterion is saved before the tree is built with PARENT
				// grouping and written back after the walk.
				cTreeDevice.GroupCriteria gc = cTreeDevice.GroupCriterion;

				treeStructure = new cTreeStructure(
					ref keyTable, 
					cTreeDevice.GroupCriteria.PARENT, 
					cTreeDevice.SortCriteria.KEY);
				// get array of nodes
				rootNodes = treeStructure.GetDeviceTree();

				jo2[TagDeviceCount] = new Json_Number(keyTable.Count);
				Json_Array jaToplevel = new Json_Array();			
				Json_Array jaChildren = new Json_Array();
				foreach(cTreeDevice rootNode in rootNodes)
				{
					if(rootNode.IsLogicalTopLevelDevice ||
						rootNode.IsOrphan)
					{
						Json_Object jo = new Json_Object();
						jo[TagKey] = new Json_String(rootNode.Key);
						jo[TagName] = new Json_String(rootNode.Name);
						if(rootNode.HasChildren)
						{
							jaChildren = GetJsonChildren(ref treeStructure, rootNode.Key);
							jo[TagChildren] = jaChildren;
						}
						jaToplevel.Add(jo);
					}
				}
				cTreeDevice.GroupCriterion = gc;
				jo2[TagDevices] = jaToplevel;
				jsonResponse[TagResult] = jo2;
			}
			catch(Exception Ex)
			{
				// Any failure while building the tree is logged and replaced by a fixed
				// ApplicationException, so the client sees only GetDevices error.
				cEventLog.Exception(
					"Json GetDevices", Ex.Message);
				throw new ApplicationException("GetDevices error");
			}
		}

		/// <summary>
		/// Expects params to be an object with a device string and returns that device's
		/// process-data channel keys as result.{deviceKey}; a device with no channels is reported
		/// as invalid.
		/// </summary>
		private void GetProcessDataChannels(Json_Object jsonResponse, Json_Value param)
		{
			try
			{
				if(param == null)
				{
					throw new ApplicationException(
						"GetProcessDataChannels: Missing parameters");
				}
				if(typeof(Json_Object) != param.GetType())
				{
					throw new ApplicationException(
						"GetProcessDataChannels: Wrong parameter type.");
				}
				if(!((param as Json_Object).Content.ContainsKey(TagDevice)))
				{
					throw new ApplicationException(
						"GetProcessDataChannels: Missing devices parameter.");
				}
				Json_String jsDeviceKey = 
					((param as Json_Object)[TagDevice] as Json_String);
				string[] channels = _dataBase.GetProcessDataChannelKeys(
					jsDeviceKey.Content);
				if(channels == null || channels.Length == 0)
				{
					throw new ApplicationException(
						"GetProcessDataChannels: Invalid device:"+ 
						jsDeviceKey.Content);
				}
				Json_Array ja = new Json_Array();
				foreach(string channel in channels)
				{
					Json_String jsChannel = new Json_String(channel);
					ja.Add(jsChannel);
				}
				Json_Object jo = new Json_Object();
				jo[jsDeviceKey.Content] = ja;
				jsonResponse[TagResult] = jo;
			}
			catch(ApplicationException Ex)
			{
				// ApplicationExceptions are passed on so their specific message reaches the
				// client; anything else, such as a device value that is not a string, is logged
				// and replaced by a generic process error.
				throw Ex;
			}
			catch(Exception ex)
			{
				cEventLog.Exception(
					"Json GetProcessDataChannels", 
					"Error: {0}", ex.Message);
				throw new ApplicationException("GetProcessDataChannels: process error");
			}
		}

		/// <summary>
		/// Expects params.devices to be an array of objects, each with a key and an optional
		/// channels array of strings; when channels is absent, null is passed to the database
		/// instead of a channel list. The result mirrors the request as result.devices, one entry
		/// per device with its channel values.
		/// </summary>
		private void GetProcessData(Json_Object jsonResponse, 
			Json_Value rpcParams)
		{
			if(rpcParams == null)
			{
				throw new ApplicationException(
					"GetProcessData: Missing Parameters");
			}
			if(typeof(Json_Object) != rpcParams.GetType())
			{
				throw new ApplicationException(
					"GetProcessData: Wrong parameter type.");
			}
			Json_Object jpParams = rpcParams as Json_Object;
			Json_Array jaDevices = jpParams[TagDevices] as Json_Array;
			if(jaDevices == null)
			{
				throw new ApplicationException(
					"GetProcessData: Missing devices parameter.");
			}
			// The foreach casts each element to Json_Object inside the try, so an element of
			// another type ends as the generic building error.
			ArrayList devices = jaDevices.Content;
			try
			{
				Json_Array jaDevicesOut = new Json_Array();
				foreach(Json_Object jo in devices)
				{
					string key = (jo[TagKey] as Json_String).Content;
					Json_Array jaChannels = jo[TagChannels] as Json_Array;
					string[] channels = null;
					if(jaChannels != null)
					{
						channels = new string[jaChannels.Content.Count];
						int i = 0;
						foreach(Json_String jsChannel in jaChannels.Content)
						{
							channels[i++] = jsChannel.Content;
						}
					}

					DBIF_PlantData.ChValItem[] itemsOut = _dataBase.GetProcessData(key, channels);
					// One device with no data aborts the whole request; devices already processed
					// are not returned.
					if(itemsOut == null || itemsOut.Length == 0)
					{
						throw new ApplicationException("GetProcessData: Invalid device " + key);
					}
					Json_Object jpDevice = new Json_Object();
					jpDevice[TagKey] = new Json_String(key);
					Json_Array jaChannelList = new Json_Array();
					foreach(DBIF_PlantData.ChValItem item in itemsOut)
					{
						Json_Object jaChannel = new Json_Object();
						jaChannel[TagMeta] = new Json_String(item.Meta);
						jaChannel[TagName] = new Json_String(Translation.TChannelName(item.Meta));
						jaChannel[TagValue] = new Json_String(item.Value as string);
						jaChannel[TagUnit] = new Json_String(item.Unit);
						jaChannelList.Add(jaChannel);
					}
					jpDevice[TagChannels] = jaChannelList;
					jaDevicesOut.Add(jpDevice);

				}
				Json_Object joResult = new Json_Object();
				joResult[TagDevices] = jaDevicesOut;
				jsonResponse[TagResult] = joResult;
			}
			catch(ApplicationException Ex)
			{
				throw Ex;
			}
			catch(Exception Ex)
			{
				cEventLog.Exception("GetProcessData response: ",
					Ex.Message);
				throw new ApplicationException("GetProcessData: Error building response.");
			}
		}
		/// <summary>
		/// Same shape and error rules as GetProcessDataChannels, but lists parameter channel keys.
		/// </summary>
		private void GetParameterChannels(Json_Object jsonResponse, Json_Value param)
		{
			try
			{
				if(param == null)
				{
					throw new ApplicationException(
						"GetParameterChannels: Missing parameter");
				}
				if(typeof(Json_Object) != param.GetType())
				{
					throw new ApplicationException("GetParameterChannels: Wrong parameter type.");
				}
				if(!((param as Json_Object).Content.ContainsKey(TagDevice)))
				{
					throw new ApplicationException(
						"GetParameterChannels: Missing device parameter.");
				}
				Json_String jsDeviceKey = 
					((param as Json_Object)[TagDevice] as Json_String);
				string[] channels = _dataBase.GetParameterChannelKeys(jsDeviceKey.Content);
				if(channels == null || channels.Length == 0)
				{
					throw new ApplicationException("GetParameterChannels: Invalid device:"+ 
						jsDeviceKey.Content);
				}
				Json_Array ja = new Json_Array();
				foreach(string channel in channels)
				{
					Json_String jsChannel = new Json_String(channel);
					ja.Add(jsChannel);
				}
				Json_Object jo = new Json_Object();
				jo[jsDeviceKey.Content] = ja;
				jsonResponse[TagResult] = jo;
			}
			catch(ApplicationException Ex)
			{
				throw Ex;
			}
			catch(Exception ex)
			{
				cEventLog.Exception("Json GetParameterChannels",
					"Error: {0}", ex.Message);
				throw new ApplicationException("GetParameterChannels: process error");
			}
		}

		/// <summary>
		/// Like GetProcessData, but each channel also carries min, max and, when the database
		/// supplies them, an options array; options is attached only when Options is non-null.
		/// </summary>
		private void GetParameter(Json_Object jsonResponse, 
			Json_Value rpcParams)
		{
			if(rpcParams == null)
			{
				throw new ApplicationException(
					"GetParameter: Missing Parameters");
			}
			if(typeof(Json_Object) != rpcParams.GetType())
			{
				throw new ApplicationException(
					"GetParameter: Wrong parameter type.");
			}
			Json_Object jsonParams = rpcParams as Json_Object;
			Json_Array jaDevices = jsonParams[TagDevices] as Json_Array;
			if(jaDevices == null)
			{
				throw new ApplicationException(
					"GetParameter: Missing devices parameter.");
			}
			ArrayList devices = jaDevices.Content;
			try
			{
				Json_Array jaDevicesOut = new Json_Array();
				foreach(Json_Object jo in devices)
				{
					string key = (jo[TagKey] as Json_String).Content;
					Json_Array jaChannels = jo[TagChannels] as Json_Array;
					string[] channels = null;
					if(jaChannels != null)
					{
						channels = new string[jaChannels.Content.Count];
						int i = 0;
						foreach(Json_String jsChannel in jaChannels.Content)
						{
							channels[i++] = jsChannel.Content;
						}
					}

					DBIF_PlantData.ChParamItem[] paramsOut = 
						_dataBase.GetParameter(key, channels);
					if(paramsOut == null || paramsOut.Length == 0)
					{
						throw new ApplicationException("GetParameter: Invalid device " + key);
					}
					Json_Object jpDevice = new Json_Object();
					jpDevice[TagKey] = new Json_String(key);
					Json_Array jaChannelList = new Json_Array();
					foreach(DBIF_PlantData.ChParamItem param in paramsOut)
					{
						Json_Object jaChannel = new Json_Object();
						Json_Array options = new Json_Array();
						jaChannel[TagMeta] = new Json_String(param.Meta);
						jaChannel[TagName] = new Json_String(Translation.TChannelName(param.Meta));
						jaChannel[TagValue] = new Json_String(param.Value as string);
						jaChannel[TagUnit] = new Json_String(param.Unit);
						jaChannel[TagMin] = new Json_String(param.MinRange);
						jaChannel[TagMax] = new Json_String(param.MaxRange);
						if(param.Options != null)
						{
							foreach(string option in param.Options)
							{
								options.Add(new Json_String(option));
							}
							jaChannel[TagOptions] = options;
						}
						jaChannelList.Add(jaChannel);
					}
					jpDevice[TagChannels] = jaChannelList;
					jaDevicesOut.Add(jpDevice);
				}
				Json_Object joResult = new Json_Object();
				joResult[TagDevices] = jaDevicesOut;
				jsonResponse[TagResult] = joResult;
			}
			catch(ApplicationException Ex)
			{
				throw Ex;
			}
			catch(Exception Ex)
			{
				cEventLog.Exception("GetParameter response: ",
					Ex.Message);
				throw new ApplicationException("GetParameter: Error building response.");
			}
		}
		/// <summary>
		/// Collects one DeviceItem per requested device, each holding the meta/value pairs from its
		/// channels, and writes them all in one SetParameterSynchron call. The items array is
		/// passed by reference and read back afterwards, so the response reports whatever the
		/// database leaves in it, including the unit, range and options of each parameter.
		/// </summary>
		private void SetParameter(Json_Object jsonResponse, 
			Json_Value rpcParams)
		{
			if(rpcParams == null)
			{
				throw new ApplicationException(
					"SetParameter: Missing RPC Parameters");
			}
			if(typeof(Json_Object) != rpcParams.GetType())
			{
				throw new ApplicationException(
					"SetParameter: Wrong parameter type.");
			}
			Json_Object jpParams = rpcParams as Json_Object;
			Json_Array jaDevices = jpParams[TagDevices] as Json_Array;
			if(jaDevices == null)
			{
				throw new ApplicationException(
					"SetParameter: Missing devices parameter.");
			}
			ArrayList devices = jaDevices.Content;
			// Sized from the device count; each device fills exactly one slot, so every element is
			// set before the database call.
			DBIF_PlantData.DeviceItem[] items = 
				new DBIF_PlantData.DeviceItem[jaDevices.Content.Count];
			try
			{
				int i = 0;
				foreach(Json_Object jiChannel in devices)
				{
					string key = (jiChannel[TagKey] as Json_String).Content;
					Json_Array channels = jiChannel[TagChannels] as Json_Array;
					DBIF_PlantData.DeviceItem item = 
							new DBIF_PlantData.DeviceItem(key);
					if(channels != null)
					{
						// Only meta and value are copied from each channel; both must be JSON
						// strings, and unit and ranges stay unset here.
						foreach(Json_Object chanjo in channels.Content)
						{
							DBIF_PlantData.ChParamItem chParam = new DBIF_PlantData.ChParamItem();
							chParam.Meta = (chanjo.Content[TagMeta] as Json_String).Content;
							chParam.Value = (chanjo.Content[TagValue] as Json_String).Content;
							item.AddParamItem(chParam);
						}
					}
					items[i++] = item;
				}
				// A false return is reported as a plain SetParameter: error, with no detail about
				// which device failed.
				if(!_dataBase.SetParameterSynchron(ref items))
				{
					throw new ApplicationException("SetParameter: error");
				}
				Json_Array devicesOut = new Json_Array();
				foreach(DBIF_PlantData.DeviceItem device in items)
				{
					Json_Object jo = new Json_Object();
					jo.Add(TagKey, new Json_String(device.Key));
					Json_Array channels = new Json_Array();
					foreach(DBIF_PlantData.ChParamItem param in device.Parameters)
					{
						Json_Object channel = new Json_Object();
						Json_Array options = new Json_Array();

						channel.Add(TagMeta, new Json_String(param.Meta));
						channel.Add(TagName, new Json_String(
							Translation.TChannelName(param.Meta)));
						channel.Add(TagValue, new Json_String(param.Value as string));
						channel.Add(TagUnit, new Json_String(param.Unit));
						channel.Add(TagMin, new Json_String(param.MinRange));
						channel.Add(TagMax, new Json_String(param.MaxRange));
						if(param.Options != null)
						{
							foreach(string optString in param.Options)
							{
								options.Add(new Json_String(optString));
							}
							channel.Add(TagOptions, options);
						}
						channels.Add(channel);
					}
					jo.Add(TagChannels, channels);
					devicesOut.Add(jo);
				}
				Json_Object jo2 = new Json_Object();
				jo2[TagDevices] = devicesOut;
				jsonResponse[TagResult] = jo2;
			}
			catch(ApplicationException Ex)
			{
				throw Ex;
			}
			catch(Exception Ex)
			{
				cEventLog.Exception("SetParameter response: ",
					Ex.Message);
				throw new ApplicationException("SetParameter: Error building response.");
			}
		}
		/// <summary>
		/// Gathers the meta/value pairs of every channel of every device into a single PowerLimits.
		/// Device keys are not read, so all entries form one set regardless of which device listed
		/// them. The list is re-sorted by meta after each device's channels are added, and on
		/// success the result is the request's params object itself.
		/// </summary>
		private void SetLimit(Json_Object jsonResponse, 
			Json_Value rpcParams)
		{
			if(rpcParams == null)
			{
				throw new ApplicationException(
					"SetLimit: Missing RPC Parameters");
			}
			if(typeof(Json_Object) != rpcParams.GetType())
			{
				throw new ApplicationException(
					"SetLimit: Wrong parameter type.");
			}
			Json_Object jpParams = rpcParams as Json_Object;
			Json_Array jaDevices = jpParams[TagDevices] as Json_Array;
			if(jaDevices == null)
			{
				throw new ApplicationException(
					"SetLimit: Missing devices parameter.");
			}
			ArrayList devices = jaDevices.Content;
			DBIF_PlantData.PowerLimits limits =
				new DBIF_PlantData.PowerLimits();
			try
			{
				foreach(Json_Object jiChannel in devices)
				{
					Json_Array channels = jiChannel[TagChannels] as Json_Array;
					if(channels != null)
					{
						foreach(Json_Object chanjo in channels.Content)
						{
							DBIF_PlantData.ChParamItem channel = 
								new DBIF_PlantData.ChParamItem();
							channel.Meta = 
								(chanjo.Content[TagMeta] as Json_String).Content;
							channel.Value = 
								(chanjo.Content[TagValue] as Json_String).Content;
							limits.AddItem(channel);
						}
						limits.SortByMeta();
					}
				}
				if(!_dataBase.SetPowerLimits(ref limits))
				{
					throw new ApplicationException("SetLimit: error");
				}
				// The result echoes the request params unchanged.
				Json_Object jo = new Json_Object();
				jo = rpcParams as Json_Object;
				jsonResponse[TagResult] = jo;
			}
			catch (ApplicationException Ex)
			{
				throw Ex;
			}
			catch(Exception Ex)
			{
				cEventLog.Exception("SetLimits response: ",
					Ex.Message);
				throw new ApplicationException("SetLimits: Error building response.");
			}
		}
		/// <summary>
		/// Asks the database to abort bin activity; on success no result is written, so the
		/// response holds only version, format, proc and id. Any failure becomes a fixed
		/// ApplicationException without logging.
		/// </summary>
		private void BinAbort(Json_Object jsonResponse)
		{
			try
			{
				_dataBase.BinAbort();
			}
			catch(Exception)
			{
				throw new ApplicationException("BinAbort: Error building response.");
			}
		}
		/// <summary>
		/// Queries bin activity and discards the answer, then clears the bin cache with -1 rather
		/// than the single area index GetBin and SetBin pass.
		/// </summary>
		private void ClearBinDB(Json_Object jsonResponse)
		{
			try
			{
				_dataBase.GetBinActivity();
				nDataBase.cDataBase.ClearBinDB(-1);
			}
			catch(Exception)
			{
				throw new ApplicationException("ClearBinDB: Error building response.");
			}
		}

		/// <summary>
		/// Lists a device's bin areas. The device must report BInfoSupport as true and no bin
		/// transfer may be running; after a fresh info-list request the call waits for the device
		/// and then reads the list back from cDataBase. Each area is returned as index, change,
		/// name, start, size and mode under result.{deviceKey}.
		/// </summary>
		private void GetBInfo(Json_Object jsonResponse, Json_Value rpcParams)
		{
			try
			{
				if(rpcParams == null)
				{
					throw new ApplicationException("GetBInfo: Missing parameters");
				}
				if(typeof(Json_Object) != rpcParams.GetType())
				{
					throw new ApplicationException("GetBInfo: Wrong parameter type");
				}
				if(!((Json_Object) rpcParams).Content.ContainsKey(TagDevice))
				{
					throw new ApplicationException("GetBInfo: Missing devices parameter");
				}
				Json_String jsDeviceKey = ((Json_Object) rpcParams)[TagDevice] as Json_String;

				// The comparison ignores case, so TRUE or True also pass.
				if(!DBIF_RenmenoData.DevProperty(jsDeviceKey.Content, "BInfoSupport").Equals("true", 
					StringComparison.OrdinalIgnoreCase))
				{
					throw new ApplicationException("GetBInfo: Not supported");
				}
				// A running bin transfer makes the request fail with busy before anything is sent
				// to the device.
				if(_dataBase.GetBinActivity())
				{
					throw new ApplicationException("GetBInfo: busy");
				}
				// GetBinInfoList on _dataBase starts the device request, and WaitForReady must
				// succeed before the cached list is read from cDataBase.
				_dataBase.GetBinInfoList(jsDeviceKey.Content);
				if(!_dataBase.WaitForReady())
				{
					throw new ApplicationException("GetBInfo: No answer from device");
				}
				cBinDataDB.cBinAreaInfo[] binAreaInfo = null;
				// binAreaInfo is filled by reference from the cache, and each element becomes one
				// JSON object.
				cDataBase.GetBinInfoList(jsDeviceKey.Content, ref binAreaInfo);

				Json_Array ja = new Json_Array();
				foreach(cBinDataDB.cBinAreaInfo binArea in binAreaInfo)
				{
					cBinDataDB.cBinAreaInfo binInfo = binArea;
					Json_Object jo = new Json_Object();
					jo[TagIndex] = new Json_Number(binInfo.Index);
					jo[TagChange] = new Json_Number(binInfo.Change);
					jo[TagName] = new Json_String(binInfo.Name);
					jo[TagStart] = new Json_Number(binInfo.Start);
					jo[TagSize] = new Json_Number(binInfo.Size);
					jo[TagMode] = new Json_Number(binInfo.Mode);
					ja.Add(jo);
				}
				Json_Object jo2 = new Json_Object();
				jo2[jsDeviceKey.Content] = ja;
				jsonResponse[TagResult] = jo2;
			}
			catch(ApplicationException Ex)
			{
				throw Ex;
			}
			catch(Exception ex)
			{
				cEventLog.Exception("Json GetBInfo",
									"Error: {0}", ex.Message);
				throw new ApplicationException("GetBInfo: process error");
			}
		}
		/// <summary>
		/// Reports the database's bin status and progress; the defaults idle and 0 are sent if the
		/// database leaves them unchanged. Progress goes out as a string here, whereas GetBin's
		/// pending answer sends it as a number.
		/// </summary>
		private void GetBinStatus(Json_Object jsonResponse)
		{
			string deviceKey = string.Empty;
			int progress = 0;
			string status = "idle";
			_dataBase.GetBinStatus(ref deviceKey, ref status, ref progress);
			Json_Object jo = new Json_Object();

			jo["status"] = new Json_String(status);
			jo["progress"] = new Json_String(progress.ToString());

			jsonResponse[TagResult] = jo;
		}

		/// <summary>
		/// Reads part of a bin area, serving it from the cDataBase cache when possible and
		/// otherwise starting a device read and answering pending. Clients call GetBin again with
		/// the same parameters until the data arrives; the data is returned base64-encoded with the
		/// index and the actual size under result.{deviceKey}.
		/// </summary>
		private void GetBin(Json_Object jsonResponse, Json_Value rpcParams)
		{
			try
			{
				if(rpcParams == null)
				{
					throw new ApplicationException(
						"GetBInfo: Missing parameters");
				}
				if(typeof(Json_Object) != rpcParams.GetType())
				{
					throw new ApplicationException("GetBin: Wrong parameter type.");
				}
				if(!((Json_Object) rpcParams).Content.ContainsKey(TagDevice))
				{
					throw new ApplicationException(
						"GetBin: Missing devices parameter.");
				}
				Json_String jsDeviceKey = ((Json_Object) rpcParams)[TagDevice] as Json_String;

				if(!DBIF_RenmenoData.DevProperty(jsDeviceKey.Content, "BInfoSupport").Equals("true", 
					StringComparison.OrdinalIgnoreCase))
				{
					throw new ApplicationException("GetBin: Not supported");
				}
				// Busy state is sampled once here and only blocks new device requests below, so
				// cached data can still be served while a transfer runs.
				bool busyFlag = _dataBase.GetBinActivity();
				if(!((Json_Object) rpcParams).Content.ContainsKey(TagIndex))
				{
					throw new ApplicationException(
						"GetBin: Missing index parameter.");
				}
				Json_Number jsIndex = ((Json_Object) rpcParams)[TagIndex] as Json_Number;
				Json_Number jsStart = ((Json_Object) rpcParams)[TagStart] as Json_Number;
				Json_Number jsSize = ((Json_Object) rpcParams)[TagSize] as Json_Number;

				byte index = (byte) jsIndex.Value;

				cBinDataDB.cBinAreaInfo binInfo = null;
				cDataBase.GetBinInfo(jsDeviceKey.Content, index, ref binInfo);
				// An area not yet in the cache triggers a fresh info-list request, unless a
				// transfer is running, followed by a second lookup; if it is still missing after
				// that, the device has no such area.
				if(binInfo == null)
				{
					if(busyFlag)
					{
						throw new ApplicationException("GetBin: busy");
					}
					_dataBase.GetBinInfoList(jsDeviceKey.Content);
					if(!_dataBase.WaitForReady())
					{
						throw new ApplicationException("GetBin: No answer from device");
					}
					cDataBase.GetBinInfo(jsDeviceKey.Content, index, ref binInfo);
				}
				if(binInfo == null)
				{
					throw new ApplicationException("GetBin: Not available");
				}
				if(!binInfo.IsReadable)
				{
					throw new ApplicationException("GetBin: Mode not supported.");
				}
				// start defaults to the area's first address, and size to the rest of the area
				// from there. Example: an area with Start 100 and Size 50 accepts start 100 to
				// 150; start 120 gives offset 20 and a default size of 30, and any size above 30
				// is rejected.
				if(jsStart == null)
				{
					jsStart = new Json_Number(binInfo.Start);
				}
				if(jsStart.Value < binInfo.Start || 
					jsStart.Value > binInfo.Start + binInfo.Size)
				{
					throw new ApplicationException("GetBin: start address out of range.");
				}
				// offset is relative to the area start and is what the cache reads use, while the
				// device read below uses the absolute startAddress.
				int offset = (int) jsStart.Value - (int) binInfo.Start;
				if(jsSize == null)
				{
					jsSize = new Json_Number((int) binInfo.Size - offset);
				}
				if(jsSize.Value < 0 || 
					jsSize.Value > binInfo.Start + binInfo.Size - jsStart.Value)
				{
					throw new ApplicationException("GetBin: size out of range.");
				}
				              
				Json_Object jo = new Json_Object();
				int startAddress = (int) jsStart.Value;
				int requestedSize = (int) jsSize.Value;

				// The buffer is sized for the full request; requestedSize is passed by reference,
				// and its value after these calls decides both the pending answer and how many
				// bytes are sent.
				byte[] dataOut = new byte [requestedSize];
				bool dataComplete = cDataBase.GetBinData(jsDeviceKey.Content, index, offset, 
					ref requestedSize, ref dataOut);
				// When the cache cannot satisfy the request, a device read is started only if
				// TestActivity finds none running for this device and no other transfer is busy;
				// ConfigDataRange receives start and size by reference before the read.
				if (!dataComplete)
				{
					int polledCount = 0;
					int reqSize = 0;

					if(!_dataBase.TestActivity(jsDeviceKey.Content, 
						BinDataPollDevice.Cmd.CmdRenmenoRead, ref polledCount, ref reqSize))
					{
						if(busyFlag)
						{
							throw new ApplicationException("GetBin: busy");
						}
						cDataBase.ConfigDataRange(jsDeviceKey.Content, index, ref startAddress, 
							ref requestedSize);
						_dataBase.GetBinData(jsDeviceKey.Content, index, startAddress, 
							requestedSize);
					}
					// A positive requestedSize here is answered with a pending status that carries
					// polledCount as progress, and the client must call again; otherwise the cache
					// is read once more with the original size.
					if(requestedSize > 0)
					{
						Json_Array ja2 = new Json_Array();
						Json_Object jo2 = new Json_Object();
						jo2["status"] = new Json_String("pending");
						jo2["progress"] = new Json_Number(polledCount);
						ja2.Add(jo2);
						jo[jsDeviceKey.Content] = ja2;
						jsonResponse[TagResult] = jo;
						return;
					}
					requestedSize = (int) jsSize.Value;
					cDataBase.GetBinData(jsDeviceKey.Content, index, offset, 
						ref requestedSize, ref dataOut);
				}
				// If fewer bytes came back than were asked for, the cached area is cleared, so the
				// next request for it goes back to the device; only the bytes received are
				// encoded.
				if((decimal) requestedSize < jsSize.Value)
				{
					cDataBase.ClearBinDB(index);
				}
				Json_Array ja = new Json_Array();
				Json_Object jo3 = new Json_Object();
				jo3[TagIndex] = jsIndex;
				jo3[TagSize] = new Json_Number(requestedSize);
				jo3[TagData] = new Json_String(
					Convert.ToBase64String(dataOut, 0, requestedSize));
				ja.Add(jo3);
				jo[jsDeviceKey.Content] = ja;
				jsonResponse[TagResult] = jo;
			}
			catch(ApplicationException Ex)
			{
				throw Ex;
			}
			catch(Exception ex)
			{
				cEventLog.Exception("Json GetBin",
					"Error: {0}", ex.Message);
				throw new ApplicationException("GetBin: process error");
			}
		}
		
		/// <summary>
		/// Writes base64 data into a writable bin area. Unlike GetBin, start, size and data are all
		/// required, and a running transfer is refused before any lookup. After a successful write
		/// the area's cache entry is cleared, so a later GetBin reads from the device, and index,
		/// size and start are echoed under result.{deviceKey}.
		/// </summary>
		private void SetBin(Json_Object jsonResponse, 
			Json_Value rpcParams)
		{
			try
			{
				if(rpcParams == null)
				{
					throw new ApplicationException(
						"SetBin: Missing parameters");
				}
				if(typeof(Json_Object) != rpcParams.GetType())
				{
					throw new ApplicationException(
						"SetBin: Wrong parameter type.");
				}
				Json_Object jsParams = rpcParams as Json_Object;
				if(!jsParams.Content.ContainsKey(TagDevice))
				{
					throw new ApplicationException(
						"SetBin: Missing devices parameter.");
				}
				Json_String jsDeviceKey = jsParams[TagDevice] as Json_String;

				if(!DBIF_RenmenoData.DevProperty(jsDeviceKey.Content, "BInfoSupport").Equals("true", 
					StringComparison.OrdinalIgnoreCase))
				{
					throw new ApplicationException("SetBin: Not supported");
				}
				if(!jsParams.Content.ContainsKey(TagIndex))
				{
					throw new ApplicationException(
						"SetBin: Missing index parameter.");
				}
				if(!jsParams.Content.ContainsKey(TagStart))
				{
					throw new ApplicationException(
						"SetBin: Missing start parameter.");
				}
				if(!jsParams.Content.ContainsKey(TagSize))
				{
					throw new ApplicationException(
						"SetBin: Missing size parameter.");
				}
				if(!jsParams.Content.ContainsKey(TagData))
				{
					throw new ApplicationException(
						"SetBin: Missing data parameter.");
				}
				if(_dataBase.GetBinActivity())
				{
					throw new ApplicationException("SetBin: busy");
				}
				Json_Number jsIndex = ((Json_Object) rpcParams)[TagIndex] as Json_Number;
				Json_Number jsStart = ((Json_Object) rpcParams)[TagStart] as Json_Number;
				Json_Number jsSize = ((Json_Object) rpcParams)[TagSize] as Json_Number;

				byte index = (byte) jsIndex.Value;

				cBinDataDB.cBinAreaInfo binInfo = null;
				cDataBase.GetBinInfo(jsDeviceKey.Content, index, ref binInfo);
				if(binInfo == null)
				{
					_dataBase.GetBinInfoList(jsDeviceKey.Content);
					if(!_dataBase.WaitForReady())
					{
						throw new ApplicationException("SetBin: No answer from device");
					}
					cDataBase.GetBinInfo(jsDeviceKey.Content, index, ref binInfo);
				}
				if(binInfo == null)
				{
					throw new ApplicationException("SetBin: Not available");
				}
				if(!binInfo.IsWritable)
				{
					throw new ApplicationException("SetBin: Mode not supported.");
				}
				if(jsStart == null)
				{
					jsStart = new Json_Number(binInfo.Start);
				}
				// Same range rules as GetBin: start must lie between Start and Start+Size, and
				// size may not run past the end of the area.
				if(jsStart.Value < binInfo.Start || 
					jsStart.Value > binInfo.Start + binInfo.Size)
				{
					throw new ApplicationException("SetBin: start address out of range.");
				}
				int offset = (int) jsStart.Value - (int) binInfo.Start;
				if(jsSize == null)
				{
					jsSize = new Json_Number((int) binInfo.Size - offset);
				}
				if(jsSize.Value < 0 || 
					jsSize.Value > binInfo.Start + binInfo.Size - jsStart.Value)
				{
					throw new ApplicationException("SetBin: size out of range.");
				}
				              
				int size = (int) jsSize.Value;
				byte[] data = Convert.FromBase64String(((Json_String) jsParams[TagData]).Content);
				// The decoded data must match size exactly, and size may not exceed 0x40000 bytes;
				// invalid base64 throws FormatException and ends as the generic process error.
				if(size > 0x40000 || data.Length != size)
				{
					throw new ApplicationException("SetBin: Wrong data size.");
				}

				// A false return from SetBinData is reported to the client as busy.
				if(!_dataBase.SetBinData(jsDeviceKey.Content, index, (int) jsStart.Value, 
					(int) jsSize.Value, data))
				{
					throw new ApplicationException("SetBin: busy");
				}
				// Only the written area's cache entry is cleared; other areas keep their cached
				// data.
				cDataBase.ClearBinDB(index);

				Json_Object jo2= new Json_Object();
				jo2[TagIndex] = jsIndex;
				jo2[TagSize] = jsSize;
				jo2[TagStart] = jsStart;
				Json_Object jo3 = new Json_Object();
				jo3[jsDeviceKey.Content] = jo2;
				jsonResponse[TagResult] = jo3;
			}
			catch(ApplicationException Ex)
			{
				throw Ex;
			}
			catch(Exception ex)
			{
				cEventLog.Exception("Json SetBin",
					"Error: {0}", ex.Message);
				throw new ApplicationException("SetBin: process error");
			}
		}
	}
}
