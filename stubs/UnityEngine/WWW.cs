// Stand-in for UnityEngine.WWW (Unity 4): a real HTTP GET, or POST of a WWWForm, run in the background;
// isDone turns true when the answer (or the failure, in error) is in, and a coroutine may yield on it.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		readonly Task task;
		string body = "", failure;

		public WWW(string url) : this(url, null) { }

		public WWW(string url, WWWForm form)
		{
			task = Fetch(url, form);
		}

		async Task Fetch(string url, WWWForm form)
		{
			try
			{
				HttpResponseMessage answer = form == null
					? await client.GetAsync(url).ConfigureAwait(false)
					: await client.PostAsync(url, new FormUrlEncodedContent(form.fields)).ConfigureAwait(false);
				body = await answer.Content.ReadAsStringAsync().ConfigureAwait(false);
				if (!answer.IsSuccessStatusCode) failure = (int)answer.StatusCode + " " + answer.ReasonPhrase;
			}
			catch (Exception e)
			{
				failure = e.GetBaseException().Message;
			}
		}

		public bool isDone { get { return task.IsCompleted; } }
		public string error { get { return isDone ? failure : null; } }
		public string text { get { return isDone ? body : ""; } }
	}
}
