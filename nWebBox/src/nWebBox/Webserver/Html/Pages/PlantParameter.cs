/*
 * Builds the parameter page for the current device. InfoTable fetches the parameter list through
 * PlantControl.GetParamValues into the static _paramList, and ParameterTable turns each entry into
 * a table row and then empties the list. The save controls appear only if that table contained a
 * writeable row. ReplaceFields depends on this shared state in two ways: InfoTable must run before
 * ParameterTable, and ParameterTable must run before CheckboxSaveAll, TextSaveAll and ButtonSave,
 * which read the _showSaveAndCancelButton flag that ParameterTable sets.
 */
using System;
using System.Text;
using System.Collections;

using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Html;
using nWebBox.Webserver.Session;
using nWebExchange;
using UserPriv = nSecurity.AccessLevels;

namespace nWebBox.Webserver.Html.Pages {

	public class PlantParameter : WebPage {
		/// <summary>
		/// Filled through the GetParamValues call in InfoLine and emptied at the end of
		/// ParameterTable.
		/// </summary>
		private static ArrayList _paramList = new ArrayList();
		private static bool _showSaveAndCancelButton;

		/// <summary>
		/// &amp; is replaced first so that the entities added afterwards are not escaped a second
		/// time; for example a&lt;b&amp;c becomes a&amp;lt;b&amp;amp;c. A null input comes back as
		/// null.
		/// </summary>
		private static string HtmlText(string s) {
			if (s == null) {
				return s;
			}
			return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
		}

		private static string InfoLine {
			get {
				// The result is the device key and the string GetParamValues returns, separated by
				// three non-breaking spaces; the same call fills _paramList.
				return string.Format("{0}&nbsp;&nbsp;&nbsp;{1}", cSession.CurrentDeviceKey, PlantControl.GetParamValues(cSession.CurrentDeviceKey, ref _paramList));
			}
		}

		private static string InfoTable {
			get {
				cHtmlTable infoTable = new cHtmlTable(string.Empty, "info-table");
				cHtmlTableRow infoRow = new cHtmlTableRow();
				infoRow.Add(new cHtmlTableData("tdcol0").Add(new cHtmlText(InfoLine)));
				infoTable.Tbody.Add(infoRow);

				return infoTable.ToHtmlString();
			}
		}

		private static string ParameterTable {
			get {
				// Reset on every render, so a table with no writeable row leaves the save controls
				// hidden.
				_showSaveAndCancelButton = false;
				string strTmp;
				// One select and one option object are reused for every writeable row that has
				// states; ClearOptions after each render keeps one row's options out of the next.
				cHtmlSelect selectTmp = new cHtmlSelect("Init", "1");
				selectTmp.Class = "input-select";
				cHtmlOption opt = new cHtmlOption();

				cHtmlTable table = new cHtmlTable(string.Empty, "standard-table");
				table.AddHeadRow(6, string.Empty, cLanguage.t("plant_parameter.Table.Caption.Index"), cLanguage.t("plant_parameter.Table.Caption.ChannelName"), cLanguage.t("plant_parameter.Table.Caption.MinValue"), cLanguage.t("plant_parameter.Table.Caption.MaxValue"), cLanguage.t("plant_parameter.Table.Caption.Value"), cLanguage.t("plant_parameter.Table.Caption.Unit"));
				PlantControl.ParamItem param;
				string hiValStr, loValStr;

				for(int k=0; k < _paramList.Count; k++) {
					hiValStr = string.Empty;
					loValStr = string.Empty;

					param = (PlantControl.ParamItem)_paramList[k];
					if (param.Writeable) { // writeable
						_showSaveAndCancelButton = true;
						if (param.States.Length > 0) { // select
							selectTmp.ID = param.Name;
							selectTmp.Name = param.Name;
							for (int i=0; i<param.States.Length; i++) {
								opt.Text = Translation.TChannelStati(param.States[i]);
								opt.Value = param.States[i];
								opt.selected = opt.IsSelected(param.Value, opt.Text);
								selectTmp.AddOption(opt.ToHtmlString());
							}
							strTmp = selectTmp.ToHtmlString();
							selectTmp.ClearOptions();
						}
						else { // input
							strTmp = new cHtmlInput(param.Name, "text", string.Empty, param.Value, string.Empty).ToHtmlString();
						}
						// Limits are shown only for writeable rows, and only when at least one of
						// them is non-zero; LoVal 0 with HiVal 0 leaves both cells empty.
						if (param.LoVal != 0 || param.HiVal != 0) {
							loValStr = Format.DecValueToHumanReadable(param.LoVal);
							hiValStr = Format.DecValueToHumanReadable(param.HiVal);
						}
					}
					else { // readonly
						strTmp = HtmlText(param.Value);
					}

					// The index column counts from 1, so the third entry shows 3.
					table.AddBodyRow(6, string.Empty
						, (k+1).ToString()
						, HtmlText(param.Name)
						, loValStr
						, hiValStr
						, strTmp
						, HtmlText(param.Unit)
						);
				}
				// Emptied once all rows are built, so a later render uses only what GetParamValues
				// supplies then.
				_paramList.Clear();

				return table.ToHtmlString();
			}
		}

		private static string CheckboxSaveAll {
			get {
				if (_showSaveAndCancelButton) {
					cHtmlCheckbox saveAll = new cHtmlCheckbox("CheckboxSaveAll");
					return saveAll.ToHtmlString();
				}
				return string.Empty;
			}
		}

		private static string TextSaveAll {
			get {
				if (_showSaveAndCancelButton) {
					return cLanguage.t("plant_parameter.TextSaveAll");
				}
				return string.Empty;
			}
		}

		private static string ButtonSave {
			get {
				if (_showSaveAndCancelButton) {
					cHtmlInput saveButton = new cHtmlInput("BSave", "submit");
					saveButton.Value = cLanguage.t("Buttons.Save");

					return saveButton.ToHtmlString();
				}
				return string.Empty;
			}
		}

		private static string ButtonCancel {
			get {
				cHtmlInput cancelButton = new cHtmlInput("BRefresh", "reset");
				cancelButton.OnClick = "window.location.href='plant_parameter.htm'";
				// Users above SERVICE level see this button as Cancel and others see it as
				// Refresh; either way it reloads plant_parameter.htm, and unlike the save controls
				// it is always rendered.
				if (cWebExchange.AccessLevel > UserPriv.SERVICE) {
					cancelButton.Value = cLanguage.t("Buttons.Cancel");
				}
				else {
					cancelButton.Value = cLanguage.t("Buttons.Refresh");
				}
				return cancelButton.ToHtmlString();
			}
		}

		protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template) {
			cSession.CurrentDevicePage = DevicePages.PARAMETER;
			_metaTags["plant_parameter.NaviBox"] = PlantDevicesDevFrmSingle.GetNavigationTabs(TabItems.PARAMETER);
			_metaTags["plant_parameter.InfoTable"] = InfoTable;
			_metaTags["plant_parameter.ParameterTable"] = ParameterTable;
			_metaTags["plant_parameter.CheckboxSaveAll"] = CheckboxSaveAll;
			_metaTags["plant_parameter.TextSaveAll"] = TextSaveAll;
			_metaTags["plant_parameter.ButtonSave"] = ButtonSave;
			_metaTags["plant_parameter.ButtonCancel"] = ButtonCancel;
		}
	}
}
