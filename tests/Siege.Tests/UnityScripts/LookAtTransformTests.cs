/*
 * Moves a target around a looker at the origin and checks after each frame that the looker's
 * forward vector points at it.
 */
using UnityEngine;
using Xunit;

namespace Siege.Tests.UnityScripts
{
	public class LookAtTransformTests
	{
		public LookAtTransformTests() { EngineLoop.Reset(); }

		[Fact]
		public void FacesItsTargetEveryFrame() {
			var looker = new GameObject("Looker").AddComponent<LookAtTransform>();
			var target = new GameObject("Target").transform;
			looker.targetTransform = target;

			target.position = new Vector3(3f, 0f, 4f);
			EngineLoop.Run(1);
			// The target at (3,0,4) is 5 units away, so the normalized direction is (0.6,0,0.8),
			// and a small tolerance absorbs float error.
			Assert.True((looker.transform.forward - new Vector3(0.6f, 0f, 0.8f)).magnitude < 1e-4f);

			target.position = new Vector3(0f, 0f, -5f);
			EngineLoop.Run(1);
			Assert.True((looker.transform.forward - Vector3.back).magnitude < 1e-4f);
		}
	}
}
