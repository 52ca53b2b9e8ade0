using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The card info panel of the main menu, which also shows a card's upgrade.
	/// </summary>
	public class CardInfoPanelUI : MonoBehaviour
	{
		public GameObject upgradeEffect;
		public TextMeshProUGUI cardNameText;
		public TextMeshProUGUI levelText;
		public GameObject upgradeButton;
		public PublicCard card;
		/// <summary>The stat icons, each named after its stat key.</summary>
		public Sprite[] infoSprites;

		public void ShowUpgrade()
		{
			upgradeEffect.SetActive(true);
		}

		public Sprite FindInfoSprite(string statKey)
		{
			return System.Array.Find(infoSprites, sprite => sprite != null && sprite.name == statKey);
		}

		/// <summary>
		/// Opens the panel on a card; a preview (a reward's card) shows no upgrade button.
		/// </summary>
		public void InitializeCardUI(PublicCard shownCard, bool upgradeable)
		{
			card = shownCard;
			cardNameText.text = I2.Loc.ScriptLocalization.Get(((CardId)shownCard.CardId).ToString() + "_Name");
			levelText.text = (shownCard.Level + 1).ToString();
			upgradeButton.SetActive(upgradeable);
			gameObject.SetActive(true);
		}
	}
}
