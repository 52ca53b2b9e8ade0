using System.Collections.Generic;

namespace DravaRio
{
    /// <summary>
    /// An analytics back end behind the DravaRio SDK: launched with the player's id, it is handed
    /// the game's tracking calls.
    /// </summary>
    public interface IAnalyticsTracker
    {
        bool TrackerInitialized { get; }

        bool TrackerStarted { get; }

        void AppDidLaunch(string userId);

        void TrackCustomEvent(string eventName, Dictionary<string, string> customData);
    }
}
