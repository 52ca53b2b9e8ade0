using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The tier page; a battle reward that changes the tier asks it to animate from the previous one.
	/// </summary>
	public class TierUI : MonoBehaviour
	{
		public static bool DoTierChangeAnimation;
		public static int PreviousTier;
	}
}
