using System;
using System.Reflection;


namespace RENMENO.Mlc.Interfaces.Rpc.LitJson
{
    /// <summary>
    /// Reflection data for one serializable member. IsField says whether Info is a FieldInfo or a
    /// PropertyInfo, and Type holds the member's value type.
    /// </summary>
    internal struct PropertyMetadata {
		public MemberInfo Info;
		public bool       IsField;
		public Type       Type;
	}

    /// <summary>
    /// Position states that the JSON reader and writer check against the current context: inside an
    /// array, inside an object, expecting a property name, or expecting a value.
    /// </summary>
    internal enum Condition {
        InArray,
		InObject,
		NotAProperty,
        Property,
		Value
    }       
	
	/// <summary>
	/// A delegate that creates an instance of type T, wrapped in an IJsonWrapper instance.
	///
	/// This delegate kind is used by ImporterFunc due to the .NET 2.0 lack of flexibility in
	/// relation to generics.
	/// </summary>
	public delegate IJsonWrapper WrapperFactory ();

	// Internal delegate that returns a populated instance of object
	internal delegate object ImporterFunc (object input);

	/// <summary>
	/// A generic delegate to create objects based on an existing instance that is passed to it.
	/// This is useful when one needs to convert from a JSON DataType to a non-native type.
	///
	/// ImporterFunc is used internally even on custom importers, therefore making it necessary to
	/// box input and output types.
	/// </summary>
	///
	/// <typeparam name="TJson">
	/// The DataType that the JsonLibrary knows how to convert into natively.
	/// </typeparam>
	///
	/// <typeparam name="TValue">
	/// The Datatype as which the JSON data should be treated afterwards.
	/// </typeparam>
	/// 
	/// <param name="input">An instance of TJson.</param>
	/// 
	/// <returns>An instance of TValue.</returns>
	public delegate TValue ImporterFunc<TJson, TValue> (TJson input);
	
	// Internal delegate to run the registered exporter upon a value
	internal delegate void ExporterFunc (object obj, JsonWriter writer);

	/// <summary>
	/// A generic delegate which transforms an object (instance of type T) into
	/// valid JSON markup using the instance of JsonWriter passed to it.
	/// </summary>
	/// <typeparam name="T">
	/// The DataType that serves as input to the exporter.
	/// </typeparam>
	/// 
	/// <param name="writer">
	/// A valid instance of JsonWriter to use while serializing the data.
	/// </param>
	public delegate void ExporterFunc<T> (T obj, JsonWriter writer);
}
