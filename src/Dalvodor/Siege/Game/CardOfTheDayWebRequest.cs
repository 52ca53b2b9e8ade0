using BestHTTP;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Fetches the card of the day at the start of a session: GameMaster keeps today's card for the
	/// card views to mark, and the menu's vote opens on the three cards offered for tomorrow (it
	/// hides again at once when the player has voted today).
	/// </summary>
	public class CardOfTheDayWebRequest : QueuedWebAPIRequest
	{
		public void Send()
		{
			request = CreateNewRequest(serverPaths.APIUrl + "cardoftheday", HTTPMethods.Get, onRequestFinished, 5d, 20d);
			SendRequest();
		}

		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			// Without an answer the session goes on without a card of the day.
			if (resp == null || !resp.IsSuccess)
			{
				return;
			}
			CardOfTheDayPayload payload = JsonConvert.DeserializeObject<CardOfTheDayPayload>(resp.DataAsText);
			GameMaster.instance.CardOfTheDay = payload.CardOfTheDay;
			CardOfDayVotingUI voting = UnityEngine.Object.FindObjectOfType<CardOfDayVotingUI>();
			if (voting != null)
			{
				voting.ShowVotingUI(payload.CardsToVoteForTomorrow);
			}
		}
	}
}
