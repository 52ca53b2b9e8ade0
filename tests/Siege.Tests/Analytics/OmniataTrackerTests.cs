/*
 * Checks game tracking end to end. After GameRun logs in, a purchase sent through WebServiceAPI
 * and direct calls on the OmniataTracker each add a name/properties pair to
 * Omniata.Instance.TrackedEvents. Each test then reads the newest pair to check its event name and
 * its string-valued properties.
 */
using Dalvodor.Siege.Game;
using DravaRio;
using OmniataSDK;
using Siege.Tests.Game;
using Xunit;

namespace Siege.Tests.Analytics
{
	public class OmniataTrackerTests
	{
		[Fact]
		public void TheGamesTrackingReachesOmniataWithTheTrackersOwnProperties()
		{
			using (var run = new GameRun())
			{
				run.Login();
				Assert.True(DravaRioSDK.Instance.Tracker.TrackerStarted);
				// The assertions below expect the fourth and sixth arguments, 10 and 500, to
				// arrive as the strings of hc_spend and sc_gained.
				WebServiceAPI.instance.PurchaseTracking("Pile of Gold", "Gold", 1, 10, 0, 500);

				var sent = Omniata.Instance.TrackedEvents[Omniata.Instance.TrackedEvents.Count - 1];
				Assert.Equal("IGC_item_purchase", sent.Key);
				Assert.Equal("10", sent.Value["hc_spend"]);
				Assert.Equal("500", sent.Value["sc_gained"]);
				Assert.Equal(TPSDKVersion.version, sent.Value["tp_sdk_version"]);
				Assert.True(sent.Value.ContainsKey("total_game_time"));
			}
		}

		[Fact]
		public void AnFtueStepKeepsItsCustomDataAndAConnectIsTrackedBeforeRegistration()
		{
			using (var run = new GameRun())
			{
				run.Login();
				// The cast requires the tracker started by login to be the OmniataTracker.
				var tracker = (OmniataTracker)DravaRioSDK.Instance.Tracker;
				tracker.TrackFtueStep("first_battle", 2, 1, new System.Collections.Generic.Dictionary<string, string>() { { "deck", "1" } });
				var events = Omniata.Instance.TrackedEvents;
				Assert.Equal("1", events[events.Count - 1].Value["deck"]);
				// The stand-in's device registration never completes.
				tracker.TrackConnect(DravaRioSDK.ConnectedNetworks.Facebook, "gems", "1");
				Assert.Equal("connect", events[events.Count - 1].Key);
			}
		}

	}
}
