using System;
using System.IO;
using System.Text;
using nHashDataBase;

namespace nInternationalDB
{
  /// <summary>
  /// The translation tables of one language. The file holds one root element with the rows of all
  /// tables; a row is an element named after its table with a Key and a Text element, as
  /// HashDataTable reads and writes them. A missing key gives the key itself, except for the event
  /// messages, where it gives String.Empty so that cInternational adds the text.
  /// </summary>
  public class cInternationalDB
  {
    internal class cTextDT : HashDataTable
    {
      internal cTextDT(string tableName) : base(tableName)
      {
        Columns.Add("Text", typeof(string));
      }

      internal void AddItem(string key, string text)
      {
        AddItem(key, new object[] { text });
      }

      internal string GetItem(string key, string missing)
      {
        object[] values = (object[])this[key];
        return values == null ? missing : (string)values[0];
      }
    }

    internal cTextDT dtWebPageText = new cTextDT("WebPageText");
    internal cTextDT dtWebInterfaceItem = new cTextDT("WebInterfaceItem");
    internal cTextDT dtLowLevelMsg = new cTextDT("LowLevelMsg");
    internal cTextDT dtEventMsg = new cTextDT("EventMsg");
    internal cTextDT dtEventMsgArg = new cTextDT("EventMsgArg");
    internal cTextDT dtChannelName = new cTextDT("ChannelName");
    internal cTextDT dtChannelState = new cTextDT("ChannelState");
    internal cTextDT dtCultureSetting = new cTextDT("CultureSetting");

    private cTextDT[] Tables
    {
      get { return new cTextDT[] { dtWebPageText, dtWebInterfaceItem, dtLowLevelMsg, dtEventMsg, dtEventMsgArg, dtChannelName, dtChannelState, dtCultureSetting }; }
    }

    public void Clear()
    {
      foreach (cTextDT table in Tables)
        table.Clear();
    }

    public void ImportXml(MemoryStream xmlStream)
    {
      foreach (cTextDT table in Tables)
        table.ReadXml(xmlStream);
    }

    public void ExportXml(MemoryStream xmlStream)
    {
      byte[] root = Encoding.UTF8.GetBytes("<International>\r\n");
      xmlStream.Write(root, 0, root.Length);
      foreach (cTextDT table in Tables)
        table.WriteXml(xmlStream);
      root = Encoding.UTF8.GetBytes("</International>\r\n");
      xmlStream.Write(root, 0, root.Length);
    }

    public string GetWebPageText(string meta) { return dtWebPageText.GetItem(meta, meta); }
    public string GetWebInterfaceItem(string meta) { return dtWebInterfaceItem.GetItem(meta, meta); }
    public string GetLowLevelMsg(string meta) { return dtLowLevelMsg.GetItem(meta, meta); }
    public string GetTEventMsg(string meta) { return dtEventMsg.GetItem(meta, String.Empty); }
    public string GetEventMsgArg(string meta) { return dtEventMsgArg.GetItem(meta, meta); }
    public string GetChannelName(string meta) { return dtChannelName.GetItem(meta, meta); }
    public string GetChannelState(string meta) { return dtChannelState.GetItem(meta, meta); }
    public string GetCultureSetting(string meta) { return dtCultureSetting.GetItem(meta, meta); }
  }
}
