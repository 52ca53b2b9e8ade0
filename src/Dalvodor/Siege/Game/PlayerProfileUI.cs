using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// A player's public profile (MainMenuUI.playerProfileUI): name, level and the active deck with
	/// each card's level, troops first.
	/// </summary>
	public class PlayerProfileUI : MonoBehaviour
	{
		public PopupHandler popupHandler;
		public TextMeshProUGUI nameText;
		public TextMeshProUGUI levelText;
		/// <summary>
		/// One slot per deck card, set in the scene.
		/// </summary>
		public Image[] deckCardIcons;
		public TextMeshProUGUI[] deckCardLevels;

		public PlayerProfile profile;

		public void Show(PlayerProfile profile)
		{
			this.profile = profile;
			nameText.text = profile.DisplayName;
			// Levels count from zero; players see them from one.
			levelText.text = string.Format(ScriptLocalization.Get("LevelDisplay"), profile.Level + 1);
			var cards = new System.Collections.Generic.List<PublicCard>();
			if (profile.ActiveDeck != null)
			{
				cards.AddRange(profile.ActiveDeck.TroopCards ?? new PublicCard[0]);
				cards.AddRange(profile.ActiveDeck.SpellCards ?? new PublicCard[0]);
			}
			for (int i = 0; i < deckCardIcons.Length; i++)
			{
				bool shown = i < cards.Count;
				deckCardIcons[i].gameObject.SetActive(shown);
				if (shown)
				{
					deckCardIcons[i].sprite = SpriteManager.instance.cardSprites[cards[i].CardId];
					deckCardLevels[i].text = string.Format(ScriptLocalization.Get("LevelDisplay"), cards[i].Level + 1);
				}
			}
			popupHandler.Show();
		}

		public void Hide()
		{
			popupHandler.Hide();
		}
	}
}
