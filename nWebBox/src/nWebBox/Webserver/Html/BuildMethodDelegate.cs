using System.Text;




namespace nWebBox.Webserver.Html
{
  /// <summary>
  /// Section of an HTML table being built.
  /// </summary>
  internal enum TableArea
  {
    HEAD,
    BODY,
    FOOT
  }

  /// <summary> Method used to refresh or create template parts </summary>
  public delegate void BuildMethodDelegate(ref nWebBox.Webserver.CompactListener.HttpProcessorWebRequest httpReq, ref System.Text.StringBuilder template);
  
  /// <summary>
  /// Decides whether a page is rebuilt per request or cached after the first load.
  /// </summary>
  public enum PageTypes
  {
    /// <summary> Changes every time the request is normally processed </summary>
    DYNAMIC,
    /// <summary> Loaded once, cached in the responses instance </summary>
    STATIC
  }
}
