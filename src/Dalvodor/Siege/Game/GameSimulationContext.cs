namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The state of one battle's simulation; the battle classes fill it.
	/// </summary>
	public class GameSimulationContext
	{
		public Dalvodor.Siege.SharedDataDefinitions.PlayerProfile[] playerProfiles = new Dalvodor.Siege.SharedDataDefinitions.PlayerProfile[2];
	}
}
