using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// A clan member's row in a rune's contributor list: rank, name and rune points given.
	/// </summary>
	public class ContributeEntry : VirtualEntryData
	{
		public int rank;
		public Color color;
		public string content;
		public int runePoints;
		public bool showCheck;
	}

	/// <summary>
	/// One numbered row of the rune info screen: a rune level (what it gives, its rune point cost,
	/// a check once reached) or, as a virtual list row, a clan member's contribution.
	/// </summary>
	public class RuneInfoListEntryUI : VirtualListEntry
	{
		public TextMeshProUGUI indexLabel;
		public TextMeshProUGUI descriptorLabel;
		public TextMeshProUGUI contentLabel;
		public GameObject checkContainer;
		public Image background;

		public void Initialize(int index, string descriptor, int value, bool unlocked, Color color)
		{
			indexLabel.text = index.ToString("N0");
			descriptorLabel.text = descriptor;
			contentLabel.text = string.Format("{0} <sprite=\"RunePoints\" index=0>", value.ToString("N0"));
			checkContainer.SetActive(unlocked);
			background.color = color;
		}

		public override void SetupItemData(VirtualEntryData data)
		{
			base.SetupItemData(data);
			ContributeEntry entry = (ContributeEntry)data;
			Initialize(entry.rank, entry.content, entry.runePoints, entry.showCheck, entry.color);
		}
	}
}
