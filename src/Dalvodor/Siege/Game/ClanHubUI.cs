using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The player's own clan hub. While a friendly battle the player asked for is pending, other
	/// screens that would take the player away refuse to open.
	/// </summary>
	public class ClanHubUI : MonoBehaviour
	{
		public bool waitingForFriendlyBattle;
	}
}
