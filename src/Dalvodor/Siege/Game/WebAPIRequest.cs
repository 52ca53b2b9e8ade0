using System;
using System.Collections.Generic;
using BestHTTP;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// One call to the game server outside WebServiceAPI. It builds its request against the same
	/// serverPaths as WebServiceAPI and applies errorBehavior when the call fails.
	/// </summary>
	public class WebAPIRequest
	{
		/// <summary>
		/// How often a timed-out request goes out again under the retrying behaviours.
		/// </summary>
		const int MaxTimeoutRetries = 3;

		protected ServerPaths serverPaths;
		protected HTTPRequest request;
		protected WebRequestErrorHandling errorBehavior = WebRequestErrorHandling.FireAndForget;

		OnRequestFinishedDelegate finishedCallback;
		int timeoutRetries;
		// Got no answer under a restarting behaviour; the restart sends it again.
		protected bool awaitingRestart;
		// What a retry needs to build the same request again.
		Uri requestUri;
		HTTPMethods requestMethod;
		TimeSpan connectTimeout, timeout;
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public WebAPIRequest()
		{
			serverPaths = WebServiceAPI.instance.ServerPaths;
		}

		protected HTTPRequest CreateNewRequest(string url, HTTPMethods method, OnRequestFinishedDelegate callback, double connectTimeoutSeconds = 10d, double timeoutSeconds = 60d)
		{
			finishedCallback = callback;
			requestUri = new Uri(url);
			requestMethod = method;
			connectTimeout = TimeSpan.FromSeconds(connectTimeoutSeconds);
			timeout = TimeSpan.FromSeconds(timeoutSeconds);
			fields.Clear();
			return BuildRequest();
		}

		protected HTTPRequest BuildRequest()
		{
			var newRequest = new HTTPRequest(requestUri, requestMethod, OnRequestFinished);
			newRequest.ConnectTimeout = connectTimeout;
			newRequest.Timeout = timeout;
			foreach (var field in fields)
			{
				newRequest.AddField(field.Key, field.Value);
			}
			return newRequest;
		}

		/// <summary>
		/// Adds a form field, which a POST request carries in its body.
		/// </summary>
		protected void AddPostData(HTTPRequest httpRequest, string field, string value)
		{
			fields.Add(new KeyValuePair<string, string>(field, value));
			httpRequest.AddField(field, value);
		}

		protected virtual void SendRequest()
		{
			ButtonLimiter.DisableServerButtons();
			request.Send();
		}

		void OnRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			bool timedOut = resp == null;
			bool retriesTimeouts = errorBehavior == WebRequestErrorHandling.TimeoutRetry || errorBehavior == WebRequestErrorHandling.TimeoutRetryErrorRestart || errorBehavior == WebRequestErrorHandling.ClanChatRetry;
			if (timedOut)
			{
				NetworkIssueDisplay.instance.ShowIssueDisplay();
				Debug.LogWarning("Request Timed Out!  Web server not responsive: " + req.CurrentUri);
				if (retriesTimeouts && timeoutRetries < MaxTimeoutRetries)
				{
					timeoutRetries++;
					request = BuildRequest();
					request.Send();
					return;
				}
			}

			if (timedOut || !resp.IsSuccess)
			{
				// The restarting behaviours offer the player a restart, as WebServiceAPI does, and
				// hand an answer on all the same. A request that got none waits at the head of the
				// queue for the restart, which sends it again (QueuedWebAPIRequest.RestartQueue).
				if (errorBehavior == WebRequestErrorHandling.ErrorRestart || errorBehavior == WebRequestErrorHandling.TimeoutRetryErrorRestart)
				{
					DravaRio.DravaRioSDK.Instance.ShowNativeAlert(
						I2.Loc.ScriptLocalization.Get("ServerStatus"),
						I2.Loc.ScriptLocalization.Get("DefaultServerUnavailable"),
						I2.Loc.ScriptLocalization.Get("ServerStatusButton"),
						GameMaster.instance.TryARestart);
					if (timedOut)
					{
						awaitingRestart = true;
						return;
					}
				}
			}
			else
			{
				NetworkIssueDisplay.instance.HideIssueDisplay();
				ButtonLimiter.EnableServerButtons();
			}

			finishedCallback(req, resp);
			RequestDone();
		}

		protected virtual void RequestDone()
		{
		}

		#region TRACKING

		public void PurchaseTracking(string itemName, string itemCategory, int itemId, int hcCost, int scCost, int scGain = 0, int quantity = 1)
		{
			WebServiceAPI.instance.PurchaseTracking(itemName, itemCategory, itemId, hcCost, scCost, scGain, quantity);
		}

		/// <summary>
		/// Counts the opened chest towards the chest achievements and reports it, as WebServiceAPI
		/// does for the chests it opens.
		/// </summary>
		public void OpenChestTracking(string source, int chestId, int tier, Dalvodor.Siege.SharedDataDefinitions.ChestReward reward)
		{
			WebServiceAPI.instance.OpenChestTracking(source, new Dalvodor.Siege.SharedDataDefinitions.ChestOpenPayload() { Rarity = (Dalvodor.Siege.SharedDataDefinitions.ChestRarity)chestId, ChestId = chestId, Tier = tier, Reward = reward });
		}

		#endregion

		#region IMAGE CACHE

		/// <summary>
		/// Downloaded images (special offer art) kept on the device, one file per address; a file's
		/// write time is when it was last used.
		/// </summary>
		public static string ImageCacheFolder = System.IO.Path.Combine(Application.persistentDataPath, "ImageCache");
		public static TimeSpan ImageCacheMaxAge = TimeSpan.FromDays(14);
		public static long ImageCacheMaxBytes = 20L * 1024 * 1024;

		static string ImageCachePath(string url)
		{
			using (var sha = System.Security.Cryptography.SHA1.Create())
			{
				byte[] hash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(url));
				return System.IO.Path.Combine(ImageCacheFolder, BitConverter.ToString(hash).Replace("-", "") + ".img");
			}
		}

		static List<System.IO.FileInfo> ImageRecords()
		{
			var records = new List<System.IO.FileInfo>();
			if (System.IO.Directory.Exists(ImageCacheFolder))
			{
				foreach (string file in System.IO.Directory.GetFiles(ImageCacheFolder, "*.img"))
				{
					records.Add(new System.IO.FileInfo(file));
				}
			}
			return records;
		}

		/// <summary>
		/// Drops the images not used for longer than ImageCacheMaxAge.
		/// </summary>
		public static void ClearOldImageRecords()
		{
			foreach (var record in ImageRecords())
			{
				if (DateTime.UtcNow - record.LastWriteTimeUtc > ImageCacheMaxAge)
				{
					record.Delete();
				}
			}
		}

		/// <summary>
		/// Drops the least recently used images until the cache fits in ImageCacheMaxBytes.
		/// </summary>
		public static void ClearOversizedImageRecords()
		{
			var records = ImageRecords();
			records.Sort((a, b) => a.LastWriteTimeUtc.CompareTo(b.LastWriteTimeUtc));
			long total = 0;
			foreach (var record in records)
			{
				total += record.Length;
			}
			for (int i = 0; i < records.Count && total > ImageCacheMaxBytes; i++)
			{
				total -= records[i].Length;
				records[i].Delete();
			}
		}

		/// <summary>
		/// The cached image of the address, or null when there is none or it does not decode.
		/// </summary>
		public static Texture2D LoadImageFromCache(string url)
		{
			string path = ImageCachePath(url);
			if (!System.IO.File.Exists(path))
			{
				return null;
			}
			System.IO.File.SetLastWriteTimeUtc(path, DateTime.UtcNow);
			var texture = new Texture2D(2, 2);
			return texture.LoadImage(System.IO.File.ReadAllBytes(path)) ? texture : null;
		}

		public static void SaveImageToCache(string url, byte[] bytes)
		{
			System.IO.Directory.CreateDirectory(ImageCacheFolder);
			System.IO.File.WriteAllBytes(ImageCachePath(url), bytes);
		}

		#endregion
	}

	/// <summary>
	/// A request that waits for the ones queued before it: the queue sends one at a time, in order,
	/// which the login chain relies on.
	/// </summary>
	public class QueuedWebAPIRequest : WebAPIRequest
	{
		static readonly Queue<QueuedWebAPIRequest> queue = new Queue<QueuedWebAPIRequest>();
		// The requests a restart keeps while the restarted game logs in.
		static readonly Queue<QueuedWebAPIRequest> kept = new Queue<QueuedWebAPIRequest>();

		public QueuedWebAPIRequest() : base()
		{
		}

		protected override void SendRequest()
		{
			queue.Enqueue(this);
			if (queue.Count == 1)
			{
				base.SendRequest();
			}
		}

		protected override void RequestDone()
		{
			if (queue.Count > 0 && queue.Peek() == this)
			{
				queue.Dequeue();
			}
			if (queue.Count > 0)
			{
				queue.Peek().SendQueued();
			}
		}

		void SendQueued()
		{
			base.SendRequest();
		}

		/// <summary>
		/// A restart keeps the queue whose head got no answer, so the login chain's own requests
		/// go first; the ones behind the head keep their place.
		/// </summary>
		public static void RestartQueue()
		{
			if (queue.Count > 0 && queue.Peek().awaitingRestart)
			{
				while (queue.Count > 0)
				{
					kept.Enqueue(queue.Dequeue());
				}
			}
		}

		/// <summary>
		/// The restarted game has its player: the kept requests go again, in order, the head
		/// that got no answer first.
		/// </summary>
		public static void SendKeptRequests()
		{
			while (kept.Count > 0)
			{
				var next = kept.Dequeue();
				next.awaitingRestart = false;
				next.request = next.BuildRequest();
				next.SendRequest();
			}
		}
	}
}
