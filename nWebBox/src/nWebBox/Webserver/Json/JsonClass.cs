using System;				// From Microsoft Corporation
using System.IO;			// From Microsoft Corporation
using System.Text;			// From Microsoft Corporation
using System.Collections;	// From Microsoft Corporation
using System.Globalization;	// From Microsoft Corporation

/// <summary>
/// Elements required for JSON (JavaScript Object Notation)
/// (http://www.json.org/)
/// </summary>
namespace nWebBox.Webserver.Json
{
	/// <summary>
	/// base class for any elements in a JSON context
	/// </summary>
	public abstract class JsonElement
	{
		#region Fields

		/// <summary>
		/// Content for a json call
		/// </summary>
		protected StringBuilder sbContentBuilder	= new StringBuilder();

		/// <summary>
		/// values for this element: either a string, or multiple json elements
		/// </summary>
		protected ArrayList values	= new ArrayList(16);

		/// <summary>
		/// name of this element, i.e. the string to be put before the actual values indicating
		/// the type of values ( such as "*" for anonymoose objects, or a name delimited by quotationmarks so 
		/// it would look like this "name")
		/// </summary>
		protected String name;

		#endregion

		#region Properties

		/// <summary>
		/// A string representation in JSON string format
		/// </summary>
		public abstract String JsonStr{get;}

		/// <summary>
		/// Name or Type of this element
		/// </summary>
		public String Name{get{return name;}set{name = value;}}

		#endregion

		#region Methods

		/// <summary>
		/// appends data to the stringbuilder
		/// </summary>
		/// <param name="Content"></param>
		protected void sbAppend(String Content)
		{
			// Throws NullReferenceException if Content is null.
			this.sbContentBuilder.Append(Content.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// clears the element, bot the stringbuffer as well as the actual values
		/// </summary>
		public void Clear()
		{
			sbContentBuilder.Remove(0, sbContentBuilder.Length);
			values.Clear();
		}

		/// <summary>
		/// Writes the content of this element to the given path.
		/// </summary>
		/// <param name="Path">the full path to the file where to write</param>
		public void WriteJsonFile(String Path)
		{
			StreamWriter file = null;
			try {
				// The false argument overwrites an existing file rather than appending to it.
				file = new StreamWriter(Path, false);
				file.Write(this.JsonStr);
				file.Flush();

			} catch(Exception e) {
				Console.WriteLine("EXCEPTION: {0}", e.Message);
			} finally {
				if (file != null)
					file.Close();
			}
		}
		#endregion


	}


	#region JsonObject
	/// <summary>
	/// JSON Object Datatype "{}"
	/// </summary>
	public class JsonObject:JsonElement
	{
		#region Constructors

		/// <summary>
		/// empty constructor
		/// </summary>
		public JsonObject()
		{
		}

		/// <summary>
		/// Constructor without a name
		/// </summary>
		/// <param name="Values"></param>
		public JsonObject(params JsonElement[] Values)
		{
			foreach(JsonElement element in Values)
				values.Add(element);
		}

		/// <summary>
		/// constructor with a names, if the first argument is a string which is put 
		/// before the json object for indentification - e.g. it can looke like this:
		/// "items"
		/// {"name":"Venezuela"}
		/// Give it a name of "items" and it will transform itself to the above string
		/// </summary>
		/// <param name="Name"></param>
		/// <param name="Values"></param>
		public JsonObject(string Name, params JsonElement[] Values)
		{
			name = Name;
			foreach(JsonElement element in Values)
				values.Add(element);
		}
		#endregion

		#region Properties
		/// <summary>
		/// converts this object into a json string
		/// </summary>
		public override string JsonStr
		{
			get
			{
				// A named object is written as a member, for example "items":{...}. An unnamed one
				// is written as a bare {...}.
				if(name != null)
					sbAppend(String.Format("\"{0}\":{{",name));
				else
					sbAppend("{");

				for(int i=0;i<values.Count;i++){
					// Children are written in the order they were added, with a comma only between
					// them. Two children give {a,b}, and none gives {}.
					sbAppend(((JsonElement)values[i]).JsonStr);
					if(i != values.Count-1)
						sbAppend(",");
				}

				sbAppend("}");

				String tmp = sbContentBuilder.ToString();
				// The builder is emptied after each read, so reading JsonStr again returns the
				// same text instead of doubling it.
				sbContentBuilder.Remove(0, sbContentBuilder.Length);
				return tmp;
			}
		}

		#endregion

		#region Methods
		/// <summary>
		/// Adds the given Json Element or all elements in an given array of elements to this list of elements
		/// </summary>
		/// <param name="Values"></param>
		public void Add(params JsonElement[] Values)
		{
			foreach(JsonElement element in Values)
				values.Add(element);
		}
		#endregion
	}
	#endregion

	#region jsonArray
	/// <summary>
	/// represents a json array
	/// </summary>
	public class JsonArray : JsonElement
	{
		#region Constructors
		/// <summary>
		/// empty constructor, maintained for reasons when the array gets buildt after the this object
		/// has been created
		/// </summary>
		public JsonArray()
		{
		}

		/// <summary>
		/// constructor with the array name pre set and a few elements
		/// </summary>
		/// <param name="Name"></param>
		/// <param name="Values"></param>
		public JsonArray(string Name, params JsonElement[] Values)
		{
			name = Name;
			foreach(JsonElement element in Values)
				values.Add(element);
		}

		#endregion

		#region Properties
		/// <summary>
		/// the json string of this element
		/// </summary>
		public override string JsonStr
		{
			get
			{
				// The name is always written, so an array with no name comes out as "":[...]. It
				// is only valid inside an object.
				sbAppend(String.Format("\"{0}\":",name));

				sbAppend("[");

				for(int i=0;i<values.Count;i++){
					sbAppend(((JsonElement)values[i]).JsonStr);
					if(i != values.Count-1)
						sbAppend(",");
				}

				sbAppend("]");

				String tmp = sbContentBuilder.ToString();
				sbContentBuilder.Remove(0, sbContentBuilder.Length);
				return tmp;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Adds any number (0-n) of values to this array
		/// </summary>
		/// <param name="Values"></param>
		public void Add(params JsonElement[] Values)
		{
			foreach(JsonElement element in Values)
				values.Add(element);
		}
		#endregion
	}
	#endregion

	#region JsonString
	/// <summary>
	/// represents a string value in this structure; this is mainly
	/// necessary as the name, or in other words the key:value storage
	/// which json provides
	/// </summary>
	public class JsonString : JsonElement
	{
		#region Constructors
		/// <summary>
		/// constructor with a name assigned to it:
		/// e.g "name":"string"
		/// </summary>
		/// <param name="Name"></param>
		/// <param name="Value"></param>
		public JsonString(string Name, string Value)
		{
			name = Name;
			values.Add(Value);
		}

		/// <summary>
		/// no name assigned constructor
		/// </summary>
		/// <param name="Value"></param>
		public JsonString(string Value)
		{
			name = null;
			values.Add(Value);
		}
		#endregion

		#region Properties
		/// <summary>
		/// the json code of this string element
		/// </summary>
		public override string JsonStr
		{
			get
			{
				string script = "null";
				string colname = "null";

				if(name != null)
					colname = name.Replace("\"","\\\"");
				if(values[0] != null)
					script = values[0].ToString().Replace("\\","\\\\").Replace("\"","\\\"").Replace("\t","\\t").Replace("\r","\\r").Replace("\n","\\n");

				// A null value with no name still comes out quoted, as "null". A named null value
				// comes out as a bare null.
				if(name == null && values[0] == null)
					return String.Format("\"{0}\"", script);
				else if(name == null){
					return String.Format("\"{0}\"", script);
				}
				else if(values[0] == null){
					return String.Format("\"{0}\":{1}", colname, script);
				}
				return String.Format("\"{0}\":\"{1}\"", colname, script);
			}
		}
		#endregion
	}
	#endregion

	#region JsonNumber
	/// <summary>
	/// Number in json "name":2 
	/// </summary>
	public class JsonNumber : JsonElement
	{
		#region Constructors
		/// <summary>
		/// constructs the number
		/// </summary>
		/// <param name="Name"></param>
		/// <param name="Value"></param>
		public JsonNumber(string Name, string Value)
		{
			name = Name;
			values.Add(Value);
		}
		#endregion

		#region Properties
		/// <summary>
		/// the json code of this number element
		/// </summary>
		public override string JsonStr
		{
			get
			{
				// The value is written without quotes or checks, so the caller must pass valid
				// JSON number text, for example "42" or "3.5".
				return String.Format("\"{0}\":{1}", name, this.values[0]);
			}
		}

		#endregion
	}
	#endregion

	#region JsonBoolean
	public class JsonBool : JsonElement
	{
		public JsonBool(string Name, bool Value)
		{
			name = Name;
			values.Add(Value);
		}
		public override string JsonStr
		{
			get
			{
				// ToString gives "True" or "False", and lowering it gives the JSON literals true
				// and false.
				return String.Format("\"{0}\":{1}", name,values[0].ToString().ToLower());
			}
		}
	}
	#endregion
}
