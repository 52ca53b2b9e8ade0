using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The replay's controls over the battle screen, shown while a replay plays: watch from the
	/// other player's side, or leave.
	/// </summary>
	public class ReplayControlUI : MonoBehaviour
	{
		public static ReplayControlUI instance;

		public GameObject controls;

		void Awake()
		{
			instance = this;
			controls.SetActive(false);
		}

		public void ActivateReplayControls()
		{
			controls.SetActive(true);
		}

		public void DisableReplayControls()
		{
			controls.SetActive(false);
		}

		public void SwitchViewpointButtonClick()
		{
			((ReplayGameCoordinator)GameCoordinator.instance).ChangeViewpointPlayer();
		}

		public void LeaveButtonClick()
		{
			GameCoordinator.instance.LeaveBattle();
		}
	}
}
