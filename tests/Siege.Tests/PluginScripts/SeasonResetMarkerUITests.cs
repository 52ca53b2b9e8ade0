/*
 * Tests the season reset marker's fade. The label shows the given number with thousands
 * separators, and a 0.5 s fade moves the canvas group's alpha up to 1 and down to 0. A fade
 * started halfway through the other one turns back from the current alpha.
 */
using Dalvodor.Siege.Game;
using UnityEngine;
using Xunit;

namespace Siege.Tests.PluginScripts
{
	public class SeasonResetMarkerUITests
	{
		public SeasonResetMarkerUITests() { EngineLoop.Reset(); }

		[Fact]
		public void FadeInEndsShownAndFadeOutTurnsBackFromWhereItIs() {
			var marker = new GameObject("Marker").AddComponent<SeasonResetMarkerUI>();
			marker.fadeDuration = 0.5f;
			marker.canvG.alpha = 0f;
			marker.Initialize(12345);
			// N0 formats with thousands separators and no decimals.
			Assert.Equal(12345.ToString("N0"), marker.vpLabel.text);

			marker.FadeIn();
			EngineLoop.Run(15);
			// Fifteen frames cover about half of the 0.5 s fade.
			Assert.InRange(marker.canvG.alpha, 0.45f, 0.55f);
			EngineLoop.Run(20);
			Assert.Equal(1f, marker.canvG.alpha);
			Assert.True(marker.isShowing);

			// Half-way out, fading in again starts from there, not from 0.
			marker.FadeOut();
			EngineLoop.Run(15);
			Assert.InRange(marker.canvG.alpha, 0.45f, 0.55f);
			marker.FadeIn();
			EngineLoop.Run(1);
			Assert.InRange(marker.canvG.alpha, 0.45f, 0.6f);
			// Fading out from there reaches 0 within 40 frames and clears isShowing.
			marker.FadeOut();
			EngineLoop.Run(40);
			Assert.Equal(0f, marker.canvG.alpha);
			Assert.False(marker.isShowing);
		}
	}
}
