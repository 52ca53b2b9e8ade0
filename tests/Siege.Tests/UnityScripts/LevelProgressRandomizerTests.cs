/*
 * Repeatedly creates the randomizer, runs one frame, and parses its level and progress texts to
 * check that they agree with a tier table and with the slider.
 */
using UnityEngine;
using Xunit;

namespace Siege.Tests.UnityScripts
{
	public class LevelProgressRandomizerTests
	{
		public LevelProgressRandomizerTests() { EngineLoop.Reset(); }

		[Fact]
		public void StartFillsLevelAndProgressWithinTheDrawnTier() {
			// Expected max distance per level, indexed from level 1, so level 3 expects 50.
			int[] tierMaxDist = { 20, 30, 50, 100, 300, 500, 1000, 3000, 5000, 10000 };
			for (int run = 0; run < 30; run++) {
				var randomizer = new GameObject("Level").AddComponent<TEMP_LevelProgressRandomizer>();
				EngineLoop.Run(1);

				int level = int.Parse(randomizer.levelText.text);
				Assert.InRange(level, 1, 10);
				// Thousands separators are stripped before splitting, so "1,200 / 3,000" parses as
				// 1200 and 3000.
				var parts = randomizer.levelProgressText.text.Replace(",", "").Split(" / ");
				int count = int.Parse(parts[0]), maxDist = int.Parse(parts[1]);
				Assert.Equal(tierMaxDist[level - 1], maxDist);
				Assert.InRange(count, 0, maxDist);
				// The slider should hold count divided by max, so 15 of 30 gives 0.5, compared to
				// five decimal places.
				Assert.Equal((float)count / maxDist, randomizer.progresSlider.value, 5);
			}
		}
	}
}
