/*
 * Checks the local notifications built from a player's timers. Losing application focus schedules
 * them through NativeUtils and regaining focus clears the schedule; SchedulePlayerNotifications
 * can also be called directly. Each timer becomes one notification whose delay is the seconds from
 * the client's UTC clock to the timer's target, so the asserts allow a five-second range for time
 * passing during the run.
 */
using System;
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using DravaRio.Notifications;
using Siege.Tests.Game;
using UnityEngine;
using Xunit;

namespace Siege.Tests.Social
{
	public class NotificationManagerTests
	{
		[Fact]
		public void LeavingTheAppSchedulesThePlayersTimersAndComingBackCancelsThem()
		{
			using (var run = new GameRun())
			{
				run.Login();
				var player = run.Pmc.player;
				var now = run.Game.ClientTimeUTC();
				// Only slot 1 holds a chest; its rarity 2 shows as Silver in the text, and it
				// unlocks ten minutes from now, giving about 600 seconds.
				player.PlayerProgress.CurrentChests = new[] { null, new ChestSlot() { Rarity = 2, IsUnlocking = true, OpenTargetTime = now.AddMinutes(10) }, null, null };
				// With no champion chest held and the next one an hour away, the expected delay is
				// about 3600 seconds.
				player.ChampionChestCount = 0;
				player.NextChampionChest = now.AddHours(1);
				player.ClanName = "Wolves";
				player.NextDonationRequestTime = now.AddHours(2);
				// The rune was used ten minutes ago and is expected back in 1200 seconds, which
				// means a 30-minute wait in all.
				player.Season.Runes.Add(new RuneStat() { RuneId = 2, LastUsed = now.AddMinutes(-10) });

				EngineLoop.SetApplicationFocus(false);
				var texts = NativeUtils.ScheduledNotifications.ToDictionary(n => n.text, n => n.seconds);
				Assert.Equal(4, texts.Count);
				Assert.InRange(texts["Silver Chest unlocked!"], 595, 600);
				Assert.InRange(texts["Your champion chest is ready!"], 3595, 3600);
				Assert.InRange(texts["You can request cards from your clan again."], 7195, 7200);
				Assert.InRange(texts["Empower Warriors is ready to use again!"], 1195, 1200);
				Assert.Equal("notification_icon", NativeUtils.iconResource);

				EngineLoop.SetApplicationFocus(true);
				Assert.Empty(NativeUtils.ScheduledNotifications);
			}
		}

		[Fact]
		public void EmptySlotsAreSkippedAndALockedChestWithNoneUnlockingGetsAReminder()
		{
			using (var run = new GameRun())
			{
				run.Login();
				var player = run.Pmc.player;
				// The only chest is locked with no slot unlocking, so the single notification is
				// the 30-second reminder, and a held champion chest adds nothing.
				player.PlayerProgress.CurrentChests = new[] { null, new ChestSlot() { Rarity = 3 }, null, null };
				player.ChampionChestCount = 1;

				NotificationManager.instance.SchedulePlayerNotifications(player);
				var reminder = Assert.Single(NativeUtils.ScheduledNotifications);
				Assert.Equal("You have a chest waiting to be unlocked.", reminder.text);
				Assert.Equal(30, reminder.seconds);
			}
		}
	}
}
