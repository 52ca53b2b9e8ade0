using System;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Offers to make up the gold the player lacks with gems. Confirming runs the purchase that
	/// spends them, or tells the player they lack the gems.
	/// </summary>
	public class PurchaseCoinsForGemsPopup : MonoBehaviour
	{
		public static PurchaseCoinsForGemsPopup instance;

		public GameObject popupRoot;
		public TextMeshProUGUI gemCostText;

		int gemCost;
		Action confirmAction;
		PlayerModelCoordinator pmc;

		void Awake()
		{
			instance = this;
			popupRoot.SetActive(false);
		}

		public void ShowPopup(int gems, Action onConfirm, PlayerModelCoordinator coordinator)
		{
			gemCost = gems;
			confirmAction = onConfirm;
			pmc = coordinator;
			gemCostText.text = gems.ToString();
			popupRoot.SetActive(true);
		}

		public void OnConfirmPress()
		{
			popupRoot.SetActive(false);
			var action = confirmAction;
			confirmAction = null;
			if (pmc.player.PlayerProgress.Gems < gemCost)
			{
				NotEnoughGemsPopup.instance.ShowPopup(pmc);
				return;
			}
			action();
		}

		public void OnCancelPress()
		{
			popupRoot.SetActive(false);
			confirmAction = null;
		}
	}
}
