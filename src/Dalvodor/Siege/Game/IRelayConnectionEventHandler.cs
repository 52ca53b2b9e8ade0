using Dalvodor.Lockstep.Simulation;


namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Handles lifetime events upon joining a relayed 
    /// network connection.
    /// </summary>
    public interface IRelayConnectionEventHandler
    {
        /// <summary>
        /// Used to log from within network code
        /// </summary>
        ILog log { get; }

        /// <summary>
        /// Called upon receiving the ids representing
        /// the input senders.
        /// </summary>
        /// <param name="playerIds"></param>
        void SetPlayerIds(string[] playerIds);

        /// <summary>
        /// Called when relay connection fails.
        /// </summary>
        void RelayConnectionFailed();

        /// <summary>
        /// When all participants are present, and it's time
        /// to start a new game.
        /// </summary>
        /// <param name="gameSeed">starting seed for the game simulation</param>
        void InitializeGame(INetworkMessenger networkMessenger, uint gameSeed, int boostedCard);

        /// <summary>
        /// Called when it's time to open the inter-base barriers.
        /// Usually this happens shortly after InitializeGame, but
        /// not always.
        /// </summary>
        void StartOpeningGates();

        /// <summary>
        /// Called when both players have their barriers open
        /// and it's time for battle!
        /// </summary>
        void ReallyStartBattle();

        /// <summary>
        /// Confirm command made by player number 1 (who is authoratative)
        /// </summary>
        void NotifyConfirmCommand(int playerIndex, int lockStepTurnID);

        /// <summary>
        /// Catch up to lockstep turn number this is given
        /// </summary>
        /// <param name="lockStepTurnID"></param>
        void CatchUpToLockstepTurn(int lockStepTurnID);

        /// <summary>
        /// Takes no time argument, so the implementation records the time itself. It marks the
        /// start of the wait before battle, much as MarkMessageReceivedTime marks the last message
        /// for the peer-connection check.
        /// </summary>
        void MarkWaitForBattleStartTime();

        /// <summary>
        /// Should update a variable that we can watch to see
        /// if peer is connected.
        /// </summary>
        void MarkMessageReceivedTime();

        /// <summary>
        /// Inform platform that opponenet left game
        /// </summary>
        void NotifyOpponentLeftGame();

        /// <summary>
        /// Inform platform that opponent joined game
        /// </summary>
        void NotifyOpponentJoinedGame();
        
        /// <summary>
        /// Received command for other player
        /// </summary>
        /// <param name="command"></param>
        /// <param name="playerIndex"></param>
        /// <param name="lockStepTurnID"></param>
        /// <param name="udp"></param>
        void CommandReceived(ComboCommand command, int playerIndex, int lockStepTurnID, bool udp);

        /// <summary>
        /// Received emote for other player
        /// </summary>
        /// <param name="playerIndex"></param>
        /// <param name="lockStepTurnID"></param>
        /// <param name="emoteIndex"></param>
        void EmoteReceived(int playerIndex, int lockStepTurnID, int emoteIndex);

        /// <summary>
        /// Used by relay session to determine if UDP is working
        /// on this platform, network and NAT.
        /// </summary>
        void UdpException();

        /// <summary>
        /// Carries no payload, so the implementation must already know or fetch which awards are
        /// meant. It comes through this relay handler alongside the battle lifecycle calls above.
        /// </summary>
        void AwardsAvailable();
        /// <summary>
        /// Gives no reason with the call. Kept apart from RelayConnectionFailed, which reports the
        /// connection failing rather than the match being rejected.
        /// </summary>
        void InvalidMatch();
    }
}
