using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The leaderboard page: the rows of the last board the server sent.
	/// </summary>
	public class LeaderboardUI : MonoBehaviour
	{
		public static LeaderboardUI instance;

		public List<JToken> entries = new List<JToken>();
		public bool showingFriends;

		void Awake()
		{
			instance = this;
		}

		public void GotLeaderboardData(JArray data)
		{
			showingFriends = false;
			entries = new List<JToken>(data);
		}

		public void GotFriendLeaderboardData(JArray data)
		{
			showingFriends = true;
			entries = new List<JToken>(data);
		}
	}
}
