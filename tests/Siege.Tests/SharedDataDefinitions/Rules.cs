using System;
using System.IO;
using System.Linq;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;

namespace Siege.Tests.SharedDataDefinitions
{
	/// <summary>
	/// The shipped data/rules.json (copied beside the tests) and a new player made from its
	/// starting hand, as the server makes one.
	/// </summary>
	public static class Rules
	{
		public static readonly string Json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "rules.json"));

		public static MetaRuleset Meta() { return JsonConvert.DeserializeObject<MetaRuleset>(Json); }

		public static BattleRuleset Battle() { return JsonConvert.DeserializeObject<BattleRuleset>(Json); }

		public static Player NewPlayer(MetaRuleset rules)
		{
			var player = new Player()
			{
				DisplayName = "Tester",
				PlayerProgress = new PlayerProgress(),
				Stats = new PlayerStats(),
				Season = new SeasonStats(),
				Decks = Enumerable.Range(0, 3).Select(i => new Deck() { TroopCards = rules.StartingHand.TroopCards.ToArray(), SpellCards = rules.StartingHand.SpellCards.ToArray() }).ToList()
			};
			rules.StartingHand.Cards.ForEach(cardId => player.PlayerProgress.AddCard(cardId));
			return player;
		}
	}
}
