using nWebBox;
using nWebBox.Config;
using nWebBox.DeviceProfiles;
using nWebBox.Webserver.CompactListener;
using nDataBase;

using nDataBase.DevicesDB;

namespace nWebBox.Webserver.Html.Pages
{
  /// <summary> the tab items of the report rows </summary>
  public enum TabItems
  {
    /// <summary> none -> drawing the page only </summary>
    NONE,
    /// <summary> overview </summary>
    OVERVIEW,
    /// <summary> current values </summary>
    CURRENT_VALUES,
    /// <summary> parameter </summary>
    PARAMETER,
    /// <summary> test channels </summary>
    TEST_CHANNELS
  }
  
  /// <summary> the report pages </summary>
  public enum DevicePages
  {
    /// <summary> current values </summary>
    CURRENT_VALUES,
    /// <summary> parameter </summary>
    PARAMETER,
    /// <summary> test channels </summary>
    TESTCHANNELS,
    /// <summary> webbox </summary>
    WEBBOX,
    /// <summary> single plant view </summary>
    SINGLE,
    /// <summary> multi plant view </summary>
    MULTI
  }
  
  
}
