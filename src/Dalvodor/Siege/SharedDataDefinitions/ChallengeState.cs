/*
 * Stores challenge progress as wins, losses and completion for each string id, plus claimed reward
 * ids and entry counts for each id. The constructor creates neither collection, so both start
 * null.
 */
using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
	public class ChallengeState
	{
		public ChallengeState() { }

		public string id { get; set; }
        public int Wins { get; set; }
		public int Losses { get; set; }
		public bool Complete { get; set; }
	}

	public class ChallengeHistory
	{
		public ChallengeHistory() { }

		public List<string> ClaimedChallengeRewards { get; set; }
        public Dictionary<string, int> ChallengeEntryCount { get; set; }
    }
}
