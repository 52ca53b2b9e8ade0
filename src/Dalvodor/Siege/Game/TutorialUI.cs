using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Walks the player through the menu tutorials. Each event of the player's active tutorial
	/// completes one of its actions, and the progress is saved on the server.
	/// </summary>
	public class TutorialUI : MonoBehaviour
	{
		public enum TutorialAction
		{
			CardSwapped,
			ChestUnlocking,
			ChestOpened,
			ReceivedTutorialGems,
			ReceiveFirstTutorialChest,
			ReceiveSecondTutorialChest
		}

		public static TutorialUI instance;

		public GameObject clickBlock;

		void Awake()
		{
			instance = this;
		}

		public void TriggerTutorialEvent(Tutorial tutorial, TutorialAction action)
		{
			var player = GameMaster.instance.pmc.player;
			if (player == null || player.currentActiveTutorial != tutorial)
			{
				return;
			}
			WebServiceAPI.instance.SaveTutorialState(tutorial, player.completedTutorialActions + 1);
		}
	}
}
