using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The art of one chest (a prefab per chest and prestige tier). Screens hold one as a
	/// placeholder and swap it through SpriteManager.ReplaceChestUI.
	/// </summary>
	public class ChestUI : MonoBehaviour
	{
		public int chestId;

		public int tier;
	}
}
