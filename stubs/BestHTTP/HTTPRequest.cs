// Stand-in for BestHTTP: an HTTPRequest hands the request on to System.Net.Http.HttpClient, is an
// IEnumerator that a coroutine waits on, and calls its callback in the frame loop (from a hidden
// "[BestHTTP]" object) with the HTTPResponse, or with null when no answer came in time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
	public enum HTTPMethods { Get, Post }

	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	public class HTTPResponse
	{
		public int StatusCode { get; internal set; }
		public string Message { get; internal set; }
		internal byte[] Data { get; set; }
		public bool IsSuccess { get { return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304; } }
		public string DataAsText { get { return Data == null ? null : Encoding.UTF8.GetString(Data); } }
	}

	public class HTTPRequest : IEnumerator
	{
		static readonly HttpRequestOptionsKey<TimeSpan> connectTimeoutKey = new HttpRequestOptionsKey<TimeSpan>("ConnectTimeout");
		// One client for all requests; each request brings its own timeouts.
		static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { ConnectCallback = Connect }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		Task sending;
		volatile bool answered;
		bool callbackDone;

		public Uri CurrentUri { get; private set; }
		readonly HTTPMethods MethodType;
		public OnRequestFinishedDelegate Callback { get; set; }
		public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);
		public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
		public HTTPResponse Response { get; private set; }

		public HTTPRequest(Uri uri) : this(uri, HTTPMethods.Get, null) { }
		public HTTPRequest(Uri uri, HTTPMethods method) : this(uri, method, null) { }
		public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback) { }
		public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback) {
			CurrentUri = uri;
			MethodType = method;
			Callback = callback;
		}

		// Fields go out as a urlencoded form body; a GET has no body, so it sends none.
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }

		public HTTPRequest Send() {
			if (sending != null) return this;
			var message = new HttpRequestMessage(MethodType == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, CurrentUri);
			if (MethodType == HTTPMethods.Post) message.Content = new FormUrlEncodedContent(fields);
			message.Options.Set(connectTimeoutKey, ConnectTimeout);
			sending = Exchange(message, Timeout);
			HTTPUpdateDelegator.Track(this);
			return this;
		}

		async Task Exchange(HttpRequestMessage message, TimeSpan timeout) {
			try {
				using (var cancel = new CancellationTokenSource(timeout))
				using (var answer = await client.SendAsync(message, cancel.Token)) {
					Response = new HTTPResponse {
						StatusCode = (int)answer.StatusCode,
						Message = answer.ReasonPhrase,
						Data = await answer.Content.ReadAsByteArrayAsync(cancel.Token)
					};
				}
			} catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException || e is SocketException) {
				Response = null;
			}
			answered = true;
		}

		static async System.Threading.Tasks.ValueTask<System.IO.Stream> Connect(SocketsHttpConnectionContext context, CancellationToken token) {
			TimeSpan connectTimeout;
			context.InitialRequestMessage.Options.TryGetValue(connectTimeoutKey, out connectTimeout);
			var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
			try {
				using (var cancel = CancellationTokenSource.CreateLinkedTokenSource(token)) {
					cancel.CancelAfter(connectTimeout);
					await socket.ConnectAsync(context.DnsEndPoint, cancel.Token);
				}
				return new NetworkStream(socket, true);
			} catch {
				socket.Dispose();
				throw;
			}
		}

		// Called from the frame loop: once the answer is in, the callback runs on the game's thread.
		internal bool Finish() {
			if (!answered) return false;
			if (!callbackDone) {
				callbackDone = true;
				Callback?.Invoke(this, Response);
			}
			return true;
		}

		// A coroutine yielding the request resumes once it is finished and its callback has run.
		public object Current { get { return null; } }
		public bool MoveNext() { return sending == null || !Finish(); }
		public void Reset() { }
	}

	// The hidden object whose Update hands finished requests their callbacks.
	internal class HTTPUpdateDelegator : MonoBehaviour
	{
		static HTTPUpdateDelegator instance;
		readonly List<HTTPRequest> pending = new List<HTTPRequest>();

		internal static void Track(HTTPRequest request) {
			if (instance == null) {
				var holder = new GameObject("[BestHTTP]");
				DontDestroyOnLoad(holder);
				instance = holder.AddComponent<HTTPUpdateDelegator>();
			}
			instance.pending.Add(request);
		}

		void Update() {
			foreach (var request in pending.ToArray())
				if (request.Finish()) pending.Remove(request);
		}
	}
}

namespace BestHTTP.Extensions
{
	// Imported only.
	internal static class Placeholder { }
}

namespace BestHTTP.Cookies
{
	// Imported only.
	internal static class Placeholder { }
}
