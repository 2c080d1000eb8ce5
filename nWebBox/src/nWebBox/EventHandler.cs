using System;


namespace nWebBox
{
  /// <summary> event handler used in this class </summary>
  public delegate void EventHandler(object sender, EventArgs args);
}
