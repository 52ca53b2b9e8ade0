using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The battle camera of one side: it looks down on the field from its player's end (player 1's
	/// turned half round) and holds the battle screen played through it.
	/// </summary>
	public class SiegeCameraControl : BaseCameraControl
	{
		public Camera theCamera;
		public GameplayUI gameplayUI;

		public override void AssignPlayerIndex(int playerIndex)
		{
			transform.rotation = Quaternion.Euler(90f, 0f, playerIndex == 1 ? 180f : 0f);
		}

		public void RegisterGameplayUI(GameplayUI gameplayUI)
		{
			this.gameplayUI = gameplayUI;
		}
	}
}
