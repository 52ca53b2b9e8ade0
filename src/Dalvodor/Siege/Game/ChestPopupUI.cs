using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Opens a chest in front of the player and reveals what it gave.
	/// </summary>
	public class ChestPopupUI : MonoBehaviour
	{
		public GameObject popupRoot;
		public TextMeshProUGUI chestNameText;
		public TextMeshProUGUI goldText;
		public TextMeshProUGUI gemText;
		public TextMeshProUGUI cardCountText;

		public ChestReward reward;
		public ChestRarity rarity;
		public Player newPlayer;

		void Awake()
		{
			popupRoot.SetActive(false);
		}

		public void Initialize(ChestReward chestReward, ChestRarity chestRarity, Player player, PlayerModelCoordinator pmc)
		{
			reward = chestReward;
			rarity = chestRarity;
			newPlayer = player;
			chestNameText.text = I2.Loc.ScriptLocalization.Get(chestRarity + "Chest");
			goldText.text = chestReward.Gold.ToString();
			gemText.text = chestReward.Gems.ToString();
			int cards = 0;
			if (chestReward.Cards != null)
			{
				foreach (var card in chestReward.Cards)
				{
					cards += card.Quantity;
				}
			}
			cardCountText.text = cards.ToString();
			popupRoot.SetActive(true);
		}

		public void CloseUI()
		{
			popupRoot.SetActive(false);
		}
	}
}
