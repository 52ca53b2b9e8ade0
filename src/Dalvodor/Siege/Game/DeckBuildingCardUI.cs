using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// One card as the deck, shop and crafting screens draw it: art, mana cost, name, level and the
	/// player's progress toward the next level.
	/// </summary>
	public class DeckBuildingCardUI : MonoBehaviour
	{
		public enum DisplayLocation
		{
			CardOfDay
		}

		public Image icon;
		public Image border;
		public Image innerBorder;
		public Image titanBorder;

		public TextMeshProUGUI costText;
		public TextMeshProUGUI levelText;
		public TextMeshProUGUI levelProgressText;
		public TextMeshProUGUI displayNameText;

		public Slider progresSlider;

		public GameObject levelUpArrow;
		/// <summary>Shown on the card of the day.</summary>
		public CardOfTheDayBorder cardOfTheDayBorder;

		private PlayerModelCoordinator pmc;

		public void SetPMC(PlayerModelCoordinator coordinator)
		{
			pmc = coordinator;
		}

		/// <summary>
		/// Shows a card outside the player's collection (the card of the day) at the given level:
		/// no progress toward the next level.
		/// </summary>
		public void Initialize(PlayerModelCoordinator coordinator, MetaCardRule metaCardRule, CardRule cardRule, int level, DisplayLocation location)
		{
			SetPMC(coordinator);
			ShowCard(metaCardRule.CardId, cardRule);
			levelText.text = string.Format(ScriptLocalization.Get("LevelDisplay"), level + 1);
			progresSlider.gameObject.SetActive(false);
			levelProgressText.gameObject.SetActive(false);
			levelUpArrow.SetActive(false);
		}

		/// <summary>
		/// Shows the card as the player has it. createIfMissing goes to Player.GetCardById: a card
		/// the player lacks then shows as a new level-one card, else only its art, name and cost.
		/// </summary>
		public void RefreshUI(int cardId, bool createIfMissing)
		{
			GameMaster gm = GameMaster.instance;
			ShowCard(cardId, gm.BattleRuleset.GetCardRule(cardId));
			Card card = (pmc != null ? pmc : gm.pmc).player.GetCardById(cardId, createIfMissing);
			if (card == null)
			{
				return;
			}
			levelText.text = string.Format(ScriptLocalization.Get("LevelDisplay"), card.DisplayLevel());
			progresSlider.value = card.ProgressBarValue(gm.MetaRuleset);
			levelProgressText.text = card.ProgressBarDisplayText(gm.MetaRuleset);
			levelUpArrow.SetActive(card.CanUpgrade(gm.MetaRuleset));
		}

		private void ShowCard(int cardId, CardRule cardRule)
		{
			SpriteManager.instance.SetCardArt(cardId, icon, border, titanBorder);
			cardOfTheDayBorder.gameObject.SetActive(cardId == GameMaster.instance.CardOfTheDay);
			displayNameText.text = ScriptLocalization.Get(Names.CardNames[cardId] + "_Name");
			if (cardRule != null)
			{
				costText.text = cardRule.ManaCost.ToString();
			}
		}
	}
}
