using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// A popup with a title and a message, closed by its button.
	/// </summary>
	public class InfoPopupUI : MonoBehaviour
	{
		public static InfoPopupUI instance;

		public GameObject popupRoot;
		public TextMeshProUGUI titleText;
		public TextMeshProUGUI infoText;

		void Awake()
		{
			instance = this;
			popupRoot.SetActive(false);
		}

		public void ShowInfo(string text, string title)
		{
			infoText.text = text;
			titleText.text = title;
			popupRoot.SetActive(true);
		}

		public void CloseInfo()
		{
			popupRoot.SetActive(false);
		}
	}
}
