/*
 * Renders the CSV export settings form. Each property reads the current setting from cWebExchange
 * and builds a radio button or drop-down list with that setting preselected. ReplaceFields puts
 * these controls and their translated labels into the template, and the form has Save and Cancel
 * submit buttons. The controls only reflect stored values, and nothing in this class reads posted
 * data.
 */
using System;
using System.Text;
using Microsoft.Win32;

using nWebExchange;
using nWebBox.Webserver.Html;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Session;
using nHardware;
using nWebBox.Webserver.CompactListener;

namespace nWebBox.Webserver.Html.Pages {
	/// <summary>
	/// Summary description for WB_Files.
	/// </summary>
	public class WB_Files: WebPage {

		#region Method (Form)
		private static string Form {
			get {
				cHtmlFormOpener formOpener = new cHtmlFormOpener();
				// The browser sends the submitted fields to wb_recording.htm, not to this page's
				// own URL.
				formOpener.Method 	= "post";
				formOpener.Action 	= "wb_recording.htm";
				return formOpener.ToHtmlString();
			}
		}
		#endregion

		#region Properties (CSV-Format)
		#region Column Headers
		/// <summary>
		/// The On and Off buttons share the name RadioButtonColumnHeaders, so the browser submits
		/// only the checked one, with the value "on" or "off". Exactly one is checked because Off
		/// uses the negation of the same flag.
		/// </summary>
		private static string RadioButtonColumnHeadersOn {
			get {
				bool header = cWebExchange.ExportCsvWriteHeader;
				cHtmlRadioButton RadioButton = new cHtmlRadioButton("RadioButtonColumnHeaders");
				RadioButton.Checked = header;
				RadioButton.Value = "on";
				return (RadioButton.ToHtmlString());
			}
		}
		private static string RadioButtonColumnHeadersOff {
			get {
				bool header = cWebExchange.ExportCsvWriteHeader;
				cHtmlRadioButton RadioButton = new cHtmlRadioButton("RadioButtonColumnHeaders");
				RadioButton.Checked = !header;
				RadioButton.Value = "off";
				return (RadioButton.ToHtmlString());
			}
		}
		#endregion

		#region 001.52 Togglable numeric StatChannel as hh:mm:ss
		/// <summary>
		/// Uses the same pairing for the status channel format: "on" is checked when
		/// ExportCsvStatChanNumeric is true, and "off" otherwise.
		/// </summary>
		private static string RadioButtonCsvStatChanNumericOn {
			get {
				bool bStat = cWebExchange.ExportCsvStatChanNumeric;
				cHtmlRadioButton RadioButton = new cHtmlRadioButton("RadioButtonCsvStatChanNumeric");
				RadioButton.Checked = bStat;
				RadioButton.Value = "on";
				return (RadioButton.ToHtmlString());
			}
		}
		private static string RadioButtonCsvStatChanNumericOff {
			get {
				bool bStat = cWebExchange.ExportCsvStatChanNumeric;
				cHtmlRadioButton RadioButton = new cHtmlRadioButton("RadioButtonCsvStatChanNumeric");
				RadioButton.Checked = !bStat;
				RadioButton.Value = "off";
				return (RadioButton.ToHtmlString());
			}
		}
		#endregion

		#region End Of Line
		/// <summary>
		/// The three end-of-line buttons share the name RadioButtonCsvEol and submit 0 for Windows,
		/// 1 for Unix and 2 for Mac. Each is checked when the stored tag equals its enum member, so
		/// code that reads the posted number has to map it back the same way.
		/// </summary>
		private static string RadioButtonCsvEolWindows {
			get {
				cWebExchange.ExportCsvEndOfLineTags tag = cWebExchange.ExportCsvEndOfLineTagIndex;
				cHtmlRadioButton RadioButton = new cHtmlRadioButton("RadioButtonCsvEol");
				RadioButton.Checked = (tag == cWebExchange.ExportCsvEndOfLineTags.Windows);
				RadioButton.Value = 0.ToString();
				return (RadioButton.ToHtmlString());
			}
		}
		private static string RadioButtonCsvEolLinux {
			get {
				cWebExchange.ExportCsvEndOfLineTags tag = cWebExchange.ExportCsvEndOfLineTagIndex;
				cHtmlRadioButton RadioButton = new cHtmlRadioButton("RadioButtonCsvEol");
				RadioButton.Checked = (tag == cWebExchange.ExportCsvEndOfLineTags.Unix);
				RadioButton.Value = 1.ToString();
				return (RadioButton.ToHtmlString());
			}
		}
		private static string RadioButtonCsvEolMac {
			get {
				cWebExchange.ExportCsvEndOfLineTags tag = cWebExchange.ExportCsvEndOfLineTagIndex;
				cHtmlRadioButton RadioButton = new cHtmlRadioButton("RadioButtonCsvEol");
				RadioButton.Checked = (tag == cWebExchange.ExportCsvEndOfLineTags.Mac);
				RadioButton.Value = 2.ToString();
				return (RadioButton.ToHtmlString());
			}
		}
		#endregion End Of Line

		#region Filename
		/// <summary>
		/// The stored index picks the entry. For three options and index 1, the loop emits options
		/// valued "0", "1" and "2", and passes "1" together with each value to IsSelected. An empty
		/// options array yields a select with no options.
		/// </summary>
		private static string CsvFilenameFormat {
			get {
				int selected = cWebExchange.ExportCsvFilenameFormatIndex;
				string[] options = cWebExchange.ExportCsvFilenameFormatOptions ;
				cHtmlSelect Select = new cHtmlSelect("CsvFilenameFormat", "1");
				// One cHtmlOption is reused for all entries. Text, Value and selected are all
				// overwritten before each ToHtmlString call, so no state carries over from the
				// previous entry. Leaving one of them unset in an edit would repeat the previous
				// entry's value.
				cHtmlOption Option = new cHtmlOption();
				
				//Create the option elements one by one
				for (int index = 0; index < options.Length; index++) {
					Option.Text = options[index];
					Option.Value = index.ToString();
					Option.selected = Option.IsSelected(selected.ToString(), Option.Value);
					Select.AddOption(Option.ToHtmlString());
				}
				return (Select.ToHtmlString());
			}
		}
		#endregion Filename

		#region Separators
		private static string CsvSeparator {
			get {
				// Follows the same pattern as CsvFilenameFormat: the posted value is the option's
				// position in ExportCsvColumnSeparatorOptions, not its text.
				int selected = cWebExchange.ExportCsvColumnSeparatorIndex;
				string[] options = cWebExchange.ExportCsvColumnSeparatorOptions;
				cHtmlSelect Select = new cHtmlSelect("CsvSeparator", "1");
				cHtmlOption Option = new cHtmlOption();

				//Create the option elements one by one
				for (int index = 0; index < options.Length; index++) {
					Option.Text = options[index];
					Option.Value = index.ToString();
					Option.selected = Option.IsSelected(selected.ToString(), Option.Value);
					Select.AddOption(Option.ToHtmlString());
				}
				return (Select.ToHtmlString());
			}
		}
		#endregion

		#region Number Format
		private static string CsvNumberFormat {
			get {
				// Also index-based, so the order of ExportCsvNumberFormatOptions decides which
				// number each format is submitted as.
				int selected = cWebExchange.ExportCsvNumberFormatIndex;
				string[] options = cWebExchange.ExportCsvNumberFormatOptions;
				cHtmlSelect Select = new cHtmlSelect("CsvNumberFormat", "1");
				cHtmlOption Option = new cHtmlOption();

				//Create the option elements one by one
				for (int index = 0; index < options.Length; index++) {
					Option.Text = options[index];
					Option.Value = index.ToString();
					Option.selected = Option.IsSelected(selected.ToString(), Option.Value);
					Select.AddOption(Option.ToHtmlString());
				}
				return (Select.ToHtmlString());
			}
		}
		#endregion

		#region Timestamp Format
		private static string CsvTimestampFormat {
			get {
				// Uses the same index-based list for timestamp formats.
				int selected = cWebExchange.ExportCsvTimestampFormatIndex;
				string[] options = cWebExchange.ExportCsvTimestampFormatOptions;
				cHtmlSelect Select = new cHtmlSelect("CsvTimestampFormat", "1");
				cHtmlOption Option = new cHtmlOption();

				//Create the option elements one by one
				for (int index = 0; index < options.Length; index++) {
					Option.Text = options[index];
					Option.Value = index.ToString();
					Option.selected = Option.IsSelected(selected.ToString(), Option.Value);
					Select.AddOption(Option.ToHtmlString());
				}
				return (Select.ToHtmlString());
			}
		}
		#endregion
		#endregion Properties (CSV-Format)

		#region Buttons
		private static string ButtonSave {
			get {
				// BSave and BCancel carry translated captions as their values, so the posted value
				// changes with the language while the field name stays fixed.
				cHtmlInput Input = new cHtmlInput("BSave", "submit");
				Input.Value = cLanguage.t("Buttons.Save");
				return(Input.ToHtmlString());
			}
		}

		private static string ButtonCancel {
			get {
				cHtmlInput Input = new cHtmlInput("BCancel", "submit");
				Input.Value = cLanguage.t("Buttons.Cancel");
				return(Input.ToHtmlString());
			}
		}
		#endregion

		#region Template-Function (ReplaceFields)
		protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template) {
			// Each entry maps a template key to a control or a translated label. Every getter
			// builds its HTML fresh on each call, so the controls show the settings as stored at
			// render time.
			_metaTags["wb_files.Form"] 								= Form;

			#region Properties (CSV-Format)
			#region Separators Format
			_metaTags["wb_files.lblCaptionCsv"]						= cLanguage.t("wb_files.lblCaptionCsv");

			_metaTags["wb_files.lblCsvColumnHeaders"]				= cLanguage.t("wb_files.lblCsvColumnHeaders");
			_metaTags["wb_files.RadioButtonCsvColumnHeadersOn"]		= RadioButtonColumnHeadersOn;
			_metaTags["wb_files.RadioButtonCsvColumnHeadersOff"]	= RadioButtonColumnHeadersOff;
			#endregion
		
			_metaTags["wb_files.lblCsvEol"]						= cLanguage.t("wb_files.lblCsvEol");
			_metaTags["wb_files.RadioButtonCsvEolWindows"]		= RadioButtonCsvEolWindows;
			_metaTags["wb_files.lblCsvWindowsEol"]				= cLanguage.t("wb_files.lblCsvWindowsEol");
			_metaTags["wb_files.RadioButtonCsvEolLinux"]		= RadioButtonCsvEolLinux;
			_metaTags["wb_files.lblCsvLinuxEol"]				= cLanguage.t("wb_files.lblCsvLinuxEol");
			_metaTags["wb_files.RadioButtonCsvEolMac"]			= RadioButtonCsvEolMac;
			_metaTags["wb_files.lblCsvMacEol"]					= cLanguage.t("wb_files.lblCsvMacEol");
			#region Separators Filename
			_metaTags["wb_files.lblCsvFilenameFormat"]	= cLanguage.t("wb_files.lblCsvFilenameFormat");
			_metaTags["wb_files.CsvFilenameFormat"]		= CsvFilenameFormat;
			#endregion
			#region Separators Column
			_metaTags["wb_files.lblCsvSeparator"]	= cLanguage.t("wb_files.lblCsvSeparator");
			_metaTags["wb_files.CsvSeparator"]		= CsvSeparator;
			#endregion
			#region Separators Number
			_metaTags["wb_files.lblCsvNumberFormat"]	= cLanguage.t("wb_files.lblCsvNumberFormat");
			_metaTags["wb_files.CsvNumberFormat"]		= CsvNumberFormat;
			#endregion
			#region Separators Timestamp
			_metaTags["wb_files.lblCsvTimestampFormat"]	= cLanguage.t("wb_files.lblCsvTimestampFormat");
			_metaTags["wb_files.CsvTimestampFormat"]	= CsvTimestampFormat;
			#endregion
			#endregion
			_metaTags["wb_files.ButtonSave"]							= ButtonSave;
			_metaTags["wb_files.ButtonCancel"]							= ButtonCancel;
			#region Yes/No
			// Set under plain keys without the wb_files. prefix.
			_metaTags["Yes"]											= cLanguage.t("Yes");
			_metaTags["No"]												= cLanguage.t("No");
			#endregion

			#region 001.52 Toggle numeric vs. alpha values for status channel CSV export
			// The template keys say StatChan while the translation keys say Status, so a rename
			// has to keep both names in step separately.
			_metaTags["wb_files.lblCsvStatChanFormat"]					= cLanguage.t("wb_files.lblCsvStatusFormat");
			// Enable numeric
			_metaTags["wb_files.RadioButtonCsvStatChanNumeric"]			= RadioButtonCsvStatChanNumericOn;
			_metaTags["wb_files.lblCsvStatChanNumeric"]					= cLanguage.t("wb_files.lblCsvStatusNumeric");
			// Enable alpha
			_metaTags["wb_files.RadioButtonCsvStatChanAlpha"]			= RadioButtonCsvStatChanNumericOff;
			_metaTags["wb_files.lblCsvStatChanAlpha"]					= cLanguage.t("wb_files.lblCsvStatusAlpha");
			#endregion
		}
		#endregion
	}
}
