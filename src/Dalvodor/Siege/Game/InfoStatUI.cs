using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// One stat tile of an info grid: icon, title, value, what the next level adds (hidden when
	/// nothing) and, for some stats, a button to their detail popup.
	/// </summary>
	public class InfoStatUI : MonoBehaviour
	{
		public Image icon;
		public TextMeshProUGUI titleLabel;
		public TextMeshProUGUI valueLabel;
		public TextMeshProUGUI upgradeLabel;
		public GameObject popupButton;

		public string key { get; private set; }

		public void Initialize(string key, Sprite iconSprite, string title, string value, string upgrade, bool showPopupButton)
		{
			this.key = key;
			icon.sprite = iconSprite;
			titleLabel.text = title;
			valueLabel.text = value;
			upgradeLabel.text = string.IsNullOrEmpty(upgrade) ? string.Empty : "+" + upgrade;
			upgradeLabel.gameObject.SetActive(!string.IsNullOrEmpty(upgrade));
			popupButton.SetActive(showPopupButton);
		}
	}
}
