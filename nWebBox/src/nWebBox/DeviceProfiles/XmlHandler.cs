namespace nWebBox.DeviceProfiles
{
  /// <summary> XML reader handler </summary>
  public delegate void XmlHandler(System.Xml.XmlReader reader);
}
