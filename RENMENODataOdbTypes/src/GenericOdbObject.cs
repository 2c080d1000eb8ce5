using System;

using RENMENO.Data.Odb.Types;
using RENMENO.Net.OdbCom;

namespace RENMENO.Data.Odb.Types
{
	// This file defines the odb_Object generic template.
	// To keep it simple all you have to do to create a specific Odb_Object Class is to follow
	// this pattern: 
	//
	// class GeneratedOdbObject24103 : GenericOdbObject<Record24103>
	//
	// Of course you can create more odbObject classes that are utilized within the overall odbObject.

	/// <summary>
	/// Generic odbObject class where T denotes a specific (see generated folder) odbObject record class
	/// </summary> 
	/// <remarks>
	/// In order to test an instance created using this template is deemed succesfull it needs to make it through 
	/// the constructor (see Initialized) and maybe BeginUpdate()
	/// </remarks> 
	public class GenericOdbObject<T> : OdbObject
		where T : OdbRecord, new()
	{
		/// <summary>
		/// Constructor to initializes the odb object by object Id
		/// </summary>
		/// <param name="sessionId">Unique ID for mapping. Identification of device.</param>
		/// <param name="userlevel">User level for this session.</param>
		/// <param name="susyId">Susy ID identifier for inverter.</param>
		/// <param name="serNum">Unique serial number identifier for inverter.</param>
		/// <param name="objectId">Unqiue object id that should be read.</param>
		/// <param name="initMode">Specifies whether to create and/or read.</param>
		/// <param name="sparseMode">Given object is within SparseList or not</param>
		public GenericOdbObject(UInt16 sessionId, 
								odb_Level userlevel, 
								UInt16 susyId,
								UInt32 serNum, 
								UInt16 objectId, 
								InitMode initMode, 
								bool sparseMode
								)
			: base(	sessionId, 
					userlevel, 
					susyId, 
					serNum, 
					objectId, 
					initMode, 
					sparseMode
					)
		{
		}

		/// <summary>
		/// Constructor to initializes the odb object by object Id
		/// </summary>
		/// <param name="sessionId">Unique ID for mapping. Identification of device.</param>
		/// <param name="userlevel">User level for this session.</param>
		/// <param name="susyId">Susy ID identifier for inverter.</param>
		/// <param name="serNum">Unique serial number identifier for inverter.</param>
		/// <param name="objectStruct">Specifies the object structure to access.</param>
		/// <param name="initMode">Specifies whether to create and/or read.</param>
		/// <param name="sparseMode">Given object is within SparseList or not</param>
		public GenericOdbObject(UInt16 sessionId, 
								odb_Level userlevel, 
								UInt16 susyId, 
								UInt32 serNum, 
								odb_ObjectStruct objectStruct, 
								InitMode initMode, 
								bool sparseMode
								)
			: base(	sessionId, 
					userlevel, 
					susyId, 
					serNum, 
					objectStruct, 
					initMode, 
					sparseMode)
		{
		}

		/// <summary>
		/// Returns the siblings within that specified index
		/// </summary>
		/// <param name="index">The index of the specific OdbObject</param>
		/// <returns>The siblings of the T class</returns>
		public new T[] Siblings(UInt32 index)
		{
			// Creates the entry with one default record if the index is unknown, so the result is
			// never empty.
			OdbRecord[] temp = base.Siblings(index);

			T[] records = new T[temp.Length];

			for (UInt32 a = 0; a < temp.Length; a++)
			{
				// The cast always holds, because NewRecord only makes T, unless records of another
				// type were put into SiblingList directly.
				records[a] = (T)temp[a];
			}

			return records;
		}

		/// <summary>
		/// Creates  a new record.
		/// </summary>
		/// <returns>The new object</returns>
		protected override OdbRecord NewRecord()
		{
			return (new T());
		}
	}
}
