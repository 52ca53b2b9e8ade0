using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The main menu's battle page (MainMenuUI.battleScreen); its button's icon is hidden while a
	/// battle is being joined.
	/// </summary>
	public class BattleScreenUI : MonoBehaviour
	{
		public GameObject battleButtonIcon;
	}
}
