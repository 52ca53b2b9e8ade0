using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The card info panel of the main menu, which also shows a card's upgrade.
	/// </summary>
	public class CardInfoPanelUI : MonoBehaviour
	{
		public GameObject upgradeEffect;

		public void ShowUpgrade()
		{
			upgradeEffect.SetActive(true);
		}
	}
}
