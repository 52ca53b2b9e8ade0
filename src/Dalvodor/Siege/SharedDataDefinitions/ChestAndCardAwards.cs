using Newtonsoft.Json;

namespace Dalvodor.Siege.SharedDataDefinitions
{
	/// <summary>
	///  Class, container,  class...
	///  This is just a place to store all that loot from battling that you have won.
	///  This structure is for tracking what you have won for a single battle and for crates and cash.
	///  The client picks up the same structure to display your spoils of the recent conflict to you as a reward.
	/// </summary>
	public class ChestAndCardAwards
	{
		public ChestAndCardAwards() { }
		
		/// <summary>
		/// ChestAwards and ChestAwardTiers, and CardAwards and CardAwardQuantites, are read as
		/// parallel arrays by index; e.g. CardAwards[1] comes in CardAwardQuantites[1] copies. Each
		/// pair must have the same length.
		/// </summary>
		public int[]						ChestAwards { get; set; }
		public int[]						ChestAwardTiers { get; set; }
		public int[]						CardAwards { get; set; }
		public int[]						CardAwardQuantites { get; set; }

		public override string ToString()
		{
			return JsonConvert.SerializeObject(this);
		}

	}
}
