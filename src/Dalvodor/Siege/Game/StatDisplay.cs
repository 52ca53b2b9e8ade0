using System.Collections.Generic;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The stat lines InfoGenerator builds for one card: the main list, the lines for the detail
	/// popup, and the unit that popup shows (0 for none).
	/// </summary>
	public class StatDisplay
	{
		public List<StatDisplayDetail> stats = new List<StatDisplayDetail>();
		public List<StatDisplayDetail> popupStats = new List<StatDisplayDetail>();
		public int unitId;
	}

	/// <summary>
	/// One stat line: the stat key (also its icon's name), its title, its value and what the next
	/// level adds (empty when nothing).
	/// </summary>
	public class StatDisplayDetail
	{
		public string key;
		public string title;
		public string value;
		public string upgrade;
		public bool displayPopupButton;
	}
}
