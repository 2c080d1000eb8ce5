namespace nWebBox.Webserver.Html.Pages
{
	/// <summary>
	/// Menue of the WebBox settings page date and time (a part of System): WebBox, Settings and System are marked.
	/// </summary>
	public class WebBoxSystemDateTimeMenue : WB_System_Menue
	{
		protected override string Location
		{
			get { return "wb_system_datetime.Location"; }
		}
	}
}
