using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The main menu's popup with what the last battle brought the player. The battle screen
	/// fills it at the battle's end; it is seen when the menu shows again.
	/// </summary>
	public class VictoryRewardUI : MonoBehaviour
	{
		public TextMeshProUGUI destructionPointsText;
		public TextMeshProUGUI victoryPointsText;

		Player player;

		public void Initialize(Player player)
		{
			this.player = player;
			gameObject.SetActive(false);
		}

		public void ShowRewards(PlayerBattleRewardPayload rewardPayload)
		{
			if (rewardPayload.Player != null) {
				player = rewardPayload.Player;
			}
			destructionPointsText.text = rewardPayload.DestructionPoints.ToString();
			victoryPointsText.text = player.PlayerProgress.VictoryPoints.ToString();
			gameObject.SetActive(true);
		}
	}
}
