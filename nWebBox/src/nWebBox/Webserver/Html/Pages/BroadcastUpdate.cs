/*
 * Renders the broadcast-update page and handles its form posts and AJAX refreshes. ReplaceFields
 * takes a fresh BuInfo snapshot into the static _updInfo field and may trigger an update check. It
 * then fills the template's meta tags with form openers, upload inputs, three update tables and
 * the control buttons, most of which read that snapshot. ProcessPostData reads the posted checkbox
 * and the first matching button, calls the update manager, then stores the config. GetAjax
 * rebuilds the snapshot and returns the same three update lists as JSON, together with the
 * session's upload progress and status.
 */
using System;
using System.IO;
using System.Text;
using nWebExchange;
using nHardware;
using RENMENO;
using OpenNETCF;
using nWebBox.Webserver;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Html;
using nWebBox.Webserver.Html.Pages;
using nWebBox.Webserver.Json;
using nWebBox.Webserver.Session;
using nWebBox.Webserver.CompactListener;

namespace nWebBox.Webserver.Html.Pages
{
  /// <summary>
  /// Html Code gener.Section 'BroadcastUpdate'
  /// <para>ThisClass holds the functions that fills the metatags defined in the 'BroadcastUpdate.htm'-Template -- section 'BroadcastUpdate'</para>
  /// </summary>
  public class BroadcastUpdate : WebPage
  {
    /// <summary>
    /// Snapshot shared by every instance and request, replaced on each ReplaceFields and GetAjax
    /// call. It is null until the first of these runs, and the table and button properties
    /// dereference it, so they must only be read after it is assigned.
    /// </summary>
    static BuInfo _updInfo = null;


    #region SymPage Properties

    /// <summary>
    /// Posts back to plant_devices_bu.htm under the name BuForm, the same name and action FormRight
    /// uses.
    /// </summary>
    static string Form
    {
      get
      {
        cHtmlFormOpener frm = new cHtmlFormOpener();
        frm.Name = "BuForm";
        frm.Method = "post";
        frm.Action = "plant_devices_bu.htm";

        return frm.ToHtmlString();
      }
    }

    /// <summary>
    /// No action is set here, and the multipart encoding lets the browser send the file chosen in
    /// InputBoxBuFile. Its ID matches the name given to that file input.
    /// </summary>
    static string FormLeft
    {
      get
      {
        cHtmlFormOpener frm = new cHtmlFormOpener();
        frm.Method = "post";
        frm.Style = "float:left;";				
        frm.ID = "BUFileUpload";
        frm.EncType = "multipart/Form-data";

        return frm.ToHtmlString();
      }
    }

    /// <summary>
    /// Same name, method and action as Form, floated right so it can sit beside the left-hand
    /// upload form.
    /// </summary>
    static string FormRight
    {
      get
      {
        cHtmlFormOpener frm = new cHtmlFormOpener();
        frm.Name = "BuForm";
        frm.Method = "post";
        frm.Action = "plant_devices_bu.htm";
        frm.Style = "float:right;";

        return frm.ToHtmlString();
      }
    }

    /// <summary>
    /// RunningUpdate holds one record whose fields are separated by '|', one field per column in
    /// the order of the nine captions. For example "A|B|C|D|E|F|G|H|I" splits into nine items and
    /// fills one row.
    /// </summary>
    static string RunningUpdateTable
    {
      get
      {
        cHtmlTable table = new cHtmlTable("RunUpd", "standard-table");

        table.AddHeadRow(9, string.Empty,
                         cLanguage.t("plant_devices_bu.UpdateTables.Caption.Device"), cLanguage.t("plant_devices_bu.UpdateTables.Caption.Version"),
                         cLanguage.t("plant_devices_bu.UpdateTables.Caption.Priority"), cLanguage.t("plant_devices_bu.UpdateTables.Caption.StartTime"),
                         cLanguage.t("plant_devices_bu.UpdateTables.Caption.EndTime"), cLanguage.t("plant_devices_bu.UpdateTables.Caption.ElapsedTime"),
                         cLanguage.t("plant_devices_bu.UpdateTables.Caption.Cycles"), cLanguage.t("plant_devices_bu.UpdateTables.Caption.Progress"),
                         cLanguage.t("plant_devices_bu.UpdateTables.Caption.Status"));
        string[] updItem;
        updItem = _updInfo.RunningUpdate.Split('|');
        // A record with fewer than nine fields, including an empty string, which splits into a
        // single item, shows one row of dashes instead. Fields past the ninth are ignored.
        if (updItem.Length < 9)
          table.AddBodyRow(9, string.Empty, "---", "---", "---", "---", "---", "---", "---", "---", "---");
        else
          table.AddBodyRow(9, string.Empty, updItem[0], updItem[1], updItem[2], updItem[3], updItem[4], updItem[5], updItem[6], updItem[7], updItem[8]);

        return table.ToHtmlString();
      }
    }
    /// <summary>
    /// Same column layout as the running table, except that the sixth caption is the maximum
    /// duration rather than the elapsed time.
    /// </summary>
    static string PendingUpdateTable
    {
      get
      {
        cHtmlTable table = new cHtmlTable("PendUpds", "standard-table");

        table.AddHeadRow(8, string.Empty, 
                         cLanguage.t("plant_devices_bu.UpdateTables.Caption.Device"), cLanguage.t("plant_devices_bu.UpdateTables.Caption.Version"),
                         cLanguage.t("plant_devices_bu.UpdateTables.Caption.Priority"), cLanguage.t("plant_devices_bu.UpdateTables.Caption.StartTime"),
                         cLanguage.t("plant_devices_bu.UpdateTables.Caption.EndTime"), cLanguage.t("plant_devices_bu.UpdateTables.Caption.MaxDuration"),
                         cLanguage.t("plant_devices_bu.UpdateTables.Caption.Cycles"), cLanguage.t("plant_devices_bu.UpdateTables.Caption.Status"));
        string[] updItem;
        // A row of dashes is added only when the array is empty. If every entry is null, the table
        // keeps its head row and has no body rows.
        if (_updInfo.PendingUpdates.Length > 0)
        {
          foreach (string upd in _updInfo.PendingUpdates)
            if (upd != null)
            {
              // Unlike the running record, no length check is made here, so each entry is expected
              // to carry at least eight '|'-separated fields.
              updItem = upd.Split('|');
              table.AddBodyRow(8, string.Empty, updItem[0], updItem[1], updItem[2], updItem[3], updItem[4], updItem[5], updItem[6], updItem[7]);
            }
        }
        else
          table.AddBodyRow(8, string.Empty, "---", "---", "---", "---", "---", "---", "---", "---");

        return table.ToHtmlString();
      }
    }
    /// <summary>
    /// Built the same way as the pending table, with the elapsed time in the sixth column. Null
    /// entries are skipped, and dashes appear only for an empty array.
    /// </summary>
    static string ExecutedUpdateTable
    {
      get
      {
        cHtmlTable table = new cHtmlTable("ExecUpds", "standard-table");

        table.AddHeadRow(8, string.Empty, 
                         cLanguage.t("plant_devices_bu.UpdateTables.Caption.Device"), cLanguage.t("plant_devices_bu.UpdateTables.Caption.Version"),
                         cLanguage.t("plant_devices_bu.UpdateTables.Caption.Priority"), cLanguage.t("plant_devices_bu.UpdateTables.Caption.StartTime"),
                         cLanguage.t("plant_devices_bu.UpdateTables.Caption.EndTime"), cLanguage.t("plant_devices_bu.UpdateTables.Caption.ElapsedTime"),
                         cLanguage.t("plant_devices_bu.UpdateTables.Caption.Cycles"), cLanguage.t("plant_devices_bu.UpdateTables.Caption.Status"));
        string[] updItem;
        if (_updInfo.ExecutedUpdates.Length > 0)
        {
          foreach (string upd in _updInfo.ExecutedUpdates)
            if (upd != null)
            {
              updItem = upd.Split('|');
              table.AddBodyRow(8, string.Empty, updItem[0], updItem[1], updItem[2], updItem[3], updItem[4], updItem[5], updItem[6], updItem[7]);
            }
        }
        else
          table.AddBodyRow(8, string.Empty, "---", "---", "---", "---", "---", "---", "---", "---");


        return table.ToHtmlString();
      }
    }

    /// <summary>
    /// The field name BUFileUpload matches the ID of the FormLeft form. The limit of 1048576 is
    /// 1024 × 1024, the same figure the hidden MAX_FILE_SIZE field carries.
    /// </summary>
    static string InputBoxBuFile
    {
      get
      {
        cHtmlInput inp = new cHtmlInput("BUFileUpload");
        inp.Type = "file";
        inp.MaxLength = "1048576";
        inp.Class = "input-text";
        inp.ID = "file"; 
        return inp.ToHtmlString();
      }
    }

    /// <summary>
    /// Despite the property name, this builds a hidden field, MAX_FILE_SIZE, that carries the same
    /// size limit as the file input's MaxLength.
    /// </summary>
    static string InputButtonSearchBuFile
    {
      get
      {
        cHtmlInput inp = new cHtmlInput("MAX_FILE_SIZE");
        inp.Type = "hidden";
        inp.Value = "1048576";
        inp.Class = string.Empty;
        return inp.ToHtmlString();
      }
    }
    /// <summary>
    /// The click handler returns the result of AIM.submit with start and completion callbacks
    /// defined by the page's script. The posted name UploadBUFile is what ProcessPostData checks to
    /// start the upload.
    /// </summary>
    static string InputButtonUploadFileNow
    {
      get
      {
        cHtmlInput inp = new cHtmlInput("UploadBUFile");
        inp.Type = "submit";
        inp.ID = "UploadBUFile";
        inp.Class = "input-submit-wide";
        inp.Value = cLanguage.t("wb_info.ButtonUploadNow");
        inp.OnClick = "return AIM.submit(this, {'onStart' : startCallback, 'onComplete' : completeCallback})";
        return inp.ToHtmlString();
      }
    }

    /// <summary>
    /// The name BCheckBU is what ProcessPostData tests to run an update check.
    /// </summary>
    static string ButtonCheckUpdate
    {
      get
      {
        cHtmlInput inp = new cHtmlInput("BCheckBU", "submit");
        inp.ID = "btn-checkBU";
        inp.Class = "input-submit-wide";
        inp.Value = cLanguage.t("plant_devices_bu.Button.CheckUpdate");
        
        return inp.ToHtmlString();
      }
    }

    static string ButtonInvokeUpdate
    {
      get
      {
        // The name BInvokeBU makes ProcessPostData call Start(true) on the update manager.
        cHtmlInput inp = new cHtmlInput("BInvokeBU", "submit");
        inp.ID = "BInvokeBU";
        inp.Class = "input-submit-wide";
        inp.Value = cLanguage.t("plant_devices_bu.Button.InvokeUpdate");
        return inp.ToHtmlString();
      }
    }

    static string ButtonFreezeUpdate
    {
      get
      {
        cHtmlInput inp;
        // The button toggles. While the running update is frozen it is posted as BResumeBU,
        // otherwise as BFreezeBU, and ProcessPostData handles both names.
        if(_updInfo.RunningUpdateFreezed)
        {
          inp = new cHtmlInput("BResumeBU", "submit");
          inp.Value = cLanguage.t("plant_devices_bu.Button.ResumeUpdate");
        }
        else
        {
          inp = new cHtmlInput("BFreezeBU", "submit");
          inp.Value = cLanguage.t("plant_devices_bu.Button.FreezeUpdate");
        }
        // An empty Disabled value leaves the button active, while "disabled" greys it out. So
        // freezing is only offered while a running-update record exists.
        if (_updInfo.RunningUpdate != string.Empty)
          inp.Disabled = string.Empty;
        else
          inp.Disabled = "disabled";
        inp.Class = "input-submit-wide";

        return inp.ToHtmlString();
      }
    }

    static string ButtonStopUpdate
    {
      get
      {
        cHtmlInput inp;
        inp = new cHtmlInput("BStopBU", "submit");
        inp.Class = "input-submit-wide";
        inp.Value = cLanguage.t("plant_devices_bu.Button.StopUpdate");
        // Stopping follows the same rule as freezing: it is enabled only while RunningUpdate is
        // non-empty.
        if (_updInfo.RunningUpdate != string.Empty)
          inp.Disabled = string.Empty;
        else
          inp.Disabled = "disabled";
        return inp.ToHtmlString();
      }
    }

    /// <summary>
    /// The delete tag always renders as an empty string.
    /// </summary>
    static string ButtonDeleteUpdate
    {
      get
      {
        return string.Empty;
      }
    }

    static string ButtonRequeueUpdate
    {
      get
      {
        cHtmlInput inp;
        inp = new cHtmlInput("BRequeueBU", "submit");
        inp.Class = "input-submit-large";
        inp.Value = cLanguage.t("plant_devices_bu.Button.RequeueUpdate");
        // The button is enabled whenever the executed list has any entries, null entries included.
        if (_updInfo.ExecutedUpdates.Length > 0)
          inp.Disabled = string.Empty;
        else
          inp.Disabled = "disabled";
        return inp.ToHtmlString();
      }
    }

    static string LabelSearchOnline
    {
      get
      {
        return cLanguage.t("plant_devices_bu.Checkbox.SearchOnline");
      }
    }
    /// <summary>
    /// Shows the stored online-search setting. Browsers leave an unchecked box out of the post,
    /// which is why ProcessPostData treats a missing value as false.
    /// </summary>
    static string CheckboxBoxSearchOnline
    {
      get
      {
        cHtmlCheckbox cb = new cHtmlCheckbox("cbSearchBuOnline");
        cb.Checked = cWebExchange.SearchPeripheryUpdatesOnline;

        return cb.ToHtmlString();
      }
    }
    static string ButtonRefresh
    {
      get
      {
        /* Fill the member 'ButtonRefresh' */
        cHtmlInput inp = new cHtmlInput("BRefresh", "submit");
        inp.Value = cLanguage.t("Buttons.Refresh");
        
        return inp.ToHtmlString();
      }
    }
    #endregion

    /// <summary>
    /// Replace fields for Section 'BroadcastUpdate'
    /// </summary>
    protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
    {
      // The snapshot must be assigned before any property below is read, because they all read
      // _updInfo.
      _updInfo = new BuInfo();
			
      // When online search is on, every page render runs an update check through
      // MainClass.BU_Manager. The snapshot above has already been taken by then.
      if (cWebExchange.SearchPeripheryUpdatesOnline)
      {
        MainClass.BU_Manager.CheckForUpdates();
      }
      _metaTags["plant_devices_bu.Form"] = Form;
      _metaTags["plant_devices_bu.FormLeft"] = FormLeft;
      _metaTags["plant_devices_bu.FormRight"] = FormRight;
      // Upload controls appear only when the SD card's root directory exists and the card is not
      // locked. Otherwise the three tags are set to empty strings so nothing is rendered for them.
      if (Directory.Exists(nFileManager.cFileManager.cDirectory.GetRootPath(nFileManager.Drive.SDCARD)) && !cHardware.SDCard.IsLocked())
      {
        _metaTags["plant_devices_bu.inputBoxBUFile"] = InputBoxBuFile;
        _metaTags["plant_devices_bu.inputButtonSearchBUFile"] = InputButtonSearchBuFile;
        _metaTags["plant_devices_bu.inputButtonUploadFileNow"] = InputButtonUploadFileNow;
      }
      else
      {
        _metaTags["plant_devices_bu.inputBoxBUFile"] = string.Empty;
        _metaTags["plant_devices_bu.inputButtonSearchBUFile"] = string.Empty;
        _metaTags["plant_devices_bu.inputButtonUploadFileNow"] = string.Empty;
      }
      _metaTags["plant_devices_bu.RunningUpdTable.Label"] = cLanguage.t("plant_devices_bu.UpdateTables.RunningUpdate.Label");
      _metaTags["plant_devices_bu.RunningUpdTable"] = RunningUpdateTable;
      _metaTags["plant_devices_bu.PendingUpdTable.Label"] = cLanguage.t("plant_devices_bu.UpdateTables.PendingUpdates.Label");
      _metaTags["plant_devices_bu.PendingUpdTable"] = PendingUpdateTable;
      _metaTags["plant_devices_bu.ExecutedUpdTable.Label"] = cLanguage.t("plant_devices_bu.UpdateTables.ExecutedUpdates.Label");
      _metaTags["plant_devices_bu.ExecutedUpdTable"] = ExecutedUpdateTable;
      _metaTags["plant_devices_bu.ButtonCheckUpdate"] = ButtonCheckUpdate;
      _metaTags["plant_devices_bu.ButtonInvokeUpdate"] = ButtonInvokeUpdate;
      _metaTags["plant_devices_bu.ButtonFreezeUpdate"] = ButtonFreezeUpdate;
      _metaTags["plant_devices_bu.ButtonStopUpdate"] = ButtonStopUpdate;
      _metaTags["plant_devices_bu.ButtonDeleteUpdate"] = ButtonDeleteUpdate;
      _metaTags["plant_devices_bu.ButtonRequeueUpdate"] = ButtonRequeueUpdate;
      _metaTags["plant_devices_bu.LabelSearchOnline"] = LabelSearchOnline;
      _metaTags["plant_devices_bu.CheckBoxSearchOnline"] = CheckboxBoxSearchOnline;
      _metaTags["NoScriptInfo"] = Common.NoScriptInfo;
      _metaTags["plant_devices_bu.ButtonRefresh"] = ButtonRefresh;
    }

    /// <summary>
    /// Processes the postdata - called when submitting form 'BroadcastUpdate'
    /// </summary>
    protected override void ProcessPostData(ref HttpProcessorWebRequest httpReq)
    {
      #region code

      try
      {
        // With an empty request body nothing is changed and the config is not stored. The finally
        // block still clears the session's post data.
        if (!string.IsNullOrEmpty(httpReq.RequestUri.RequestContent))
        {
          // Any non-empty value for the checkbox turns online search on, and its absence turns it
          // off. This runs before the button dispatch, so the branches below see the setting just
          // posted.
          if (string.IsNullOrEmpty(cAsp.GetPostValue(null, "cbSearchBuOnline")))
            cWebExchange.SearchPeripheryUpdatesOnline = false;
          else
            cWebExchange.SearchPeripheryUpdatesOnline = true; 

          // The branches form an else-if chain, so if several button names are posted only the
          // first one in this order is acted on.
          if (cAsp.GetPostValue(null, "BCheckBU") != null)
          {
            // With online search on, an online check runs first and is followed by a plain
            // CheckForUpdates(). Otherwise CheckForUpdates(true) runs alone.
            if (cWebExchange.SearchPeripheryUpdatesOnline)
            {
              cWebExchange.BuManager.CheckForUpdatesOnline();
              cWebExchange.BuManager.CheckForUpdates();
            }
            else
              cWebExchange.BuManager.CheckForUpdates(true);
          }
          else if (cAsp.GetPostValue(null, "BInvokeBU") != null)
          {
            cWebExchange.BuManager.Start(true);
          }

          else if (cAsp.GetPostValue(null, "BFreezeBU") != null)
          {
            cWebExchange.BuManager.Freeze();
          }

          else if (cAsp.GetPostValue(null, "BResumeBU") != null)
          {
            cWebExchange.BuManager.Resume();
          }
          else if (cAsp.GetPostValue(null, "BStopBU") != null)
          {
            cWebExchange.BuManager.Stop();
          }
          else if (cAsp.GetPostValue(null, "BDelBU") != null)
          {
            cWebExchange.BuManager.DeleteExecuted();
          }
          else if (cAsp.GetPostValue(null, "BRequeueBU") != null)
          {
            // After requeuing, the local check is rerun only when online search is off.
            cWebExchange.BuManager.Requeue(cAsp.GetPostValue(null,"BRequeueBU"));
            if (!cWebExchange.SearchPeripheryUpdatesOnline)
              cWebExchange.BuManager.CheckForUpdates(true);
          }
          else if (cAsp.GetPostValue(null, "UploadBUFile") != null)
          {
            // Starts the upload handling in cWebExchange and writes a line to the console.
            cWebExchange.InvokeAppUpload();
            Console.WriteLine("Invoked BU Upload");
          }

          /* Store values to config */
          cWebExchange.StoreConfig();
        }
      }
      catch (Exception ex) { cWebExchange.Exception("Developer.ProcessPostData", ex.Message); }
      finally { cSession.PostData.Clear(); }

      #endregion code
    }

    /// <summary>
    /// Handles AJAX-Request for pages 'BroadcastUpdate' 
    /// <para>Note: AJAX (Asynchronous JavaScript And XML) is used to read smaller parts of the page dynamically</para>
    /// <para>without the need to reload the whole page.</para>
    /// </summary>
    public static void GetAjax(ref HttpProcessorWebRequest httpReq, ref System.Text.StringBuilder template)
    {
      /* Create Instanz to Json object */
      JsonObject json = new JsonObject();
			// The placeholder arrays created for the pending and executed rows are replaced before
			// use. The three outer arrays carry the same IDs as the HTML tables (RunUpd, PendUpds,
			// ExecUpds).
			JsonArray jUpdInfoArray = new JsonArray("RunUpd");
			JsonArray jPendUpdInfoArray = new JsonArray("PendUpds");
			JsonArray jUpdInfoPending = new JsonArray("Upd");
			JsonArray jExecUpdInfoArray = new JsonArray("ExecUpds");
			JsonArray jUpdInfoExecuted = new JsonArray("Upd");

			// Also overwrites the static snapshot that the page properties read.
			_updInfo = new BuInfo();

			// Any non-empty record is indexed up to field 8 without the nine-field check
			// RunningUpdateTable applies, so a record here must carry at least nine fields.
			if (_updInfo.RunningUpdate.Length > 0)
			{
				string[] updItem = _updInfo.RunningUpdate.Split('|');
				jUpdInfoArray = new JsonArray("RunUpd");
				jUpdInfoArray.Add(new JsonString(updItem[0]));
				jUpdInfoArray.Add(new JsonString(updItem[1]));
				jUpdInfoArray.Add(new JsonString(updItem[2]));
				jUpdInfoArray.Add(new JsonString(updItem[3]));
				jUpdInfoArray.Add(new JsonString(updItem[4]));
				jUpdInfoArray.Add(new JsonString(updItem[5]));
				jUpdInfoArray.Add(new JsonString(updItem[6]));
				jUpdInfoArray.Add(new JsonString(updItem[7]));
				jUpdInfoArray.Add(new JsonString(updItem[8]));
			}
			else
			{
				jUpdInfoArray = new JsonArray("RunUpd");
				// With no running update, nine dashes keep the array the same width as the table's
				// nine columns.
				for (int i = 0; i < 9; i++)
				{
					jUpdInfoArray.Add(new JsonString("---"));
				}
			}

			if (_updInfo.PendingUpdates.Length > 0)
			{
				// Each non-null entry becomes an eight-element "Upd" array wrapped in a JsonObject
				// and appended to PendUpds. For example, two pending records yield two such
				// objects.
				foreach (string upd in _updInfo.PendingUpdates)
				{
					if (upd != null)
					{
					string[] updItem = upd.Split('|');
					jUpdInfoPending = new JsonArray("Upd");
					jUpdInfoPending.Add(new JsonString(updItem[0]));
					jUpdInfoPending.Add(new JsonString(updItem[1]));
					jUpdInfoPending.Add(new JsonString(updItem[2]));
					jUpdInfoPending.Add(new JsonString(updItem[3]));
					jUpdInfoPending.Add(new JsonString(updItem[4]));
					jUpdInfoPending.Add(new JsonString(updItem[5]));
					jUpdInfoPending.Add(new JsonString(updItem[6]));
					jUpdInfoPending.Add(new JsonString(updItem[7]));
					jPendUpdInfoArray.Add(new JsonObject(jUpdInfoPending));
					}
				}
			}
			else
			{
				// An empty list yields a single all-dash row, matching the HTML table. An array
				// holding only nulls yields no rows.
				jUpdInfoPending = new JsonArray("Upd");
				for (int i = 0; i < 8; i++)
				{
					jUpdInfoPending.Add(new JsonString("---"));
				}
				jPendUpdInfoArray.Add(new JsonObject(jUpdInfoPending));
			}

			if (_updInfo.ExecutedUpdates.Length > 0)
			{
				// Executed entries are converted exactly like pending ones, into eight-field "Upd"
				// objects appended to ExecUpds.
				foreach (string upd in _updInfo.ExecutedUpdates)
				{
					if (upd != null)
					{
						string[] updItem = upd.Split('|');
						jUpdInfoExecuted = new JsonArray("Upd");
						jUpdInfoExecuted.Add(new JsonString(updItem[0]));
						jUpdInfoExecuted.Add(new JsonString(updItem[1]));
						jUpdInfoExecuted.Add(new JsonString(updItem[2]));
						jUpdInfoExecuted.Add(new JsonString(updItem[3]));
						jUpdInfoExecuted.Add(new JsonString(updItem[4]));
						jUpdInfoExecuted.Add(new JsonString(updItem[5]));
						jUpdInfoExecuted.Add(new JsonString(updItem[6]));
						jUpdInfoExecuted.Add(new JsonString(updItem[7]));
						jExecUpdInfoArray.Add(new JsonObject(jUpdInfoExecuted));
					}
				}
			}
			else
			{
				jUpdInfoExecuted = new JsonArray("Upd");
				for (int i = 0; i < 8; i++)
				{
					jUpdInfoExecuted.Add(new JsonString("---"));
				}
				jExecUpdInfoArray.Add(new JsonObject(jUpdInfoExecuted));
			}
			/* Fill the instance of JsonObject here */
			json.Add(jUpdInfoArray);
			json.Add(jPendUpdInfoArray);
			json.Add(jExecUpdInfoArray);

      // Upload progress and status come from the session rather than the snapshot. The status is
      // passed through cLanguage.t as a translation key.
      json.Add(new JsonNumber("PercentComplete", cSession.UploadProgressPercent.ToString()));
      json.Add(new JsonString("Status", cLanguage.t(cSession.UploadStatus)));

      // The serialized JSON is appended to the template, which becomes the AJAX response body.
      template.Append(json.JsonStr);
    }
  }
}
