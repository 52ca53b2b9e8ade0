/*
 * Tests the season panel: its title, the days left, the slider that tweens toward the share of the
 * season already gone, and the panel's states for the end day, a late end and no season. The
 * season's end dates are set relative to the client's current UTC date before each call to
 * Initialize.
 */
using Dalvodor.Siege.Game;
using Siege.Tests.Game;
using UnityEngine;
using Xunit;

namespace Siege.Tests.Rewards
{
	public class SeasonStatusUITests
	{
		[Fact]
		public void ShowsTheDaysLeftAndTweensTheSliderToThePartGone()
		{
			using (var run = new GameRun())
			{
				run.Login();
				var season = run.Game.MetaRuleset.SeasonRule;
				var today = run.Game.ClientTimeUTC().Date;
				season.PreviousSeasonEndDate = today.AddDays(-18);
				// The extra 20 hours do not add a day: the panel shows 12 whole days.
				season.ActiveSeasonEndDate = today.AddDays(12).AddHours(20);
				var ui = new GameObject("SeasonStatus").AddComponent<SeasonStatusUI>();

				ui.Initialize();
				Assert.True(ui.gameObject.activeSelf);
				Assert.Equal("Season 1", ui.seasonTitle.text);
				Assert.Equal("12 days", ui.seasonDaysRemaining.text);
				// The slider starts at 0 and moves only when the tween is started.
				Assert.Equal(0f, ui.daysRemainingSlider.value);
				ui.DoSliderTween();
				EngineLoop.Run(60);
				// 18 days gone out of 18 + 12 = 30 whole days gives 0.6.
				Assert.Equal(0.6f, ui.daysRemainingSlider.value, 3);
			}
		}

		[Fact]
		public void EndDayReadsTodayPastEndReadsDelayedAndNoSeasonHidesThePanel()
		{
			using (var run = new GameRun())
			{
				run.Login();
				var season = run.Game.MetaRuleset.SeasonRule;
				var today = run.Game.ClientTimeUTC().Date;
				var ui = new GameObject("SeasonStatus").AddComponent<SeasonStatusUI>();
				ui.daysRemainingColor = Color.white;
				ui.delayedColor = Color.red;
				season.PreviousSeasonEndDate = today.AddDays(-30);

				// An end later today shows "Today" in the normal colour.
				season.ActiveSeasonEndDate = today.AddHours(23);
				ui.Initialize();
				Assert.Equal("Today", ui.seasonDaysRemaining.text);
				Assert.Equal(Color.white, ui.seasonDaysRemaining.color);

				// An end date already past shows "Delayed" in the delayed colour.
				season.ActiveSeasonEndDate = today.AddDays(-2);
				ui.Initialize();
				Assert.Equal("Delayed", ui.seasonDaysRemaining.text);
				Assert.Equal(Color.red, ui.seasonDaysRemaining.color);

				// When the previous and active end dates are equal, there is no season running and
				// the panel hides itself.
				season.PreviousSeasonEndDate = season.ActiveSeasonEndDate;
				ui.Initialize();
				Assert.False(ui.gameObject.activeSelf);
				ui.SnapSliderToEnd();
				Assert.Equal(1f, ui.daysRemainingSlider.value);
			}
		}
	}
}
