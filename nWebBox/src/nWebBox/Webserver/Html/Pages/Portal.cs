/*
 * Builds and handles the portal settings page: read-only properties render each form control from
 * the shared cWebExchange configuration, and ReplaceFields puts their HTML and label texts into
 * _metaTags under the template's placeholder keys. ProcessPostData reads the posted form, runs the
 * proxy, FTP, e-mail and SMS tests, stores all settings on Save, and always clears the session's
 * post data at the end. Each test first snapshots the affected cWebExchange values into the _old
 * fields, then applies the posted values so the test uses them. It also sets a _restore flag, so
 * that the next ReplaceFields renders the tested values and the result text and then writes the
 * snapshot back. Only Save calls StoreConfig, so test input never persists through this page.
 */
using System;
using System.Collections;
using System.Text;

using nHardware;
using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Html;
using nWebBox.Webserver.Session;
using nWebExchange;
using nWbRas;


namespace nWebBox.Webserver.Html.Pages
{
  /// <summary>
  /// Page class whose instance fields carry state between handling a post and rendering: the
  /// snapshots of the settings before a test, the test result texts, and the flags saying which
  /// group must be restored after the next render.
  /// </summary>
  internal class Portal : WebPage
  {
    #region [Constructor]
    public Portal()
    {
    }
    #endregion

    #region [Content Fields] (read-only objects needed for the content assembly)
    /// <summary>
    /// Opening form tag that posts back to wb_portal.htm, so every submit button below returns to
    /// this page and is told apart in ProcessPostData by its input name.
    /// </summary>
    private string Form
    {
      get
      {
        cHtmlFormOpener fo = new cHtmlFormOpener();

        fo.Method = "post";
        fo.ID = "idWBPortal";
        fo.Action = "wb_portal.htm";

        return fo.ToHtmlString();
      }
    }

    /// <summary>
    /// Submit button named BSave; ProcessPostData stores the whole form only when a value under
    /// this name is present.
    /// </summary>
    private string ButtonSave
    {
      get
      {
        cHtmlInput btn = new cHtmlInput("BSave", "submit");

        btn.Value = cLanguage.t("Buttons.Save");

        return btn.ToHtmlString();
      }
    }

    /// <summary>
    /// Submit button named BCancel; ProcessPostData has no branch for this name, so posting it only
    /// clears the session post data and no setting is written.
    /// </summary>
    private string ButtonCancel
    {
      get
      {
        cHtmlInput btn = new cHtmlInput("BCancel", "submit");

        btn.Value = cLanguage.t("Buttons.Cancel");

        return btn.ToHtmlString();
      }
    }

    /// <summary>
    /// Submit button named BFTPTest, handled by the FTP-push test branch of ProcessPostData.
    /// </summary>
    private string ButtonFtpTest
    {
      get
      {
        cHtmlInput btn = new cHtmlInput("BFTPTest", "submit");

        btn.Value = cLanguage.t("Buttons.FTPTest");

        return btn.ToHtmlString();
      }
    }

    /// <summary>
    /// Submit button named BProxyTest, handled by the proxy test branch, which runs
    /// InvokePortalTimeSync with the posted proxy values.
    /// </summary>
    private string ButtonProxyTest
    {
      get
      {
        cHtmlInput btn = new cHtmlInput("BProxyTest", "submit");

        btn.Value = cLanguage.t("Buttons.ProxyTest");

        return btn.ToHtmlString();
      }
    }

    /// <summary>
    /// E-mail test button, named BEmailTest to match the branch in ProcessPostData.
    /// </summary>
    private string ButtonDeviceMonitoringEmailTest
    {
      get
      {
        cHtmlInput btn = new cHtmlInput("BEmailTest", "submit");

        btn.Value = cLanguage.t("Buttons.EmailTest");
        // The disabled attribute is set while RasManager reports the connection as not idle, and
        // is left empty otherwise, so the button can only be pressed when RasManager.Idle is true.
        btn.Disabled = RasManager.Idle ? string.Empty : "disabled";

        return btn.ToHtmlString();
      }
    }

    /// <summary>
    /// SMS test button; it only appears inside the modem appendix built in ReplaceFields, and it is
    /// disabled under the same RasManager.Idle rule as the e-mail button.
    /// </summary>
    private string ButtonDeviceMonitoringSmsTest
    {
      get
      {
        cHtmlInput btn = new cHtmlInput("BSMSTest", "submit");

        btn.Value = cLanguage.t("Buttons.SMSTest");
        // Same rule as the e-mail test button: the attribute is "disabled" unless RasManager.Idle
        // is true.
        btn.Disabled = RasManager.Idle ? string.Empty : "disabled";

        return btn.ToHtmlString();
      }
    }

    /// <summary>
    /// "Yes" half of a radio pair; both halves share the name RadioButtonPortalUsage, so the
    /// browser posts only the checked one, as "on" or "off".
    /// </summary>
    private string RadioButtonPortalUsageOn
    {
      get
      {
        cHtmlRadioButton rbtn = new cHtmlRadioButton("RadioButtonPortalUsage");

        // Checked mirrors the stored flag and the Off button uses the negation, so exactly one
        // button of the pair starts checked.
        rbtn.Checked = cWebExchange.PortalUsage;
        rbtn.Value = "on";
        // Calls the page's SetPortal() script on click; that script lives in the page template,
        // not here.
        rbtn.OnClick = "SetPortal()";

        return rbtn.ToHtmlString();
      }
    }

    /// <summary>
    /// "No" half of the portal usage pair; Save treats anything other than "on" as off.
    /// </summary>
    private string RadioButtonPortalUsageOff
    {
      get
      {
        cHtmlRadioButton rbtn = new cHtmlRadioButton("RadioButtonPortalUsage");

        rbtn.Checked = !cWebExchange.PortalUsage;
        rbtn.Value = "off";
        rbtn.OnClick = "SetPortal()";

        return rbtn.ToHtmlString();
      }
    }

    /// <summary>
    /// Returns a bold notice for test builds and an empty string otherwise, so the
    /// wb_portal.UseTestPortal placeholder disappears from the page for other builds.
    /// </summary>
    private string UseTestPortal
    {
      get
      {
        string pageContent = string.Empty;

        // The running application version string is parsed into a RENMENOVersion, and its Revision
        // is compared against SWRevision.SC; only that revision produces the notice.
        if (new nWbHardware.Configuration.RENMENOVersion(Info.cWebBox.APP_Version).Revision == nWbHardware.Configuration
                                                                                                       .SWRevision.SC)
        {
          pageContent = "<b>" + "Testversion nur Nutzung des Testportals erlaubt!" + "</b>";
        }

        return pageContent;
      }
    }

    /// <summary>
    /// Text box showing cWebExchange.PlantIdentifier; the setter writes the value straight through
    /// with no check.
    /// </summary>
    private string PlantIdentifier
    {
      get
      {
        cHtmlInput inptxt = new cHtmlInput("PlantIdentifier");

        inptxt.Type = "text";
        inptxt.Value = cWebExchange.PlantIdentifier;

        return inptxt.ToHtmlString();
      }
      // Assigned from ProcessPostData on Save; any posted string is accepted.
      set { cWebExchange.PlantIdentifier = value; }
    }

    /// <summary>
    /// Text box for the plant name, limited to 30 characters in the browser; the setter writes
    /// through without a length check.
    /// </summary>
    private string PlantName
    {
      get
      {
        string tv = cWebExchange.NS_Plantname;
        cHtmlInput inptxt = new cHtmlInput("PlantName");

        inptxt.Type = "text";
        inptxt.Value = tv;
        inptxt.MaxLength = "30";

        return inptxt.ToHtmlString();
      }
      set { cWebExchange.NS_Plantname = value; }
    }

    /// <summary>
    /// Text box for the operator e-mail; the setter stores a value only when it passes a check.
    /// </summary>
    private string OperatorEmail
    {
      get
      {
        string tv = cWebExchange.SP_OperatorEmail;
        cHtmlInput inptxt = new cHtmlInput("OperatorEmail");

        inptxt.Type = "text";
        inptxt.Value = tv;

        return inptxt.ToHtmlString();
      }
      set
      {
        // A value that fails Tools.IsEmail is dropped without notice and the stored address stays
        // as it was, so the next render shows the old address again.
        if (Tools.IsEmail(value))
        {
          cWebExchange.SP_OperatorEmail = value;
        }
      }
    }

    /// <summary>
    /// Drop-down listing cWebExchange.Interfaces, with the entry whose ConfigValue matches
    /// SP_Interface1 preselected.
    /// </summary>
    private string Interface
    {
      get
      {
        string tv = cWebExchange.SP_Interface1;
        cWebExchange.structInterface[] interfaces = cWebExchange.Interfaces;
        cHtmlSelect indrp = new cHtmlSelect("Interface", "1");
        // One option object is reused for every entry; each pass overwrites Text, Value and
        // selected before ToHtmlString, so each emitted option carries only its own values.
        cHtmlOption opt = new cHtmlOption();

        foreach (cWebExchange.structInterface currentInterface in interfaces)
        {
          opt.Text = currentInterface.Name;
          opt.Value = currentInterface.ConfigValue;
          // IsSelected compares the stored value with this option's value, so at most the matching
          // entries are marked; when nothing matches, none is preselected.
          opt.selected = opt.IsSelected(tv, opt.Value);

          // Options are appended in the order of the Interfaces array, which is therefore the
          // order shown in the list.
          indrp.AddOption(opt.ToHtmlString());
        }

        return indrp.ToHtmlString();
      }
      // Written on Save from the posted "Interface" field without checking it against the list.
      set { cWebExchange.SP_Interface1 = value; }
    }

    /// <summary>
    /// Radio pair for proxy usage, following the same on/off scheme as the portal usage pair and
    /// the same SetPortal() hook.
    /// </summary>
    private string RadioButtonProxyServerUsageOn
    {
      get
      {
        cHtmlRadioButton rbtn = new cHtmlRadioButton("RadioButtonProxyServerUsage");

        rbtn.Checked = cWebExchange.SP_ProxyServerUsage;
        rbtn.Value = "on";
        rbtn.OnClick = "SetPortal()";

        return rbtn.ToHtmlString();
      }
    }

    private string RadioButtonProxyServerUsageOff
    {
      get
      {
        cHtmlRadioButton rbtn = new cHtmlRadioButton("RadioButtonProxyServerUsage");

        rbtn.Checked = !cWebExchange.SP_ProxyServerUsage;
        rbtn.Value = "off";
        rbtn.OnClick = "SetPortal()";

        return rbtn.ToHtmlString();
      }
    }

    /// <summary>
    /// Proxy URL box; GetProxySettings assigns it only after Tools.IsValidUri accepts the posted
    /// text.
    /// </summary>
    private string ProxyServerUrl
    {
      get
      {
        string tv = cWebExchange.SP_ProxyServerUrl;
        cHtmlInput inptxt = new cHtmlInput("ProxyServerUrl");

        inptxt.Type = "text";
        inptxt.Value = tv;
        inptxt.Style = "width: 150px;";
        inptxt.Size = "15";

        return inptxt.ToHtmlString();
      }
      set { cWebExchange.SP_ProxyServerUrl = value; }
    }

    /// <summary>
    /// Proxy port box; a five-character limit fits every port up to 65535, and GetProxySettings
    /// assigns it only after Tools.IsValidPort accepts the value.
    /// </summary>
    private string ProxyServerPort
    {
      get
      {
        string tv = cWebExchange.SP_ProxyServerPort;
        cHtmlInput inptxt = new cHtmlInput("ProxyServerPort");

        inptxt.Type = "text";
        inptxt.Value = tv;
        inptxt.Style = "width: 50px;";
        inptxt.MaxLength = "5";
        inptxt.Size = "5";

        return inptxt.ToHtmlString();
      }
      set { cWebExchange.SP_ProxyServerPort = value; }
    }

    /// <summary>
    /// Radio pair selecting whether the proxy needs a user name and password.
    /// </summary>
    private string RadioButtonProxyServerAuthenticationUsageOn
    {
      get
      {
        cHtmlRadioButton rbtn = new cHtmlRadioButton("RadioButtonProxyServerAuthenticationUsage");

        rbtn.Checked = cWebExchange.SP_ProxyServerAuthenticationUsage;
        rbtn.Value = "on";
        rbtn.OnClick = "SetPortal()";

        return rbtn.ToHtmlString();
      }
    }

    private string RadioButtonProxyServerAuthenticationUsageOff
    {
      get
      {
        cHtmlRadioButton rbtn = new cHtmlRadioButton("RadioButtonProxyServerAuthenticationUsage");

        rbtn.Checked = !cWebExchange.SP_ProxyServerAuthenticationUsage;
        rbtn.Value = "off";
        rbtn.OnClick = "SetPortal()";

        return rbtn.ToHtmlString();
      }
    }

    /// <summary>
    /// Proxy user name box; the setter accepts any posted string.
    /// </summary>
    private string ProxyServerAuthenticationUser
    {
      get
      {
        string tv = cWebExchange.SP_ProxyServerAuthenticationUser;
        cHtmlInput inptxt = new cHtmlInput("ProxyServerAuthenticationUser");

        inptxt.Type = "text";
        inptxt.Value = tv;
        inptxt.Style = "width: 100px;";

        return inptxt.ToHtmlString();
      }
      set { cWebExchange.SP_ProxyServerAuthenticationUser = value; }
    }

    /// <summary>
    /// Proxy password box of type password, so the browser masks it; the stored value is still
    /// placed in the value attribute, so the field arrives prefilled.
    /// </summary>
    private string ProxyServerAuthenticationPassword
    {
      get
      {
        string tv = cWebExchange.SP_ProxyServerAuthenticationPassword;
        cHtmlInput inptxt = new cHtmlInput("ProxyServerAuthenticationPassword");

        inptxt.Type = "password";
        inptxt.Value = tv;
        inptxt.Style = "width: 100px;";

        return inptxt.ToHtmlString();
      }
      set { cWebExchange.SP_ProxyServerAuthenticationPassword = value; }
    }

    /// <summary>
    /// FTP-push usage radio pair; both halves call the page's SetFTPPush() script instead of
    /// SetPortal().
    /// </summary>
    private string RadioButtonFtpPushUsageOn
    {
      get
      {
        cHtmlRadioButton rbtn = new cHtmlRadioButton("RadioButtonFTPPushUsage");

        rbtn.Checked = cWebExchange.UL_FTPPushUsage;
        rbtn.Value = "on";
        rbtn.OnClick = "SetFTPPush()";

        return rbtn.ToHtmlString();
      }
    }

    private string RadioButtonFtpPushUsageOff
    {
      get
      {
        cHtmlRadioButton rbtn = new cHtmlRadioButton("RadioButtonFTPPushUsage");

        rbtn.Checked = !cWebExchange.UL_FTPPushUsage;
        rbtn.Value = "off";
        rbtn.OnClick = "SetFTPPush()";

        return rbtn.ToHtmlString();
      }
    }

    /// <summary>
    /// FTP server URL box with a 128-character limit; GetFtpSettings assigns it only after
    /// Tools.IsValidUri accepts it.
    /// </summary>
    private string FtpPushServerUrl
    {
      get
      {
        string tv = cWebExchange.UL_FTPPushServerUrl;
        cHtmlInput inptxt = new cHtmlInput("FTPPushServerUrl");

        inptxt.Type = "text";
        inptxt.Value = tv;
        inptxt.Style = "width: 150px;";
        inptxt.MaxLength = "128";
        inptxt.Size = "128";

        return inptxt.ToHtmlString();
      }
      set { cWebExchange.UL_FTPPushServerUrl = value; }
    }

    /// <summary>
    /// FTP port box, limited and checked the same way as the proxy port.
    /// </summary>
    private string FtpPushServerPort
    {
      get
      {
        string tv = cWebExchange.UL_FTPPushServerPort;
        cHtmlInput inptxt = new cHtmlInput("FTPPushServerPort");

        inptxt.Type = "text";
        inptxt.Value = tv;
        inptxt.Style = "width: 50px;";
        inptxt.MaxLength = "5";
        inptxt.Size = "5";

        return inptxt.ToHtmlString();
      }
      set { cWebExchange.UL_FTPPushServerPort = value; }
    }

    /// <summary>
    /// Radio pair selecting whether the FTP server needs credentials, wired to SetFTPPush() like
    /// the usage pair.
    /// </summary>
    private string RadioButtonFtpPushServerAuthenticationUsageOn
    {
      get
      {
        cHtmlRadioButton rbtn = new cHtmlRadioButton("RadioButtonFTPPushServerAuthenticationUsage");

        rbtn.Checked = cWebExchange.UL_FTPPushServerAuthenticationUsage;
        rbtn.Value = "on";
        rbtn.OnClick = "SetFTPPush()";

        return rbtn.ToHtmlString();
      }
    }

    private string RadioButtonFtpPushServerAuthenticationUsageOff
    {
      get
      {
        cHtmlRadioButton rbtn = new cHtmlRadioButton("RadioButtonFTPPushServerAuthenticationUsage");

        rbtn.Checked = !cWebExchange.UL_FTPPushServerAuthenticationUsage;
        rbtn.Value = "off";
        rbtn.OnClick = "SetFTPPush()";

        return rbtn.ToHtmlString();
      }
    }

    /// <summary>
    /// FTP user name box; accepted as posted.
    /// </summary>
    private string FtpPushServerAuthenticationUser
    {
      get
      {
        string tv = cWebExchange.UL_FTPPushServerAuthenticationUser;
        cHtmlInput inptxt = new cHtmlInput("FTPPushServerAuthenticationUser");

        inptxt.Type = "text";
        inptxt.Value = tv;
        inptxt.Style = "width: 100px;";

        return inptxt.ToHtmlString();
      }
      set { cWebExchange.UL_FTPPushServerAuthenticationUser = value; }
    }

    /// <summary>
    /// FTP password box of type password, prefilled with the stored value like the proxy password.
    /// </summary>
    private string FtpPushServerAuthenticationPassword
    {
      get
      {
        string tv = cWebExchange.UL_FTPPushServerAuthenticationPassword;
        cHtmlInput inptxt = new cHtmlInput("FTPPushServerAuthenticationPassword");

        inptxt.Type = "password";
        inptxt.Value = tv;
        inptxt.Style = "width: 100px;";

        return inptxt.ToHtmlString();
      }
      set { cWebExchange.UL_FTPPushServerAuthenticationPassword = value; }
    }

    /// <summary>
    /// FTP target path box; the posted path is stored without any format check.
    /// </summary>
    private string FtpPushServerPath
    {
      get
      {
        string tv = cWebExchange.UL_FTPPushServerPath;
        cHtmlInput inptxt = new cHtmlInput("FTPPushServerPath");

        inptxt.Type = "text";
        inptxt.Value = tv;
        inptxt.Style = "width: 150px;";

        return inptxt.ToHtmlString();
      }
      set { cWebExchange.UL_FTPPushServerPath = value; }
    }

    /// <summary>
    /// Device monitoring on/off pair; its clicks and those of the e-mail and SMS pairs go to
    /// SetDeviceMonitoring().
    /// </summary>
    private string RadioButtonDeviceMonitoringUsageOn
    {
      get
      {
        cHtmlRadioButton rbtn = new cHtmlRadioButton("RadioButtonDeviceMonitoringUsage");

        rbtn.Checked = cWebExchange.DM_Usage;
        rbtn.Value = "on";
        rbtn.OnClick = "SetDeviceMonitoring()";

        return rbtn.ToHtmlString();
      }
    }

    private string RadioButtonDeviceMonitoringUsageOff
    {
      get
      {
        cHtmlRadioButton rbtn = new cHtmlRadioButton("RadioButtonDeviceMonitoringUsage");

        rbtn.Checked = !cWebExchange.DM_Usage;
        rbtn.Value = "off";
        rbtn.OnClick = "SetDeviceMonitoring()";

        return rbtn.ToHtmlString();
      }
    }

    /// <summary>
    /// Escalation radio pair; unlike the other pairs it has no OnClick handler, so toggling it runs
    /// no page script.
    /// </summary>
    private string RadioButtonDeviceMonitoringEscalationOn
    {
      get
      {
        cHtmlRadioButton rbtn = new cHtmlRadioButton("RadioButtonDeviceMonitoringEscalation");

        rbtn.Checked = cWebExchange.DM_Escalation;
        rbtn.Value = "on";

        return rbtn.ToHtmlString();
      }
    }

    private string RadioButtonDeviceMonitoringEscalationOff
    {
      get
      {
        cHtmlRadioButton rbtn = new cHtmlRadioButton("RadioButtonDeviceMonitoringEscalation");

        rbtn.Checked = !cWebExchange.DM_Escalation;
        rbtn.Value = "off";

        return rbtn.ToHtmlString();
      }
    }

    /// <summary>
    /// Radio pair switching e-mail notification for device monitoring.
    /// </summary>
    private string RadioButtonDeviceMonitoringEMailUsageOn
    {
      get
      {
        cHtmlRadioButton rbtn = new cHtmlRadioButton("RadioButtonDeviceMonitoringEMailUsage");

        rbtn.Checked = cWebExchange.DM_EMailUsage;
        rbtn.Value = "on";
        rbtn.OnClick = "SetDeviceMonitoring()";

        return rbtn.ToHtmlString();
      }
    }

    private string RadioButtonDeviceMonitoringEMailUsageOff
    {
      get
      {
        cHtmlRadioButton rbtn = new cHtmlRadioButton("RadioButtonDeviceMonitoringEMailUsage");

        rbtn.Checked = !cWebExchange.DM_EMailUsage;
        rbtn.Value = "off";
        rbtn.OnClick = "SetDeviceMonitoring()";

        return rbtn.ToHtmlString();
      }
    }

    /// <summary>
    /// Monitoring e-mail box; the setter checks it with Tools.IsXEmail, not the Tools.IsEmail used
    /// for the operator address.
    /// </summary>
    private string DeviceMonitoringEMailAddress
    {
      get
      {
        string tv = cWebExchange.DM_EMailAddress;
        cHtmlInput inptxt = new cHtmlInput("DeviceMonitoringEMailAddress");

        inptxt.Type = "text";
        inptxt.Value = tv;

        return inptxt.ToHtmlString();
      }
      set
      {
        // Values rejected by Tools.IsXEmail are ignored and DM_EMailAddress keeps its previous
        // value.
        if (Tools.IsXEmail(value))
        {
          cWebExchange.DM_EMailAddress = value;
        }
      }
    }

    /// <summary>
    /// SMS usage radio pair; it is rendered only through the modem appendix in ReplaceFields.
    /// </summary>
    private string RadioButtonDeviceMonitoringSmsUsageOn
    {
      get
      {
        cHtmlRadioButton rbtn = new cHtmlRadioButton("RadioButtonDeviceMonitoringSMSUsage");

        rbtn.Checked = cWebExchange.DM_SMSUsage;
        rbtn.Value = "on";
        rbtn.OnClick = "SetDeviceMonitoring()";

        return rbtn.ToHtmlString();
      }
    }

    private string RadioButtonDeviceMonitoringSmsUsageOff
    {
      get
      {
        cHtmlRadioButton rbtn = new cHtmlRadioButton("RadioButtonDeviceMonitoringSMSUsage");

        rbtn.Checked = !cWebExchange.DM_SMSUsage;
        rbtn.Value = "off";
        rbtn.OnClick = "SetDeviceMonitoring()";

        return rbtn.ToHtmlString();
      }
    }

    /// <summary>
    /// SMS number box, also rendered only when a GSM modem is installed.
    /// </summary>
    private string DeviceMonitoringSmsNumber
    {
      get
      {
        string tv = cWebExchange.DM_SMSNumber;
        cHtmlInput inptxt = new cHtmlInput("DeviceMonitoringSMSNumber");

        inptxt.Type = "text";
        inptxt.Value = tv;

        return inptxt.ToHtmlString();
      }
      set
      {
        // Only numbers accepted by Tools.IsPhoneNo are stored; anything else leaves DM_SMSNumber
        // unchanged.
        if (Tools.IsPhoneNo(value))
        {
          cWebExchange.DM_SMSNumber = value;
        }
      }
    }

    /// <summary>
    /// Upload frequency list with 21 entries: "MAX" first, then 1 to 20 shown as "1x" to "20x",
    /// with the entry equal to SP_UploadCycle preselected.
    /// </summary>
    private string UploadCycles
    {
      get
      {
        string tv = cWebExchange.SP_UploadCycle;
        cHtmlSelect indrp = new cHtmlSelect("UploadCycles", "1");
        cHtmlOption opt = new cHtmlOption();

        // The "MAX" text is fixed here and not looked up by language key, unlike the "MAX" entry
        // of MaxUploadAttempts.
        opt.Text = "Max";
        opt.Value = "MAX";
        opt.selected = opt.IsSelected(tv, opt.Value);
        indrp.AddOption(opt.ToHtmlString());

        // Option values are the plain numbers ("1" to "20"), so the stored cycle has to be in the
        // same form to match one of them.
        for (int i = 1; i <= 20; i++)
        {
          opt.Text = i.ToString() + "x";
          opt.Value = i.ToString();
          opt.selected = opt.IsSelected(tv, opt.Value);
          indrp.AddOption(opt.ToHtmlString());
        }

        return indrp.ToHtmlString();
      }
      set { cWebExchange.SP_UploadCycle = value; }
    }

    /// <summary>
    /// Hour list for the start of the upload window, read from the stored time string
    /// PortalUploadStartTime.
    /// </summary>
    private string UploadStartHour
    {
      get
      {
        // "ERR" stays as the current value when the stored time cannot be parsed; it then matches
        // none of the numeric options.
        string tv = "ERR";
        cHtmlSelect indrp = new cHtmlSelect("UploadStartHour", "1");
        cHtmlOption opt = new cHtmlOption();

        try
        {
          // Save writes this value with TimeSpan.ToString, for example "07:30:00", which
          // DateTime.Parse reads back as hour 7 and minute 30.
          DateTime dt = DateTime.Parse(cWebExchange.PortalUploadStartTime);

          tv = dt.Hour.ToString();
        }

        catch
        {
          // On a parse failure an extra "ERR" option is added first and selected, so the list
          // shows that the stored time is unreadable instead of quietly defaulting to 0.
          opt.Text = tv;
          opt.Value = tv;
          opt.selected = true;
          indrp.AddOption(opt.ToHtmlString());
        }

        // Hours 0 to 23 with no leading zero; for "07:30:00" tv is "7" and the option with value
        // "7" is selected.
        for (int i = 0; i < 24; i++)
        {
          opt.Text = i.ToString();
          opt.Value = i.ToString();
          opt.selected = opt.IsSelected(tv, opt.Value);

          indrp.AddOption(opt.ToHtmlString());
        }

        return indrp.ToHtmlString();
      }
    }

    /// <summary>
    /// Minute list for the start of the upload window, offering only quarter hours.
    /// </summary>
    private string UploadStartMinute
    {
      get
      {
        string tv = "ERR";
        cHtmlSelect indrp = new cHtmlSelect("UploadStartMinute", "1");
        cHtmlOption opt = new cHtmlOption();

        try
        {
          DateTime dt = DateTime.Parse(cWebExchange.PortalUploadStartTime);

          // Minute is formatted without padding, so "07:30:00" gives tv = "30", which matches the
          // option "30".
          tv = dt.Minute.ToString();
        }

        catch
        {
          // Same "ERR" fallback as the hour list when PortalUploadStartTime cannot be parsed.
          opt.Text = tv;
          opt.Value = tv;
          opt.selected = true;
          indrp.AddOption(opt.ToHtmlString());
        }

        // Steps of 15 give the four options 00, 15, 30 and 45; a stored minute outside these steps
        // matches none of them.
        for (int i = 0; i < 60; i += 15) // 4 Steps
        {
          // The "00" format pads to two digits, so the values are "00", "15", "30" and "45".
          opt.Text = i.ToString("00");
          opt.Value = i.ToString("00");
          opt.selected = opt.IsSelected(tv, opt.Value);

          indrp.AddOption(opt.ToHtmlString());
        }

        return indrp.ToHtmlString();
      }
    }

    /// <summary>
    /// End-of-window hour list; it works like UploadStartHour but reads PortalUploadEndTime.
    /// </summary>
    private string UploadEndHour
    {
      get
      {
        string tv = "ERR";
        cHtmlSelect indrp = new cHtmlSelect("UploadEndHour", "1");
        cHtmlOption opt = new cHtmlOption();

        try
        {
          DateTime dt = DateTime.Parse(cWebExchange.PortalUploadEndTime);

          tv = dt.Hour.ToString();
        }

        catch
        {
          opt.Text = tv;
          opt.Value = tv;
          opt.selected = true;
          indrp.AddOption(opt.ToHtmlString());
        }

        for (int i = 0; i < 24; i++)
        {
          opt.Text = i.ToString();
          opt.Value = i.ToString();
          opt.selected = opt.IsSelected(tv, opt.Value);

          indrp.AddOption(opt.ToHtmlString());
        }

        return indrp.ToHtmlString();
      }
    }

    /// <summary>
    /// End-of-window minute list; it works like UploadStartMinute but reads PortalUploadEndTime.
    /// </summary>
    private string UploadEndMinute
    {
      get
      {
        string tv = "ERR";
        cHtmlSelect indrp = new cHtmlSelect("UploadEndMinute", "1");
        cHtmlOption opt = new cHtmlOption();

        try
        {
          DateTime dt = DateTime.Parse(cWebExchange.PortalUploadEndTime);

          tv = dt.Minute.ToString();
        }

        catch
        {
          opt.Text = tv;
          opt.Value = tv;
          opt.selected = true;
          indrp.AddOption(opt.ToHtmlString());
        }

        for (int i = 0; i < 60; i += 15) // 4 Steps
        {
          opt.Text = i.ToString("00");
          opt.Value = i.ToString("00");
          opt.selected = opt.IsSelected(tv, opt.Value);

          indrp.AddOption(opt.ToHtmlString());
        }

        return indrp.ToHtmlString();
      }
    }

    /// <summary>
    /// Attempts list with 11 entries: a "MAX" entry whose text comes from cLanguage.t, then 5 to 50
    /// in steps of 5.
    /// </summary>
    private string MaxUploadAttempts
    {
      get
      {
        // The preselected entry is the one equal to cWebExchange.PortalDialOutAttempts.
        string tv = cWebExchange.PortalDialOutAttempts;
        cHtmlSelect indrp = new cHtmlSelect("MaxUploadAttempts", "1");
        cHtmlOption opt = new cHtmlOption();

        opt.Text = cLanguage.t("wb_portal.UploadAttempts.Max");
        opt.Value = "MAX";
        opt.selected = opt.IsSelected(tv, opt.Value);
        indrp.AddOption(opt.ToHtmlString());

        // With i starting at 5 and stepping by 5 up to 50, the values are 5, 10, 15, ..., 50,
        // shown as "5x" to "50x".
        for (int i = 5; i <= 50; i += 5)
        {
          opt.Text = i.ToString() + "x";
          opt.Value = i.ToString();
          opt.selected = opt.IsSelected(tv, opt.Value);

          indrp.AddOption(opt.ToHtmlString());
        }

        return indrp.ToHtmlString();
      }
      set { cWebExchange.SP_UploadCycle = value; }
    }

    /// <summary>
    /// Auto-update radio pair without an OnClick handler; Save accepts its value only while portal
    /// usage is on.
    /// </summary>
    private string RadioButtonAutoUpdateOn
    {
      get
      {
        cHtmlRadioButton rbtn = new cHtmlRadioButton("RadioButtonAutoUpdate");

        rbtn.Checked = cWebExchange.AutoUpdate;
        rbtn.Value = "on";

        return rbtn.ToHtmlString();
      }
    }

    private string RadioButtonAutoUpdateOff
    {
      get
      {
        cHtmlRadioButton rbtn = new cHtmlRadioButton("RadioButtonAutoUpdate");

        rbtn.Checked = !cWebExchange.AutoUpdate;
        rbtn.Value = "off";

        return rbtn.ToHtmlString();
      }
    }
    #endregion

    #region [Content methods] (public methods needed for the content-assembly)
    /// <summary>
    /// Fills _metaTags, keyed by the template placeholder names, with label texts from cLanguage.t
    /// and the HTML of every control. Each control getter reads the live cWebExchange values at
    /// this moment, so values applied by a test are what the page shows. The restore step is called
    /// only at the very end, after all getters have run.
    /// </summary>
    protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
    {
      // Form
      _metaTags["wb_portal.Form"] = Form;

      // Settings
      _metaTags["wb_portal.lblSettingsCaption"] = cLanguage.t("wb_portal.lblSettingsCaption");
      // Label and control keys are set in the order of the page sections; since these are plain
      // key assignments, the order does not matter except for the final RestoreUnsavedSettings
      // call.
      _metaTags["wb_portal.lblCaption"] = cLanguage.t("wb_portal.lblCaption");
      _metaTags["wb_portal.lblPortalUsage"] = cLanguage.t("wb_portal.lblPortalUsage");
      _metaTags["wb_portal.RadioButtonPortalUsageOn"] = RadioButtonPortalUsageOn;
      _metaTags["Yes"] = cLanguage.t("Yes");
      _metaTags["wb_portal.RadioButtonPortalUsageOff"] = RadioButtonPortalUsageOff;
      _metaTags["No"] = cLanguage.t("No");
      // Empty unless the build revision is SC, so the placeholder stays blank for other builds.
      _metaTags["wb_portal.UseTestPortal"] = UseTestPortal;
      _metaTags["wb_portal.lblPlantIdentifier"] = cLanguage.t("wb_portal.lblPlantIdentifier");
      _metaTags["wb_portal.PlantIdentifier"] = PlantIdentifier;
      _metaTags["wb_portal.lblPlantname"] = cLanguage.t("wb_portal.lblPlantname");
      _metaTags["wb_portal.PlantName"] = PlantName;
      _metaTags["wb_portal.lblOperatorEmail"] = cLanguage.t("wb_portal.lblOperatorEmail");
      _metaTags["wb_portal.OperatorEmail"] = OperatorEmail;
      _metaTags["wb_portal.ButtonSave"] = ButtonSave;
      _metaTags["wb_portal.ButtonCancel"] = ButtonCancel;

      // Interface
      _metaTags["wb_portal.lblInterface"] = cLanguage.t("wb_portal.lblInterface");
      _metaTags["wb_portal.Interface1"] = Interface;

      // Proxy Server
      _metaTags["wb_portal.lblProxyServerUsage"] = cLanguage.t("wb_portal.lblProxyServerUsage");
      _metaTags["wb_portal.RadioButtonProxyServerUsageOn"] = RadioButtonProxyServerUsageOn;
      _metaTags["wb_portal.RadioButtonProxyServerUsageOff"] = RadioButtonProxyServerUsageOff;
      _metaTags["wb_portal.lblProxyServerUrl"] = cLanguage.t("wb_portal.lblProxyServerUrl");
      _metaTags["wb_portal.lblProxyServerPort"] = cLanguage.t("wb_portal.lblProxyServerPort");
      _metaTags["wb_portal.ProxyServerUrl"] = ProxyServerUrl;
      _metaTags["wb_portal.ProxyServerPort"] = ProxyServerPort;
      _metaTags["wb_portal.lblProxyServerAuthenticationUsage"] = cLanguage.t("wb_portal.lblProxyServerAuthenticationUsage");
      _metaTags["wb_portal.RadioButtonProxyServerAuthenticationUsageOn"] = RadioButtonProxyServerAuthenticationUsageOn;
      _metaTags["wb_portal.RadioButtonProxyServerAuthenticationUsageOff"] = RadioButtonProxyServerAuthenticationUsageOff;
      _metaTags["wb_portal.lblProxyServerAuthenticationUser"] = cLanguage.t("wb_portal.lblProxyServerAuthenticationUser");
      _metaTags["wb_portal.lblProxyServerAuthenticationPassword"] = cLanguage.t("wb_portal.lblProxyServerAuthenticationPassword");
      _metaTags["wb_portal.ProxyServerAuthenticationUser"] = ProxyServerAuthenticationUser;
      _metaTags["wb_portal.ProxyServerAuthenticationPassword"] = ProxyServerAuthenticationPassword;

      // FTP-Push
      _metaTags["wb_portal.lblFTPPushCaption"] = cLanguage.t("wb_portal.lblFTPPushCaption");
      _metaTags["wb_portal.lblFTPPushUsage"] = cLanguage.t("wb_portal.lblFTPPushUsage");
      _metaTags["wb_portal.RadioButtonFTPPushUsageOn"] = RadioButtonFtpPushUsageOn;
      _metaTags["wb_portal.RadioButtonFTPPushUsageOff"] = RadioButtonFtpPushUsageOff;
      _metaTags["wb_portal.lblFTPPushServerUrl"] = cLanguage.t("wb_portal.lblFTPPushServerUrl");
      _metaTags["wb_portal.lblFTPPushServerPort"] = cLanguage.t("wb_portal.lblFTPPushServerPort");
      _metaTags["wb_portal.FTPPushServerUrl"] = FtpPushServerUrl;
      _metaTags["wb_portal.FTPPushServerPort"] = FtpPushServerPort;
      _metaTags["wb_portal.lblFTPPushServerAuthenticationUsage"] = cLanguage.t("wb_portal.lblFTPPushServerAuthenticationUsage");
      _metaTags["wb_portal.RadioButtonFTPPushServerAuthenticationUsageOn"] = RadioButtonFtpPushServerAuthenticationUsageOn;
      _metaTags["wb_portal.RadioButtonFTPPushServerAuthenticationUsageOff"] = RadioButtonFtpPushServerAuthenticationUsageOff;
      _metaTags["wb_portal.lblFTPPushServerAuthenticationUser"] = cLanguage.t("wb_portal.lblFTPPushServerAuthenticationUser");
      _metaTags["wb_portal.lblFTPPushServerAuthenticationPassword"] = cLanguage.t("wb_portal.lblFTPPushServerAuthenticationPassword");
      _metaTags["wb_portal.FTPPushServerAuthenticationUser"] = FtpPushServerAuthenticationUser;
      _metaTags["wb_portal.FTPPushServerAuthenticationPassword"] = FtpPushServerAuthenticationPassword;
      _metaTags["wb_portal.lblFTPPushPath"] = cLanguage.t("wb_portal.lblFTPPushPath");
      _metaTags["wb_portal.FTPPushServerPath"] = FtpPushServerPath;

      // Upload-Options
      _metaTags["wb_portal.lblUploadCaption"] = cLanguage.t("wb_portal.lblUploadCaption");

      _metaTags["wb_portal.lblProxyTest"] = cLanguage.t("wb_portal.lblProxyTest");
      _metaTags["wb_portal.ButtonProxyTest"] = ButtonProxyTest;
      // Result texts left by ProcessPostData are shown once; RestoreUnsavedSettings blanks them
      // after this render.
      _metaTags["wb_portal.ProxyTestResult"] = _proxyTestResult;

      _metaTags["wb_portal.lblFTPPushTest"] = cLanguage.t("wb_portal.lblFTPPushTest");
      _metaTags["wb_portal.ButtonFTPTest"] = ButtonFtpTest;
      _metaTags["wb_portal.FTPTestResult"] = _ftpTestResult;

      // Device monitoring
      _metaTags["wb_portal.lblDeviceMonitoringCaption"] = cLanguage.t("wb_portal.lblDeviceMonitoringCaption");
      _metaTags["wb_portal.lblDeviceMonitoringUsage"] = cLanguage.t("wb_portal.lblDeviceMonitoringUsage");
      _metaTags["wb_portal.RadioButtonDeviceMonitoringUsageOn"] = RadioButtonDeviceMonitoringUsageOn;
      _metaTags["wb_portal.RadioButtonDeviceMonitoringUsageOff"] = RadioButtonDeviceMonitoringUsageOff;
      _metaTags["wb_portal.lblDeviceMonitoringEscalationUsage"] = cLanguage.t("wb_portal.lblDeviceMonitoringEscalationUsage");
      _metaTags["wb_portal.RadioButtonDeviceMonitoringEscalationOn"] = RadioButtonDeviceMonitoringEscalationOn;
      _metaTags["wb_portal.RadioButtonDeviceMonitoringEscalationOff"] = RadioButtonDeviceMonitoringEscalationOff;

      _metaTags["wb_portal.lblDeviceMonitoringEMailUsage"] = cLanguage.t("wb_portal.lblDeviceMonitoringEMailUsage");
      _metaTags["wb_portal.lblDeviceMonitoringEMailUsagePortal"] = cLanguage.t("wb_portal.lblDeviceMonitoringEMailUsagePortal");
      _metaTags["wb_portal.RadioButtonDeviceMonitoringEMailUsageOn"] = RadioButtonDeviceMonitoringEMailUsageOn;
      _metaTags["wb_portal.RadioButtonDeviceMonitoringEMailUsageOff"] = RadioButtonDeviceMonitoringEMailUsageOff;
      _metaTags["wb_portal.lblDeviceMonitoringEMailAddress"] = cLanguage.t("wb_portal.lblDeviceMonitoringEMailAddress");
      _metaTags["wb_portal.DeviceMonitoringEMailAddress"] = DeviceMonitoringEMailAddress;
      _metaTags["wb_portal.lblDeviceMonitoringEMailTest"] = cLanguage.t("wb_portal.lblDeviceMonitoringEMailTest");
      _metaTags["wb_portal.btnDeviceMonitoringEMailTest"] = ButtonDeviceMonitoringEmailTest;
      _metaTags["wb_portal.EMailTestResult"] = _emailTestResult;

      // The SMS rows exist only when RasManager reports a GSM modem; without one the placeholder
      // is set to an empty string so no SMS controls appear.
      if (RasManager.GsmModemInstalled)
      {
        // Row markup with its own <%key%> placeholders; it is filled here and then placed as one
        // value into the main template's wb_portal.lblDeviceMonitoringModemInstalled slot.
        StringBuilder template_appendix = new StringBuilder
          (
        #region [Template ASP]
          "\t\t\t\t<tr id='idDevMonSMSUse' class='evenrow'>\r" +
          "\t\t\t\t\t<td class='td0'><%wb_portal.lblDeviceMonitoringSMSUsage%>:</td>\r" +
          "\t\t\t\t\t<td class='td1'>\r" +
          "\t\t\t\t\t\t<%wb_portal.RadioButtonDeviceMonitoringSMSUsageOn%>\r" +
          "\t\t\t\t\t\t&nbsp;<%Yes%>\r" +
          "\t\t\t\t\t\t&nbsp;&nbsp;&nbsp;&nbsp;<%wb_portal.RadioButtonDeviceMonitoringSMSUsageOff%>&nbsp;<%No%>\r" +
          "\t\t\t\t\t</td>\r" +
          "\t\t\t\t</tr>\r" +
          "\t\t\t\t<tr id='idDevMonSMSNum' class='oddrow'>\r" +
          "\t\t\t\t\t<td class='td0 child'><%wb_portal.lblDeviceMonitoringSMSNumber%>:</td>\r" +
          "\t\t\t\t\t<td class='td1'><%wb_portal.DeviceMonitoringSMSNumber%></td>\r" +
          "\t\t\t\t</tr>\r" +
          "\t\t\t\t<tr id='idDevMonSMSTest' class='evenrow'>\r" +
          "\t\t\t\t\t<td class='td0 child'><%wb_portal.lblDeviceMonitoringSMSTest%>:</td>\r" +
          "\t\t\t\t\t<td class='td1'><%wb_portal.btnDeviceMonitoringSMSTest%>&nbsp;\r" +
          "                  <%wb_portal.SMSTestResult%></td>\r" +
          "\t\t\t\t</tr>\r"
        #endregion
          );

        // Separate table of replacements for the appendix only; 16 is just the initial capacity,
        // and the table grows if more keys are added.
        Hashtable tags = new Hashtable(16);

        tags["wb_portal.lblDeviceMonitoringSMSUsage"] = cLanguage.t
          ("wb_portal.lblDeviceMonitoringSMSUsage");
        tags["wb_portal.RadioButtonDeviceMonitoringSMSUsageOn"] = RadioButtonDeviceMonitoringSmsUsageOn;
        tags["wb_portal.RadioButtonDeviceMonitoringSMSUsageOff"] = RadioButtonDeviceMonitoringSmsUsageOff;
        tags["wb_portal.lblDeviceMonitoringSMSNumber"] = cLanguage.t
          ("wb_portal.lblDeviceMonitoringSMSNumber");
        tags["wb_portal.DeviceMonitoringSMSNumber"] = DeviceMonitoringSmsNumber;
        tags["wb_portal.lblDeviceMonitoringSMSTest"] = cLanguage.t
          ("wb_portal.lblDeviceMonitoringSMSTest");
        tags["wb_portal.btnDeviceMonitoringSMSTest"] = ButtonDeviceMonitoringSmsTest;
        // The SMS test result goes into the appendix table, because the SMSTestResult placeholder
        // exists only in this fragment.
        tags["wb_portal.SMSTestResult"] = _smsTestResult;
        // Yes and No are set again here because the appendix is filled from this table and not
        // from _metaTags.
        tags["Yes"] = cLanguage.t("Yes");
        tags["wb_portal.RadioButtonPortalUsageOff"] = RadioButtonPortalUsageOff;
        tags["No"] = cLanguage.t("No");

        // ParseTemplate fills the appendix placeholders from the tags table before the fragment is
        // inserted, so the main template receives finished HTML.
        ParseTemplate(ref template_appendix, tags);

        _metaTags["wb_portal.lblDeviceMonitoringModemInstalled"] = template_appendix.ToString();
      }

      else
      {
        // Clearing the key explicitly keeps a value from an earlier render out of the page when no
        // modem is installed.
        _metaTags["wb_portal.lblDeviceMonitoringModemInstalled"] = string.Empty;
      }

      // Upload-Options
      _metaTags["wb_portal.lblUploadFrequencyPerTimeslot"] = cLanguage.t
        ("wb_portal.lblUploadFrequencyPerTimeslot");
      // Upload options are filled after the monitoring block; their keys do not depend on the
      // modem check.
      _metaTags["wb_portal.UploadCycles"] = UploadCycles;

      _metaTags["wb_portal.lblFrom"] = cLanguage.t("wb_portal.lblFrom");
      _metaTags["wb_portal.UploadStartHour"] = UploadStartHour;
      _metaTags["wb_portal.UploadStartMinute"] = UploadStartMinute;

      _metaTags["wb_portal.lblTo"] = cLanguage.t("wb_portal.lblTo");
      _metaTags["wb_portal.UploadEndHour"] = UploadEndHour;
      _metaTags["wb_portal.UploadEndMinute"] = UploadEndMinute;

      _metaTags["wb_portal.lblOClock"] = cLanguage.t("wb_portal.lblOClock");

      // Time format string from WB_DateTime, passed to the page under its own key.
      _metaTags["wb_portal.TimeFormat"] = WB_DateTime.TimeFormat;

      _metaTags["wb_portal.lblMaximumUploadAttemptsPerTimeslot"] = cLanguage.t
        ("wb_portal.lblMaximumUploadAttemptsPerTimeslot");
      _metaTags["wb_portal.MaxUploadAttempts"] = MaxUploadAttempts;

      // Auto-Update
      _metaTags["wb_portal.lblAutoFirmwareUpdates"] = cLanguage.t("wb_portal.lblAutoFirmwareUpdates");
      _metaTags["wb_portal.RadioButtonAutoUpdateOn"] = RadioButtonAutoUpdateOn;
      _metaTags["wb_portal.RadioButtonAutoUpdateOff"] = RadioButtonAutoUpdateOff;

      // Must remain the last step: the getters above have to read the tested values first, and
      // only afterwards are the snapshots written back and the results cleared.
      RestoreUnsavedSettings();
    }
    #endregion

    #region [Protected functions without the need for the content-assembly]
    /// <summary>
    /// Each button name is checked separately, so a post runs every branch whose button value is
    /// present. Any exception from a branch is logged, and the remaining branches are skipped. The
    /// finally block clears the session post data whatever happens.
    /// </summary>
    protected override void ProcessPostData(ref HttpProcessorWebRequest httpReq)
    {
      try
      {
        #region [Proxy Server Test]
        // A button counts as pressed when GetPostValue, given null as its first argument, returns
        // something other than null.
        if (cAsp.GetPostValue(null, "BProxyTest") != null)
        {
          // With false, GetProxySettings saves the current proxy values as a snapshot and then
          // applies the posted ones, so the time sync below uses what the user typed.
          GetProxySettings(false);

          // InvokePortalTimeSync serves as the connection test; on failure its
          // PortalTimeSyncResMsg is put into the localized failure text.
          if (!cWebExchange.InvokePortalTimeSync())
          {
            _proxyTestResult = string.Format(cLanguage.t("wb_portal.ProxyTest_failure"),
              cWebExchange.PortalTimeSyncResMsg);
          }

          else
          {
            _proxyTestResult = cLanguage.t("wb_portal.ProxyTest_success");
          }

          // Tells RestoreUnsavedSettings to put the snapshot back after the next render, because a
          // test is not a save.
          _restoreProxySettings = true;
        }
        #endregion

        #region [FTP-Push Test]
        // FTP test: the posted FTP values are applied the same way, and an immediate upload is
        // attempted with them.
        if (cAsp.GetPostValue(null, "BFTPTest") != null)
        {
          GetFtpSettings(false);

          // The test-file flag is set only around InvokeFtpUploadNow, so only this call runs with
          // it set.
          cWebExchange.UL_FTPPushServerCreateTestFile = true;

          if (!cWebExchange.InvokeFtpUploadNow())
          {
            // Both the failure and the success text include FtpUploadResMsg, so the user sees the
            // upload's own message in either case.
            _ftpTestResult = string.Format(cLanguage.t("wb_portal.FTPTest_failure"), cWebExchange.FtpUploadResMsg);
          }

          else
          {
            _ftpTestResult = string.Format(cLanguage.t("wb_portal.FTPTest_success"), cWebExchange.FtpUploadResMsg);
          }

          // The flag is cleared as soon as the upload call returns, whatever the result.
          cWebExchange.UL_FTPPushServerCreateTestFile = false;

          _restoreFtpSettings = true;
        }
        #endregion

        #region [Device Monitoring Test]
        #region [EMail]
        // E-mail test: all monitoring values are applied from the form and then InvokeEmailTest
        // runs, with EmailTestResMsg put into the result text.
        if (cAsp.GetPostValue(null, "BEmailTest") != null)
        {
          GetMonitorSettings(false);

          if (!cWebExchange.InvokeEmailTest())
          {
            _emailTestResult = string.Format(cLanguage.t("wb_portal.EmailTest_failure"), cWebExchange.EmailTestResMsg);
          }

          else
          {
            _emailTestResult = string.Format(cLanguage.t("wb_portal.EmailTest_success"), cWebExchange.EmailTestResMsg);
          }

          _restoreMonitorSettings = true;
        }
        #endregion

        #region [SMS]
        // SMS test: the same GetMonitorSettings snapshot is taken, so the posted SMS number and
        // usage flag are in place before the message is sent.
        if (cAsp.GetPostValue(null, "BSMSTest") != null)
        {
          GetMonitorSettings(false);

          // No SMS is attempted while the modem state is Busy; the user gets the not-possible text
          // instead.
          if (RasManager.CurrentModemState != ModemState.Busy)
          {
            // The message is the localized test header, a space, and the plant name, sent to
            // DM_SMSNumber as just applied from the form.
            if
              (
              !RasSMS.SendSMS(cWebExchange.DM_SMSNumber,
                              cLanguage.t("Alarming.SMS.TestHeader") + " " + cWebExchange.NS_Plantname)
              )
            {
              // The failure text is formatted with an empty argument and then every colon is
              // removed, so no dangling colon is left where a detail message would go; the success
              // text is not stripped.
              _smsTestResult = string.Format(cLanguage.t("wb_portal.SMSTest_failure"), string.Empty).Replace(":",
                                                                                                             string.
                                                                                                               Empty);
            }

            else
            {
              _smsTestResult = string.Format(cLanguage.t("wb_portal.SMSTest_success"), string.Empty);
            }
          }

          else
          {
            _smsTestResult = cLanguage.t("wb_portal.SMSTest_notpossible");
          }

          // Set in both the busy and the sent case, so the monitoring snapshot is restored after
          // the result has been shown.
          _restoreMonitorSettings = true;
        }
        #endregion
        #endregion

        #region [Save]
        // Save copies every field from the post into cWebExchange and then persists it; no restore
        // flag is set here, so these values stay in place.
        if (cAsp.GetPostValue(null, "BSave") != null)
        {
          // A radio counts as on only when the posted value is exactly "on"; the "off" first
          // argument makes an absent field read as off.
          if (cAsp.GetPostValue("off", "RadioButtonPortalUsage") == "on")
          {
            cWebExchange.PortalUsage = true;
          }

          else
          {
            cWebExchange.PortalUsage = false;
          }

          // Auto-update is taken from the form only while portal usage is on; with portal usage
          // off it is forced to false whatever was posted.
          if (cWebExchange.PortalUsage) // can only active, when Protal-usage true
          {
            if (cAsp.GetPostValue("off", "RadioButtonAutoUpdate") == "on")
            {
              cWebExchange.AutoUpdate = true;
            }

            else
            {
              cWebExchange.AutoUpdate = false;
            }
          }

          else // no update possible, when Protal-usage false
          {
            cWebExchange.AutoUpdate = false;
          }

          // Each text field gets the stored value as the first argument of GetPostValue; the
          // property setters then apply their own checks, so OperatorEmail, for example, is kept
          // when the posted address fails Tools.IsEmail.
          PlantIdentifier = cAsp.GetPostValue(cWebExchange.SP_PlantID, "PlantIdentifier");
          PlantName = cAsp.GetPostValue(cWebExchange.SP_Plantname, "PlantName");
          Interface = cAsp.GetPostValue(cWebExchange.SP_Interface1, "Interface");
          OperatorEmail = cAsp.GetPostValue(cWebExchange.SP_OperatorEmail, "OperatorEmail");

          // GetProxySettings and GetFtpSettings with false also snapshot the old values, but since
          // no restore flag is set here, the posted values remain in force.
          GetProxySettings(false);
          GetFtpSettings(false);

          UploadCycles = cAsp.GetPostValue(cWebExchange.SP_UploadCycle, "UploadCycles");

          // int.Parse throws on non-numeric input such as "ERR". The exception ends the Save
          // branch before StoreConfig runs, although the fields assigned above have already been
          // changed in cWebExchange.
          int startHour = int.Parse(cAsp.GetPostValue("0", "UploadStartHour"));
          int startMinute = int.Parse(cAsp.GetPostValue("0", "UploadStartMinute"));
          int endHour = int.Parse(cAsp.GetPostValue("0", "UploadEndHour"));
          int endMinute = int.Parse(cAsp.GetPostValue("0", "UploadEndMinute"));

          // TimeSpan needs valid ranges; from the drop-downs, hour 7 and minute 30 give 07:30:00,
          // the form that the list getters parse back.
          TimeSpan startTime = new TimeSpan(startHour, startMinute, 0);
          TimeSpan endTime = new TimeSpan(endHour, endMinute, 0);

          // The posted attempts value is stored without a range check, with the current
          // PortalUploadAttempts as the first argument.
          cWebExchange.PortalUploadAttempts = cAsp.GetPostValue(cWebExchange.PortalUploadAttempts,
                                             "MaxUploadAttempts");

          // TimeSpan.ToString yields "hh:mm:ss", for example 07:30:00, which DateTime.Parse
          // accepts in the hour and minute getters.
          cWebExchange.PortalUploadStartTime = startTime.ToString();
          cWebExchange.PortalUploadEndTime = endTime.ToString();

          #region [SunnyDNS]
          // This usage radio and the password field below are read only if the form sends them;
          // this class renders no control for either, so an absent radio reads as off.
          if (cAsp.GetPostValue("off", "radioButtonSunnyDnsUsage") == "on")
          {
            cWebExchange.NW_SunnyDNS_Usage = true;
          }

          else
          {
            cWebExchange.NW_SunnyDNS_Usage = false;
          }

          cWebExchange.NW_SunnyDNS_Password = cAsp.GetPostValue(cWebExchange.NW_SunnyDNS_Password, "SunnyDnsPW");
          #endregion

          // Monitoring settings are applied last, after the snapshots taken above, so
          // DM_EMailAddress and DM_SMSNumber pass through their setter checks.
          GetMonitorSettings(false);

          // StoreConfig persists the whole configuration; it is the only place on this page that
          // does so.
          cWebExchange.StoreConfig();
        }
        #endregion

        #region [SunnyDNS Register]
        // Register button: the posted password is taken first, and registration is started only
        // when the resulting password is not empty.
        if (cAsp.GetPostValue(null, "BRegisterSunnyDNS") != null)
        {
          cWebExchange.NW_SunnyDNS_Password = cAsp.GetPostValue(cWebExchange.NW_SunnyDNS_Password, "SunnyDnsPW");

          // An empty password skips the call without a message; the password assignment above
          // still stands.
          if (cWebExchange.NW_SunnyDNS_Password.Length > 0)
          {
            cWebExchange.InvokeRegisterSunnyDNS();
          }
        }
        #endregion

        #region [SunnyDNS De-Register]
        // Deregistration follows the same rule: the password is read first, and the call runs only
        // when it is not empty.
        if (cAsp.GetPostValue(null, "BDeRegisterSunnyDNS") != null)
        {
          cWebExchange.NW_SunnyDNS_Password = cAsp.GetPostValue(cWebExchange.NW_SunnyDNS_Password, "SunnyDnsPW");

          if (cWebExchange.NW_SunnyDNS_Password.Length > 0)
          {
            cWebExchange.InvokeDeRegisterSunnyDNS();
          }
        }
        #endregion
      }

      catch (Exception Ex)
      {
        // The message is logged under the name cPortal.ProcessPostData; the exception is not
        // rethrown, so the page is still rendered.
        cWebExchange.Exception("cPortal.ProcessPostData", Ex.Message);
      }

      finally
      {
        // Clearing the post data in finally empties it after every request, including failed ones,
        // so stale values do not carry over.
        cSession.PostData.Clear();
      }
    }
    #endregion

    #region [Private functions without the need for the content-assembly]

    /// <summary>
    /// Proxy snapshot taken by GetProxySettings(false) and written back by GetProxySettings(true);
    /// it is only meaningful after a snapshot call.
    /// </summary>
    private string _oldSP_ProxyServerUrl = string.Empty;
    private string _oldSP_ProxyServerPort = string.Empty;
    private string _oldSP_ProxyServerAuthenticationUser = string.Empty;
    private string _oldSP_ProxyServerAuthenticationPassword = string.Empty;

    /// <summary>
    /// FTP-push snapshot, paired with GetFtpSettings in the same way;
    /// _oldSUL_FtpPushServerAuthenticationUser holds the FTP user name.
    /// </summary>
    private string _oldUL_FtpPushServerUrl = string.Empty;
    private string _oldUL_FtpPushServerServerPort = string.Empty;
    private string _oldSUL_FtpPushServerAuthenticationUser = string.Empty;
    private string _oldUL_FtpPushServerAuthenticationPassword = string.Empty;
    private string _oldUL_FtpPushServerPath = string.Empty;

    /// <summary>
    /// Monitoring address and number snapshot; the matching flags are in the bool fields below.
    /// </summary>
    private string _oldDM_EMailAddress = string.Empty;
    private string _oldDM_SMSNumber = string.Empty;

    /// <summary>
    /// Result texts from the latest test, shown by ReplaceFields and cleared to empty by
    /// RestoreUnsavedSettings.
    /// </summary>
    private string _proxyTestResult = string.Empty;
    private string _ftpTestResult = string.Empty;
    private string _emailTestResult = string.Empty;
    private string _smsTestResult = string.Empty;

    /// <summary>
    /// With restore true, writes the snapshot back into cWebExchange. With false, records the
    /// current proxy values as the snapshot and then applies the posted ones. A restore call made
    /// before any snapshot writes the field defaults: empty strings and false.
    /// </summary>
    private void GetProxySettings(bool restore)
    {
      if (restore)
      {
        // Writes back every proxy value, including the two flags, so the state before the test
        // returns exactly.
        cWebExchange.SP_ProxyServerUsage = _oldSP_ProxyServerUsage;
        cWebExchange.SP_ProxyServerUrl = _oldSP_ProxyServerUrl;
        cWebExchange.SP_ProxyServerPort = _oldSP_ProxyServerPort;
        cWebExchange.SP_ProxyServerAuthenticationUsage = _oldSP_ProxyServerAuthenticationUsage;
        cWebExchange.SP_ProxyServerAuthenticationUser = _oldSP_ProxyServerAuthenticationUser;
        cWebExchange.SP_ProxyServerAuthenticationPassword = _oldSP_ProxyServerAuthenticationPassword;
      }

      else
      {
        // The snapshot has to be taken before any posted value is applied; otherwise restoring
        // would bring back the tested values.
        _oldSP_ProxyServerUsage = cWebExchange.SP_ProxyServerUsage;
        _oldSP_ProxyServerUrl = cWebExchange.SP_ProxyServerUrl;
        _oldSP_ProxyServerPort = cWebExchange.SP_ProxyServerPort;
        _oldSP_ProxyServerAuthenticationUsage = cWebExchange.SP_ProxyServerAuthenticationUsage;
        _oldSP_ProxyServerAuthenticationUser = cWebExchange.SP_ProxyServerAuthenticationUser;
        _oldSP_ProxyServerAuthenticationPassword = cWebExchange.SP_ProxyServerAuthenticationPassword;

        // Any value other than "on", including a missing field, sets proxy usage to false.
        if (cAsp.GetPostValue("off", "RadioButtonProxyServerUsage") == "on")
        {
          cWebExchange.SP_ProxyServerUsage = true;
        }

        else
        {
          cWebExchange.SP_ProxyServerUsage = false;
        }

        // The stored URL is the fallback, so an absent field passes the same check as before.
        string tempUrl = cAsp.GetPostValue(cWebExchange.SP_ProxyServerUrl, "ProxyServerUrl");

        // A URL failing Tools.IsValidUri is dropped and the previous one stays in cWebExchange.
        if (Tools.IsValidUri(tempUrl))
        {
          ProxyServerUrl = tempUrl;
        }

        string tempPort = cAsp.GetPostValue(cWebExchange.SP_ProxyServerPort, "ProxyServerPort");

        // A port failing Tools.IsValidPort leaves the old port in place.
        if (Tools.IsValidPort(tempPort))
        {
          ProxyServerPort = tempPort;
        }

        if (cAsp.GetPostValue("off", "RadioButtonProxyServerAuthenticationUsage") == "on")
        {
          cWebExchange.SP_ProxyServerAuthenticationUsage = true;
        }

        else
        {
          cWebExchange.SP_ProxyServerAuthenticationUsage = false;
        }

        // User name and password are taken as posted, with no check, the stored values serving as
        // fallbacks.
        ProxyServerAuthenticationUser = cAsp.GetPostValue(cWebExchange.SP_ProxyServerAuthenticationUser,
                                                          "ProxyServerAuthenticationUser");
        ProxyServerAuthenticationPassword = cAsp.GetPostValue(cWebExchange.SP_ProxyServerAuthenticationPassword,
                                                              "ProxyServerAuthenticationPassword");
      }
    }

    /// <summary>
    /// Same snapshot and restore scheme as GetProxySettings, covering the FTP-push usage, URL,
    /// port, credentials and path.
    /// </summary>
    private void GetFtpSettings(bool restore)
    {
      if (restore)
      {
        // Restores all seven FTP values, among them the path that the proxy scheme does not have.
        cWebExchange.UL_FTPPushUsage = _oldUL_FtpPushUsage;
        cWebExchange.UL_FTPPushServerUrl = _oldUL_FtpPushServerUrl;
        cWebExchange.UL_FTPPushServerPort = _oldUL_FtpPushServerServerPort;
        cWebExchange.UL_FTPPushServerAuthenticationUsage = _oldUL_FtpPushServerAuthenticationUsage;
        cWebExchange.UL_FTPPushServerAuthenticationUser = _oldSUL_FtpPushServerAuthenticationUser;
        cWebExchange.UL_FTPPushServerAuthenticationPassword = _oldUL_FtpPushServerAuthenticationPassword;
        cWebExchange.UL_FTPPushServerPath = _oldUL_FtpPushServerPath;
      }

      else
      {
        // The snapshot comes before the posted values are applied, so GetFtpSettings(true) later
        // undoes exactly what this call changed.
        _oldUL_FtpPushUsage = cWebExchange.UL_FTPPushUsage;
        _oldUL_FtpPushServerUrl = cWebExchange.UL_FTPPushServerUrl;
        _oldUL_FtpPushServerServerPort = cWebExchange.UL_FTPPushServerPort;
        _oldUL_FtpPushServerAuthenticationUsage = cWebExchange.UL_FTPPushServerAuthenticationUsage;
        _oldSUL_FtpPushServerAuthenticationUser = cWebExchange.UL_FTPPushServerAuthenticationUser;
        _oldUL_FtpPushServerAuthenticationPassword = cWebExchange.UL_FTPPushServerAuthenticationPassword;
        _oldUL_FtpPushServerPath = cWebExchange.UL_FTPPushServerPath;

        if (cAsp.GetPostValue("off", "RadioButtonFTPPushUsage") == "on")
        {
          cWebExchange.UL_FTPPushUsage = true;
        }

        else
        {
          cWebExchange.UL_FTPPushUsage = false;
        }

        string tempUrl = cAsp.GetPostValue(cWebExchange.UL_FTPPushServerUrl, "FTPPushServerUrl");

        // URL and port pass Tools.IsValidUri and Tools.IsValidPort as in the proxy branch;
        // rejected input keeps the old value.
        if (Tools.IsValidUri(tempUrl))
        {
          FtpPushServerUrl = tempUrl;
        }

        string tempPort = cAsp.GetPostValue(cWebExchange.UL_FTPPushServerPort, "FTPPushServerPort");

        if (Tools.IsValidPort(tempPort))
        {
          FtpPushServerPort = tempPort;
        }

        if (cAsp.GetPostValue("off", "RadioButtonFTPPushServerAuthenticationUsage") == "on")
        {
          cWebExchange.UL_FTPPushServerAuthenticationUsage = true;
        }

        else
        {
          cWebExchange.UL_FTPPushServerAuthenticationUsage = false;
        }

        FtpPushServerAuthenticationUser = cAsp.GetPostValue(cWebExchange.UL_FTPPushServerAuthenticationUser,
                                                            "FTPPushServerAuthenticationUser");
        FtpPushServerAuthenticationPassword = cAsp.GetPostValue(cWebExchange.UL_FTPPushServerAuthenticationPassword,
                                                                "FTPPushServerAuthenticationPassword");
        // The path is taken as posted, without a check.
        FtpPushServerPath = cAsp.GetPostValue(cWebExchange.UL_FTPPushServerPath, "FTPPushServerPath");
      }
    }

    /// <summary>
    /// Snapshot and restore for device monitoring: the usage, escalation, e-mail and SMS flags plus
    /// the address and number. It is used by both test branches and by Save.
    /// </summary>
    private void GetMonitorSettings(bool restore)
    {
      if (restore)
      {
        cWebExchange.DM_Usage = _oldDM_Usage;
        cWebExchange.DM_Escalation = _oldDM_Escalation;
        cWebExchange.DM_EMailUsage = _oldDM_EMailUsage;
        cWebExchange.DM_EMailAddress = _oldDM_EMailAddress;
        cWebExchange.DM_SMSUsage = _oldDM_SMSUsage;
        cWebExchange.DM_SMSNumber = _oldDM_SMSNumber;
      }

      else
      {
        // The snapshot covers the SMS values even when no modem is installed, so restoring always
        // resets the full monitoring group.
        _oldDM_Usage = cWebExchange.DM_Usage;
        _oldDM_Escalation = cWebExchange.DM_Escalation;
        _oldDM_EMailUsage = cWebExchange.DM_EMailUsage;
        _oldDM_EMailAddress = cWebExchange.DM_EMailAddress;
        _oldDM_SMSUsage = cWebExchange.DM_SMSUsage;
        _oldDM_SMSNumber = cWebExchange.DM_SMSNumber;

        if (cAsp.GetPostValue("off", "RadioButtonDeviceMonitoringUsage") == "on")
        {
          cWebExchange.DM_Usage = true;
        }

        else
        {
          cWebExchange.DM_Usage = false;
        }

        if (cAsp.GetPostValue("off", "RadioButtonDeviceMonitoringEscalation") == "on")
        {
          cWebExchange.DM_Escalation = true;
        }

        else
        {
          cWebExchange.DM_Escalation = false;
        }

        #region [EMail]
        if (cAsp.GetPostValue("off", "RadioButtonDeviceMonitoringEMailUsage") == "on")
        {
          cWebExchange.DM_EMailUsage = true;
        }

        else
        {
          cWebExchange.DM_EMailUsage = false;
        }

        // Goes through the property setter, so an address failing Tools.IsXEmail leaves
        // DM_EMailAddress as it was.
        DeviceMonitoringEMailAddress = cAsp.GetPostValue(cWebExchange.DM_EMailAddress,
                                                         "DeviceMonitoringEMailAddress");
        #endregion

        #region [SMS]
        // When the SMS rows are not rendered, this radio is absent from the post and the "off"
        // fallback turns DM_SMSUsage off.
        if (cAsp.GetPostValue("off", "RadioButtonDeviceMonitoringSMSUsage") == "on")
        {
          cWebExchange.DM_SMSUsage = true;
        }

        else
        {
          cWebExchange.DM_SMSUsage = false;
        }

        // Goes through the setter, which drops numbers rejected by Tools.IsPhoneNo.
        DeviceMonitoringSmsNumber = cAsp.GetPostValue(cWebExchange.DM_SMSNumber, "DeviceMonitoringSMSNumber");
        #endregion
      }
    }

    /// <summary>
    /// Called at the end of ReplaceFields: it restores each group whose flag a test set, then
    /// clears every result text and flag, so the next render starts from the restored configuration
    /// with no leftover messages.
    /// </summary>
    private void RestoreUnsavedSettings()
    {
      // The flags are set only by the test branches, so after a Save nothing is rolled back.
      if (_restoreFtpSettings)
      {
        GetFtpSettings(true);
      }

      if (_restoreProxySettings)
      {
        GetProxySettings(true);
      }

      if (_restoreMonitorSettings)
      {
        GetMonitorSettings(true);
      }

      // Results and flags are cleared even when no restore took place, which keeps each result on
      // screen for one render only.
      _ftpTestResult = string.Empty;
      _restoreFtpSettings = false;

      _proxyTestResult = string.Empty;
      _restoreProxySettings = false;

      _emailTestResult = string.Empty;
      _smsTestResult = string.Empty;
      _restoreMonitorSettings = false;
    }

    /// <summary>
    /// Boolean parts of the snapshots, filled and used together with the string fields above.
    /// </summary>
    private bool _oldSP_ProxyServerUsage;
    private bool _oldSP_ProxyServerAuthenticationUsage;

    private bool _oldUL_FtpPushUsage;
    private bool _oldUL_FtpPushServerAuthenticationUsage;

    private bool _oldDM_Usage;
    private bool _oldDM_Escalation;
    private bool _oldDM_EMailUsage;
    private bool _oldDM_SMSUsage;

    /// <summary>
    /// Set by the test branches of ProcessPostData, read and reset by RestoreUnsavedSettings; they
    /// default to false.
    /// </summary>
    private bool _restoreFtpSettings;
    private bool _restoreProxySettings;
    private bool _restoreMonitorSettings;
    #endregion
  }
}
