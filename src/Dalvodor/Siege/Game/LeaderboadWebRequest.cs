using System;
using BestHTTP;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Fetches one leaderboard (players, friends, clans or last season) under a filter. Not queued:
	/// the daily reward popup sends three at once and waits for all of them.
	/// </summary>
	public class LeaderboadWebRequest : WebAPIRequest
	{
		private LeaderboardView view;
		private Action<JArray, LeaderboardView> onReceived;

		public void Send(LeaderboardView view, LeaderboardFilter filter, Player player, Action<JArray, LeaderboardView> onReceived)
		{
			this.view = view;
			this.onReceived = onReceived;
			bool friends = view == LeaderboardView.Friends;
			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "leaderboard/{0}/{1}/{2}", (int)view, (int)filter, GameMaster.instance.pmc.sessionToken),
				friends ? HTTPMethods.Post : HTTPMethods.Get, onRequestFinished, 5d, 20d);
			if (friends)
			{
				// Friend ids travel as one JSON array in the "friends" form field, as in WebServiceAPI.
				AddPostData(request, "friends", JsonConvert.SerializeObject(SocialManager.instance.GetFriendIDs()));
			}
			SendRequest();
		}

		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			// A failed call still answers, with no rows, so a caller waiting for several boards goes on.
			onReceived(resp != null && resp.IsSuccess ? JArray.Parse(resp.DataAsText) : null, view);
		}
	}
}
