using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The root of a kingdom scene: the ground its side of the no man's land blends into, and its
	/// static meshes. Kingdoms are built at the red (player 0) end; the blue side's is turned half
	/// round through the field's centre.
	/// </summary>
	public class KingdomAssetTracker : MonoBehaviour
	{
		public Texture2D groundBlendTexture;
		public Transform staticMeshes;
		public int playerIndex;

		public void Initialize(int playerIndex)
		{
			this.playerIndex = playerIndex;
			transform.rotation = Quaternion.Euler(0f, playerIndex == 1 ? 180f : 0f, 0f);
		}
	}
}
