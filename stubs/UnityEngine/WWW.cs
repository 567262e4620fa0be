// Stand-in for Unity's WWW: a real download (HttpClient, or the file for file://) on a background task that the frame loop waits for.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction
	{
		static readonly HttpClient http = new HttpClient();
		volatile bool done;
		string err;
		byte[] data = new byte[0];

		public WWW(string url)
		{
			HostLoop.BeginWork();
			Task.Run(async () =>
			{
				try
				{
					if (url.StartsWith("file://")) data = File.ReadAllBytes(url.Substring(7));
					// no run reaches outside this machine: an outside host answers as an unreachable one does
					else if (!new Uri(url).IsLoopback) throw new HttpRequestException("Cannot resolve destination host");
					else
					{
						using var response = await http.GetAsync(url);
						data = await response.Content.ReadAsByteArrayAsync();
						if (!response.IsSuccessStatusCode) err = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
				catch (Exception e) { err = e.Message; }
				done = true;
				HostLoop.EndWork();
			});
		}

		public bool isDone => done;
		public override bool keepWaiting => !done;
		// Null while loading and after a good download.
		public string error => done ? err : null;
		public string text => done ? Encoding.UTF8.GetString(data) : "";

		// A new texture each time, as in Unity; data it cannot read gives Unity's 8x8 stand-in image.
		public Texture2D texture
		{
			get
			{
				var t = new Texture2D(8, 8);
				LoadImageIntoTexture(t);
				return t;
			}
		}

		public void LoadImageIntoTexture(Texture2D tex)
		{
			if (done) tex.LoadImage(data);
		}

		public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
	}
}
