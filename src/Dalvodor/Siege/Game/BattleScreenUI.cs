using UnityEngine;
using UnityEngine.SceneManagement;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The main menu's battle page (MainMenuUI.battleScreen); its button's icon is hidden while a
	/// battle is being joined. The battle button opens the rune choice pending a battle, whose own
	/// battle button starts the battle by loading the battle scene.
	/// </summary>
	public class BattleScreenUI : MonoBehaviour
	{
		public GameObject battleButtonIcon;
		public int battleSceneIndex = 1;

		public void OnBattlePress()
		{
			battleButtonIcon.SetActive(false);
			LoadingUI.instance.disablerObject.gameObject.SetActive(true);
			GameMaster.instance.pmc.mainMenu.runeSelectionUI.Show(true, () => SceneManager.LoadSceneAsync(battleSceneIndex, LoadSceneMode.Additive));
		}
	}
}
