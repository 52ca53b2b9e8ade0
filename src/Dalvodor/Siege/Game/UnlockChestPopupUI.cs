using System;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The chest preview the reward screens open (MainMenuUI.unlockChestPopup): the chest's name and
	/// art, the gold and cards it holds at the given tier, its draft picks and how long it takes to
	/// unlock.
	/// </summary>
	public class UnlockChestPopupUI : MonoBehaviour
	{
		public PopupHandler popupHandler;
		public ChestUI chestUI;
		public TextMeshProUGUI chestNameText;
		public TextMeshProUGUI goldText;
		public TextMeshProUGUI cardCountText;
		public TextMeshProUGUI unlockTimeText;
		public GameObject draftContainer;
		public TextMeshProUGUI draftCountText;

		/// <summary>
		/// Contents grow with the tier as the server fills the chest: base plus per-tier amount
		/// times the tier. The card count shown is at most maxCards (callers pass int.MaxValue). The
		/// last five arguments are the chest-slot controls; every caller previews a chest that is not
		/// in a slot and passes false and null, so they change nothing here.
		/// </summary>
		public void Show(PlayerModelCoordinator pmc, string chestName, int chestId, int tier, int maxCards,
			bool unlocking = false, bool unlocked = false, Action onStartUnlock = null, Action onOpen = null, Action onClose = null)
		{
			var chestRule = GameMaster.instance.MetaRuleset.GetChestById(chestId);
			chestNameText.text = chestName;
			chestUI = SpriteManager.instance.ReplaceChestUI(chestId, tier, chestUI);
			goldText.text = (chestRule.GoldMinBase + chestRule.GoldPerTier * tier).ToString("N0");
			cardCountText.text = string.Format("x{0}", Math.Min(chestRule.CardCountBase + chestRule.CardCountPerTier * tier, maxCards).ToString("N0"));
			unlockTimeText.text = UIStringUtils.TimeStringForSeconds(TimeSpan.FromSeconds(chestRule.SecondsToOpen), true, true);
			draftContainer.SetActive(chestRule.Drafts > 0);
			draftCountText.text = chestRule.Drafts.ToString();
			popupHandler.Show();
		}

		public void Hide()
		{
			popupHandler.Hide();
		}
	}
}
