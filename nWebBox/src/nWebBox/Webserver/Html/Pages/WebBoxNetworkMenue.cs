namespace nWebBox.Webserver.Html.Pages
{
	/// <summary>
	/// Menue of the WebBox settings page network: WebBox, Settings and Network are marked.
	/// </summary>
	public class WebBoxNetworkMenue : WB_System_Menue
	{
		protected override string Location
		{
			get { return "wb_network.Location"; }
		}

		protected override bool NetworkMarked
		{
			get { return true; }
		}
	}
}
