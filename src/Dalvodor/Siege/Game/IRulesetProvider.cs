using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Receives the ruleset fetched from the server and hands it out.
	/// </summary>
	public interface IRulesetProvider
	{
		void GotServerRules(Ruleset rules);
		Ruleset GetRules();
	}
}
