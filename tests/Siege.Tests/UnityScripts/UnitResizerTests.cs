/*
 * Drives a resizer through an enlarge, a second enlarge and a shrink at 1/60 s per frame, checking
 * the target's scale midway and after each duration.
 */
using Dalvodor.Siege.Game;
using UnityEngine;
using Xunit;

namespace Siege.Tests.UnityScripts
{
	public class UnitResizerTests
	{
		public UnitResizerTests() { EngineLoop.Reset(); }

		[Fact]
		public void EnlargeReachesGrowFactorOverItsDurationAndShrinkReturns() {
			var resizer = new GameObject("Resizer").AddComponent<UnitResizer>();
			var target = new GameObject("Unit").transform;

			resizer.StartEnlargeVisualizer(target, 1f, 2f);
			EngineLoop.Run(30, 1f / 60f);
			// Thirty frames at 1/60 s is half of the one-second duration, so the scale should be
			// roughly halfway from 1 to 2.
			Assert.InRange(target.localScale.x, 1.4f, 1.6f);
			// The extra frame carries elapsed time past the duration, so the scale should land
			// exactly on the grow factor.
			EngineLoop.Run(31, 1f / 60f);
			Assert.Equal(Vector3.one * 2f, target.localScale);

			// A second enlarge grows from the first-seen scale, not from the enlarged one.
			resizer.StartEnlargeVisualizer(target, 0.5f, 3f);
			EngineLoop.Run(40, 1f / 60f);
			Assert.Equal(Vector3.one * 3f, target.localScale);

			// Shrinking should bring the target back to the scale it had before the first enlarge.
			resizer.ShrinkVisualizer(0.5f);
			EngineLoop.Run(40, 1f / 60f);
			Assert.Equal(Vector3.one, target.localScale);
		}

	}
}
