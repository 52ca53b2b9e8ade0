using I2.Loc;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The notice over the battle that the opponent has dropped out or come back.
	/// </summary>
	public class PlayerConnectNotificationUI : MonoBehaviour
	{
		public static PlayerConnectNotificationUI instance;

		public TextMeshProUGUI notificationText;

		void Awake()
		{
			instance = this;
		}

		public void OnOpponentDisconnect()
		{
			notificationText.text = ScriptLocalization.Get("OpponentDisconnected");
		}

		public void OnOpponentReconnect()
		{
			notificationText.text = ScriptLocalization.Get("OpponentReconnected");
		}

		public void ClearText()
		{
			notificationText.text = "";
		}
	}
}
