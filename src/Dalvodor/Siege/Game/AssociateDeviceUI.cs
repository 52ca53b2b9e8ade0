using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Dalvodor.Siege.Game
{
/// <summary>
/// Popup shown when a social ID already belongs to another character: the player keeps either this
/// device's character or the other one.
/// </summary>
public class AssociateDeviceUI : MonoBehaviour {

	public TextMeshProUGUI DescriptionText;
	public Color[] BGColors;

	// singleton pattern
	public static AssociateDeviceUI instance;
	private const int ThisCharacter = 0;
	private const int OtherCharacter = 1;
	private const int ChosenColor = 0;
	private const int NotChosenColor = 1;

	public PopupHandler disabler; // will call show and hide on this object when opening and closing
	public ui.EmojiText[] Name;
	public Image[] TierImage;
	public TextMeshProUGUI[] LevelText;
	public GameObject[] SelectButton;
	public Image[] Arrow;
	public Image[] CharBackground;
	public TextMeshProUGUI ChooseText;
	public GameObject ConfirmButton;

	private string platformString;
	
	private int currentChoice = -1;


	void Awake () {
		instance = this;
		disabler.Hide ();
	}

	public void Show (Dalvodor.Siege.SharedDataDefinitions.AssociateSocialIDPayload payload, string platform) {
		platformString = platform;
		
		Dalvodor.Siege.SharedDataDefinitions.Player player = GameMaster.instance.pmc.player;

		// show player info
		Name [ThisCharacter].text = player.DisplayName;
		TierImage [ThisCharacter].sprite = SpriteManager.instance.tierIcons [player.PlayerProgress.Tier];
		LevelText [ThisCharacter].text = player.DisplayLevel ().ToString ();

		// show other player info
		Name [OtherCharacter].text = payload.OtherPlayerName;
		// The payload tier appears to be 1-based while the local player's tier is used directly as
		// an index.
		TierImage [OtherCharacter].sprite = SpriteManager.instance.tierIcons [payload.OtherPlayerTier - 1];
		LevelText [OtherCharacter].text = payload.OtherPlayerLevel.ToString ();

		// reset selection, neither choice is made until the user clicks a button
		SelectButton [ThisCharacter].SetActive (true);
		SelectButton [OtherCharacter].SetActive (true);

		Arrow [ThisCharacter].gameObject.SetActive (false);
		Arrow [OtherCharacter].gameObject.SetActive (false);

		CharBackground [ThisCharacter].color = BGColors [NotChosenColor];
		CharBackground [OtherCharacter].color = BGColors [NotChosenColor];

		// text and button changeout
		DescriptionText.text = I2.Loc.ScriptLocalization.Get(string.Format("ChooseCharacter{0}", platform));
		ChooseText.gameObject.SetActive (true);
		ConfirmButton.SetActive (false);

		disabler.Show ();
	}



	public void CurrentCharButtonClick () {

		// choose the current character on this device
		currentChoice = ThisCharacter;

		// turn buttons and character chosen status of current character
		SelectButton [ThisCharacter].SetActive (false);
		Arrow [ThisCharacter].gameObject.SetActive (true);

		SelectButton [OtherCharacter].SetActive (true);
		Arrow [OtherCharacter].gameObject.SetActive (false);

		CharBackground [ThisCharacter].color = BGColors [ChosenColor];
		CharBackground [OtherCharacter].color = BGColors [NotChosenColor];
		Arrow [ThisCharacter].color = BGColors [ChosenColor];

		// allow conifirm
		ChooseText.gameObject.SetActive (false);
		ConfirmButton.SetActive (true);
	}


	public void OtherCharButtonClick () {

		// choose the other character associated with this SocialID
		currentChoice = OtherCharacter;

		// turn buttons and character chosen status of the other character
		SelectButton [OtherCharacter].SetActive (false);
		Arrow [OtherCharacter].gameObject.SetActive (true);

		SelectButton [ThisCharacter].SetActive (true);
		Arrow [ThisCharacter].gameObject.SetActive (false);

		CharBackground [ThisCharacter].color = BGColors [NotChosenColor];
		CharBackground [OtherCharacter].color = BGColors [ChosenColor];
		Arrow [OtherCharacter].color = BGColors [ChosenColor];

		// allow conifirm
		ChooseText.gameObject.SetActive (false);
		ConfirmButton.SetActive (true);
	}



	public void ConfirmButtonClick () {

		// With no choice made (-1), no case matches and the popup just closes.
		switch (currentChoice) {
		case ThisCharacter:
			SocialManager.instance.MoveSocialIDToPlayer (platformString);
			break;

		case OtherCharacter:
			SocialManager.instance.AssociateDeviceUsingSocialID (platformString);
			break;
		}

		Close ();
	}



	// default to this device char if the user doesn't make a choice
	public void BackButton () {
		
		// set to this device and confirm
		currentChoice = ThisCharacter;
		ConfirmButtonClick ();

		// ConfirmButtonClick has already closed the popup, so this Hide runs a second time.
		Close ();
	}



	public void Close () {
		disabler.Hide ();
	}
}
}
