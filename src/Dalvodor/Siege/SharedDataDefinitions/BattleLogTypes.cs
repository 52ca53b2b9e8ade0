using System;
using System.Collections.Generic;
using Newtonsoft.Json;

//These are the formatters that will be used to define the header and log data
//when we are reading and writing it to the network, such as in the CBApp calls
//and return payload data.
namespace Dalvodor.Siege.SharedDataDefinitions {
    //Packets are seperated by message frame types.
    public class BattleHeader {
        // When updating the battle log data format for the replay version mismatch checks,
        // you'll need to modify this constant. This is an integer value so don't increment
        // it like a floating effing point value.
        public const int CurrentHeaderVersion = 0;

        /// <summary>
        /// Setting the version in the constructor stamps every new header with the current format;
        /// a deserialized header then has the value from the JSON overwrite it.
        /// </summary>
        public BattleHeader() {
            headerVersion = CurrentHeaderVersion;
        }
        public int headerVersion {get; set;}

        public DateTime            matchTime          { get; set; }
        public string              matchBracket       { get; set; }
        public string              matchGUID          { get; set; }
        public int                 boostedCard        { get; set; }
        public PlayerProfile[]     players            { get; set; }
        public BattleCompletedReason  completionReason { get; set; }
        public WinningPlayer          winningPlayer    { get; set; }
        /// <summary>
        /// The per-player arrays here are index-aligned with players, so entry i of each array
        /// belongs to players[i].
        /// </summary>
        public int[]               playerDestructionPoints { get; set; }

        /// Stores whether a player actually used their rune power in their battle or not.
        public bool[] playerUsedRune { get; set; }

        /// Defines a list of deltas for the player's victory point counts.
        public int[] playerVictoryPointDelta { get; set; }


        /// <summary>
        /// The whole header is written as JSON, so any new public property changes the serialized
        /// format and calls for a version bump.
        /// </summary>
        public override string ToString() {
            return JsonConvert.SerializeObject(this);
        }
    }

    public class BattleLog {
        // When updating the battle log data format for the replay version mismatch checks,
        // you'll need to modify this constant. This is an integer value so don't increment
        // it like a floating effing point value.
        public const int CurrentLogVersion = 1;
        /// <summary>
        /// New logs carry the current version, while logs read back from JSON keep the version they
        /// were written with, which is what the replay mismatch check compares.
        /// </summary>
        public BattleLog() {
            logVersion = CurrentLogVersion;
        }

        // This is used to verify the version of the client's battle log/battle log header.
        // Old battle logs should be invalid and the client should be aware that a replay
        // you are attempting to watch was created from an older(newer) version of the game.
        public int logVersion {get; set;}
        //A BattleHeader object used to store whatever
        public BattleHeader header {get; set;}

        //The ruleset to use to parse this log's commands, (game specific implementation)
        public string rulesetId {get; set;}

        //The seed to use for any RNG we use
        public uint gameSeed {get; set;}

        //A list of game actions that a player take when merging the two lockstep streams
        public List<LockstepFrameActions> lockstepFrameActions { get; set;}

        //Denotes the frame number where we stop processing sim actions
        public Int64 lastSimulationFrame { get; set; }

        // Overall list of player connect and disconnect events in the game
        // Note: its possible to see a player disconnect and not see a reconnect.
        // This typically means a forfeit situation but can also mean the player
        // hit an overall time of 45 seconds and was force disconnected
        public List<PlayerConnectionEvent> playerConnectionEvents { get; set; }

        // Overall list of any player emotes triggered in the match
        public List<PlayerEmoteEvent> playerEmoteEvents { get; set; }

        //The inner classes of log support serialization for this 'log' packet message type:
        public class LockstepFrameActions {

            public int lockstepFrameNumber { get; set; }
            public List<GameAction> frameActions { get; set; }

        }



        public class PlayerConnectionEvent {
            // The frame the connection event occurred on
            public int lockstepFrameNumber { get; set; }

            /// <summary>
            /// This is an index into the header's players array, not a player id like
            /// GameAction.playerId.
            /// </summary>
            public int playerIndex { get; set; }
            // specifys if this is a disconnect (if false, its a reconnect event)
            public bool disconnect { get; set; }        
        }

        public class PlayerEmoteEvent {
            // The frame the emote event occurred on
            public int lockstepFrameNumber { get; set; }

            /// <summary>
            /// This is a player index aligned with the header's players array, as in
            /// PlayerConnectionEvent.
            /// </summary>
            public int playerIndex { get; set; }

            // index corresponding to the emote wheel
            public int emoteIndex { get; set; }
        }

        /// <summary>
        /// Serializes the nested header and every frame list too, so the string grows with match
        /// length.
        /// </summary>
        public override string ToString() {
            return JsonConvert.SerializeObject(this);
        }
    }
}
