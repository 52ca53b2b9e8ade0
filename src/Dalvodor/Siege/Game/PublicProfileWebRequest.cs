using System;
using BestHTTP;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Fetches another player's public profile by its public profile id.
	/// </summary>
	public class PublicProfileWebRequest : WebAPIRequest
	{
		private Action<PlayerProfile> onReceived;

		public void Send(string publicProfileId, Action<PlayerProfile> onReceived)
		{
			this.onReceived = onReceived;
			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "playerpublicprofile/{0}", publicProfileId), HTTPMethods.Get, onRequestFinished, 5d, 20d);
			SendRequest();
		}

		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			// No profile (an unknown id or no answer) opens nothing.
			if (resp != null && resp.IsSuccess)
			{
				onReceived(JsonConvert.DeserializeObject<PlayerProfile>(resp.DataAsText));
			}
		}
	}
}
