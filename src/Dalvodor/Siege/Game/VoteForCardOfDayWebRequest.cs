using System;
using BestHTTP;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Casts the player's vote for tomorrow's card of the day; cardIndex is the card's place in the
	/// server's list of options. The server answers with the card of the day (CardOfTheDayPayload),
	/// which nothing here reads, and counts one vote a day per player.
	/// </summary>
	public class VoteForCardOfDayWebRequest : QueuedWebAPIRequest
	{
		private Action onVoted;

		public void Send(int cardIndex, Action onVoted)
		{
			this.onVoted = onVoted;
			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/votecardofday/{1}", GameMaster.instance.pmc.sessionToken, cardIndex), HTTPMethods.Get, onRequestFinished, 5d, 20d);
			SendRequest();
		}

		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			// Without an answer the vote is not taken as cast, so the caller may ask again.
			if (resp == null || !resp.IsSuccess)
			{
				return;
			}
			onVoted();
		}
	}
}
