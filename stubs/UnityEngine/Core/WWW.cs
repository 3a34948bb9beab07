// Part of the stand-in of the Unity engine: WWW, a real HTTP request.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW
	{
		static readonly HttpClient client = new HttpClient();
		volatile bool done;
		string errorText;
		byte[] data;

		public WWW(string url) : this(url, null, null) { }

		/// <summary>A POST when there is post data, else a GET.</summary>
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
			if (postData != null) request.Content = new ByteArrayContent(postData);
			if (headers != null)
				foreach (KeyValuePair<string, string> h in headers)
					if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
						request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
			Task.Run(async () => {
				try {
					HttpResponseMessage response = await client.SendAsync(request);
					data = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode) errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
				} catch (Exception e) {
					errorText = e.InnerException?.Message ?? e.Message;
					data = new byte[0];
				}
				done = true;
			});
		}

		internal bool isDone { get { return done; } }
		public string error { get { return done ? errorText : null; } }
		public string text { get { return done ? System.Text.Encoding.UTF8.GetString(data) : ""; } }
		/// <summary>
		/// The texture is always a new 2x2 Texture2D here, whatever was downloaded; Unity decodes
		/// the downloaded image into it.
		/// </summary>
		public Texture2D texture { get { return new Texture2D(2, 2); } }
	}
}
