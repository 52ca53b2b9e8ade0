using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The ground between the two kingdoms, blended at each end into that kingdom's ground.
	/// </summary>
	public class NoMansLandVisualizer : MonoBehaviour
	{
		public static NoMansLandVisualizer instance;

		public Texture redSideBlend { get; private set; }
		public Texture blueSideBlend { get; private set; }

		void Awake()
		{
			instance = this;
		}

		public void SetRedSideBlend(Texture texture)
		{
			redSideBlend = texture;
		}

		public void SetBlueSideBlend(Texture texture)
		{
			blueSideBlend = texture;
		}
	}
}
