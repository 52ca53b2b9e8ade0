using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// One message between the game and the battle relay. Each type fills only the fields its
	/// serializer lists for it.
	/// </summary>
	public class NetworkMessage
	{
		/// <summary>
		/// Sent as an int32, so the order is the wire format shared with the relay.
		/// </summary>
		public enum MessageType
		{
			KeepAlive,
			Identification,
			StartGame,
			StartBattle,
			RequestConfirmCommand,
			NotifyConfirmCommand,
			EndBattle,
			HashValueCommand,
			PlayerActionCommand,
			PlayerDisconnected,
			PlayerJoined,
			PlayerActionAcknowledged,
			PlayerHashAcknowledged,
			CatchUpQuickly,
			StartGates,
			BattleExperience,
			Emote,
			InvalidMatch
		}

		/// <summary>
		/// How a battle ended, as a player reports it to the relay.
		/// </summary>
		public class CompletionInfo
		{
			public BattleCompletedReason completedReason;
			public WinningPlayer winner;
			public int[] playerDestructionPoints;
			public bool[] playerUsedRune;
		}

		public MessageType messageType;
		public string player0Identification;
		public string player1Identification;
		public string playerAddress;
		public int playerIndex;
		public int lockStepTurnID;
		public uint gameSeed;
		public GameAction playerAction;
		public ComboCommand command;
		public CompletionInfo gameCompletionInfo;
		public ulong simulationHashValue;
	}
}
