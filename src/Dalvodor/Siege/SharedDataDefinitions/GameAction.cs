using System;
namespace Dalvodor.Siege.SharedDataDefinitions {
    public class GameAction {
 
        public int playerId;                  // Id of player assocaited with this action 
        /// <summary>
        /// Stored as 64-bit integers rather than floats, so replays reproduce the same position on
        /// every device.
        /// </summary>
        public Int64 actionPositionX;         // X position of action on spawing caldera relavite tot he original frontier width
        public Int64 actionPositionY;         // Y position of action on spawning caldera realtive to the original frontier height
        /// <summary>
        /// Actions are keyed to a simulation frame, not to arrival time, which keeps both lockstep
        /// peers applying them in step.
        /// </summary>
        public int targetSimulationFrame;     // Planned frame number that this command will execute on
        public int actionId;                  // Id relating to the action placed
        public ActionType actionType;         // Type of action you are heading towards
        /// <summary>
        /// Breaks ties between actions that target the same frame, so replay order does not depend
        /// on list order.
        /// </summary>
        public int actionNumber;             // indicates the order this should be assigned
    }
}
