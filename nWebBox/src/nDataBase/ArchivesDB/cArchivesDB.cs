using System.IO;



namespace nDataBase.ArchivesDB
{
	/// <summary>
	///		Hash Table Database I/O routines of Mean Values
	///		Represents the data base of mean values for display on the web server
	///		Mean values are stored to XML compressed files seperately
	///		for public and user access
	/// </summary>
	public class cArchivesDB
	{
		//Define tables
		public cMeanDT dtMeanPublic;
		public cMeanDT dtMeanPrivate;
		public cMeanDT dtTest;
		public cParameterDT dtParameterChanges;

		/// <summary>
		/// The test table is built separately from the public and private mean tables and is
		/// cleared with them.
		/// </summary>
		public cArchivesDB()
		{
			dtMeanPublic	= new cMeanDT("MeanPublic");
			dtMeanPrivate	= new cMeanDT("MeanPrivate");
			dtParameterChanges	= new cParameterDT("Parameter");
			dtTest			= new cMeanDT("TestChannel");
		}

		public void Clear()
		{
			dtMeanPublic.Clear();
			dtMeanPrivate.Clear();
			dtParameterChanges.Clear();
			dtTest.Clear();
		}
		
		/// <summary>
		/// The caller owns the stream; the XML is written at its current position.
		/// </summary>
		internal void GetMeanPublicXml(MemoryStream xmlStream)
		{
			dtMeanPublic.WriteXml(xmlStream);
		}

		internal void GetMeanPrivateXml(MemoryStream xmlStream)
		{
			dtMeanPrivate.WriteXml(xmlStream);
		}

		internal void GetTestXml(MemoryStream xmlStream)
		{
			dtTest.WriteXml(xmlStream);
		}
		internal void GetParameterXml(MemoryStream xmlStream)
		{
			dtParameterChanges.WriteXml(xmlStream);
		}
	}
}
