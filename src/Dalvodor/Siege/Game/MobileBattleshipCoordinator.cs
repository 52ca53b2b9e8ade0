using System.Collections.Generic;
using System.Linq;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game {
	public class ServerPaths {
		public string APIUrl { get; set; }
		public string statusUrl { get; set; }
		public string newsUrl { get; set; }
	}
	#region IPlayerModelProvider
	public class DemoPlayerModelProvider : MonoBehaviour, IPlayerModelProvider {
		#region IPlayerModelProvider implementation

		/// <summary>
		/// Builds and stores a default player only when no entry exists for the id, then
		/// deserializes the stored JSON. Several fields are overwritten on each read, and those
		/// changes are not stored unless SavePlayer is called. Season runes come from the current
		/// season rule: one RuneStat at level 0 for each RuneInfo entry.
		/// </summary>
		public Player GetPlayerModel (int playerId)
		{
			var playerKey = "player_model_" + playerId;
			if (!PlayerPrefs.HasKey(playerKey)){
				var player = new Player {
					Decks = MockupDecks(1),
					PlayerProgress = new PlayerProgress {
						Cards = MockupCards(), 
						Level = 0  
					}
				};
				// Seeded once per key; later reads return whatever SavePlayer last wrote.
				PlayerPrefs.SetString(playerKey, player.ToString());
			}
		
			var retVal = Newtonsoft.Json.JsonConvert.DeserializeObject<Player>(PlayerPrefs.GetString(playerKey));
			//Just for replays, etc
			retVal.PlayerProgress.AwardedKingdoms = new List<KingdomId> {
				KingdomId.AncientRuins, 
				KingdomId.Desert, 
				KingdomId.Necropolis, 
				KingdomId.Woodlands, 
				KingdomId.Volcano
			};
			retVal.StoreContents.ChestDiscount = 100;
			retVal.StoreContents.GoldDiscount = 100;
			retVal.ChallengeHistory = new ChallengeHistory {
				ChallengeEntryCount = new Dictionary<string,int>(),
				ClaimedChallengeRewards = new List<string>()
			};
			retVal.Season = new SeasonStats();
			retVal.Season.SeasonId = GameMaster.instance.MetaRuleset.SeasonRule.SeasonId;
			retVal.Season.Runes = new List<RuneStat>();
			foreach(var runeInfo in GameMaster.instance.MetaRuleset.SeasonRule.RuneInfo) {
				retVal.Season.Runes.Add(new RuneStat {
					RuneId = runeInfo.RuneId,
					Level = 0
				});
			}

			return retVal;
		}

        /// <summary>
        /// Uses the same key that GetPlayerModel reads, so the next GetPlayerModel returns this
        /// player with the usual fields overwritten.
        /// </summary>
        public void SavePlayer (int playerId, Player player)
		{
			var playerKey = "player_model_" + playerId;
			PlayerPrefs.SetString(playerKey, player.ToString());
		}
		
		List<Card> MockupCards() {
			return GameMaster.instance.MetaRuleset.StartingHand.Cards.Select(c => new Card{ CardId = c }).ToList();	
		}
		
		List<Deck> MockupDecks(int player) {
			var retVal = new List<Deck>();
			// Three decks, each holding its own arrays built from the starting hand, so changing
			// one deck's arrays leaves the others unchanged.
			for (var i = 0; i < 3; i++) {
				var startingDeck = new Deck();
				startingDeck.SpellCards = GameMaster.instance.MetaRuleset.StartingHand.SpellCards.ToArray();
				startingDeck.TroopCards = GameMaster.instance.MetaRuleset.StartingHand.TroopCards.ToArray();
				retVal.Add( startingDeck );
			}
			return retVal;
		}
		#endregion
	}
	#endregion
	/// <summary>
	/// Gathers every action added between frames into one ComboCommand. GetCommandForFrame hands
	/// that command over and starts a fresh one, so each action goes out in exactly one frame and a
	/// frame with no actions yields an empty command.
	/// </summary>
	public class MergedCommandQueue : ICommandQueue {

		private ComboCommand currentCommand = new ComboCommand();

		public void AddPlayerCommand(GameAction action) {
			currentCommand.gameActions.Add(action);
		}

		public LockstepCommand GetCommandForFrame(ILockstepSimulation simulation) {
			var retVal = currentCommand;
			currentCommand = new ComboCommand();
			return retVal;
		}
	}
	/// <summary>
	/// Reports local player 0 and drops every outgoing lockstep message.
	/// </summary>
	public class SideBySideNetworkMessenger : INetworkMessenger {
		public GameSimulationContext gameSimulationContext;
		public int localPlayerIndex {
			get { return 0; }
		}
		
		public void AskPlayersToConfirmCommand(int lockstepTurnID, LockstepCommand command) {	
			// Do nothing
		}
		
		public void NotifyPlayersOfConfirmation(int lockStepTurnID) {
			// Do nothing
		}
		
		public void SendGamePreparedMessage() {
			// Do nothing
		}

		public void SendEmoteMessage(int lockStepTurnID, int emoteIndex) {
			// Do nothing
		}
	}
	#region SiegeLog
	public class SiegeLog : MonoBehaviour, ILog {
		public void Log(string message) { 
			Debug.Log(message);
		}

		public void LogWarning(string warningMessage)
		{
			Debug.LogWarning(warningMessage);
		}
		
		public void LogError(string errorMessage)
		{
			Debug.LogError(errorMessage);
		} 
	}
	#endregion
}
