using System.Collections;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The paged home menu: the header with the player's gold and gems, floating toasts, and the
	/// sub-screens the server replies open.
	/// </summary>
	public class MainMenuUI : MonoBehaviour
	{
		public ChestPopupUI chestPopupUI;
		public CardInfoPanelUI infoPanel;

		public TextMeshProUGUI goldText;
		public TextMeshProUGUI gemText;
		public TextMeshProUGUI floatingText;
		public float floatingTextSeconds = 2f;

		public bool cardLevelUpPending;
		public bool levelUpPending;
		public int prevXP;

		Coroutine floatingTextRoutine;

		public void RefreshGold()
		{
			goldText.text = GameMaster.instance.pmc.player.PlayerProgress.Gold.ToString();
		}

		public void RefreshGems()
		{
			gemText.text = GameMaster.instance.pmc.player.PlayerProgress.Gems.ToString();
		}

		public void ShowFloatingText(string text)
		{
			ShowFloatingText(text, Color.white);
		}

		/// <summary>
		/// A toast over the menu that hides itself after a while.
		/// </summary>
		public void ShowFloatingText(string text, Color color)
		{
			floatingText.text = text;
			floatingText.color = color;
			floatingText.gameObject.SetActive(true);
			if (floatingTextRoutine != null)
			{
				StopCoroutine(floatingTextRoutine);
			}
			floatingTextRoutine = StartCoroutine(HideFloatingText());
		}

		IEnumerator HideFloatingText()
		{
			yield return new WaitForSeconds(floatingTextSeconds);
			floatingText.gameObject.SetActive(false);
		}
	}
}
