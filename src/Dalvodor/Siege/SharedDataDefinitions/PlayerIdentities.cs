/*
 * Holds three platform account hash strings, each null until assigned.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public class PlayerIdentities
	{
		public PlayerIdentities() { }

		public string FacebookHash { get; set; }
		public string GameCenterHash { get; set; }
		public string GooglePlayHash { get; set; }		
	}

}
