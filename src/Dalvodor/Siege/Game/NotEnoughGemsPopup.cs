using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Tells the player they lack the gems for what they chose.
	/// </summary>
	public class NotEnoughGemsPopup : MonoBehaviour
	{
		public static NotEnoughGemsPopup instance;

		public GameObject popupRoot;

		PlayerModelCoordinator pmc;

		void Awake()
		{
			instance = this;
			popupRoot.SetActive(false);
		}

		public void ShowPopup(PlayerModelCoordinator coordinator)
		{
			pmc = coordinator;
			popupRoot.SetActive(true);
		}

		public void ClosePopup()
		{
			popupRoot.SetActive(false);
		}
	}
}
