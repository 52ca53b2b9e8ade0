/*
 * Sends a GET request to the API's claninfo path for one clan id. On a successful response it
 * deserializes the JSON body into a ClanInfoPayload and hands it to the caller's callback.
 */
using System;
using BestHTTP;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Fetches a clan's public information (its members) by clan id.
	/// </summary>
	public class ClanInfoWebRequest : WebAPIRequest
	{
		private Action<ClanInfoPayload> onReceived;

		public void Send(string clanId, Action<ClanInfoPayload> onReceived, WebRequestErrorHandling errorHandling)
		{
			this.onReceived = onReceived;
			errorBehavior = errorHandling;
			// The callback and error handling are stored before the request is created and sent.
			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "claninfo/{0}", clanId), HTTPMethods.Get, onRequestFinished, 5d, 20d);
			SendRequest();
		}

		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			// A missing or failed response never reaches the callback.
			if (resp != null && resp.IsSuccess)
			{
				onReceived(JsonConvert.DeserializeObject<ClanInfoPayload>(resp.DataAsText));
			}
		}
	}
}
