using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// A battle camera, told which player's side it looks from.
	/// </summary>
	public class BaseCameraControl : MonoBehaviour
	{
		public virtual void AssignPlayerIndex(int playerIndex)
		{
		}
	}
}
