// Stand-in for UnityEngine.WWW: the download is handed to System.Net.Http.HttpClient; a
// coroutine yielding it waits until it is done.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient();
		readonly Task<byte[]> download;

		public WWW(string url) {
			this.url = url;
			download = Task.Run(async () => {
				using (var response = await client.GetAsync(url)) {
					if (!response.IsSuccessStatusCode) throw new HttpRequestException((int)response.StatusCode + " " + response.ReasonPhrase);
					return await response.Content.ReadAsByteArrayAsync();
				}
			});
		}

		public string url { get; }
		public bool isDone { get { return download.IsCompleted; } }
		public override bool keepWaiting { get { return !isDone; } }
		public string error { get { return download.IsFaulted ? download.Exception.GetBaseException().Message : null; } }
		public byte[] bytes { get { return download.IsCompletedSuccessfully ? download.Result : new byte[0]; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }

		// A new texture of the downloaded image, or null when the bytes are no PNG or JPEG.
		public Texture2D texture {
			get {
				var tex = new Texture2D(2, 2);
				return tex.LoadImage(bytes) ? tex : null;
			}
		}

		public void Dispose() { }
	}
}
