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
				WebServiceAPI.instance.PurchaseTracking("Pile of Gold", "Gold", 1, 10, 0, 500);

				var sent = Omniata.Instance.TrackedEvents[Omniata.Instance.TrackedEvents.Count - 1];
				Assert.Equal("IGC_item_purchase", sent.Key);
				Assert.Equal("10", sent.Value["hc_spend"]);
				Assert.Equal("500", sent.Value["sc_gained"]);
				Assert.Equal(TPSDKVersion.version, sent.Value["tp_sdk_version"]);
				Assert.True(sent.Value.ContainsKey("total_game_time"));
			}
		}

	}
}
