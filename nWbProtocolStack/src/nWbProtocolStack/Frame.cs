/*
 * Chooses between the RenmenoNet and SunnyNet framings, valued 0 and 1.
 */
namespace nWbProtocolStack
{
	public enum Frame
	{
		RenmenoNet, SunnyNet
	}
}
