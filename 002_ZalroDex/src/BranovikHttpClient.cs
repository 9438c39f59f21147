/*
 * Holds one HttpClient whose default headers carry the User-Agent and, after sign-in, the bearer
 * token. Each public verb wraps its arguments in a BranoVikRequest and passes a launcher lambda to
 * makeRequestsAsync. That method checks the network, refreshes the token through ReLogin once the
 * last sign-in is older than MAX_HTTP_TIMESPAN seconds, retries on WebException, and returns a
 * deserialized T or throws a BranoVikHttpError. ReLogin reuses the login, password and sign-in
 * time that OAuth2Async stores, so OAuth2Async has to run first. The static Url overloads build
 * each address from BASE_URL and API_PATH, with escaped id segments and a BranoVikQueryStr query.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO;
using Xamarin.Forms;
using System.Linq.Expressions;
using ZalroDex;
using System.Net;

namespace ZalroDex 
{
	/// <summary>
	/// Branovik request.
	/// </summary>
	class BranoVikRequest
	{
		public Uri Url { get; set; }
		public HttpContent Post { get; set; }

		/// <summary>
		/// A null post means a request with no body; otherwise post is serialized to UTF-8 JSON,
		/// and the content type is then parsed again as bare application/json, replacing the
		/// charset-bearing value that StringContent sets.
		/// </summary>
		public BranoVikRequest(UriBuilder Uri, object post = null)
		{
			this.Url = Uri.Uri;
			if (post != null)
			{
				this.Post = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(post), Encoding.UTF8, "application/json");
				this.Post.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
			}
			else
			{
				this.Post = null;
			}
		}
	}

	/// <summary>
	/// Branovik http error.
	/// </summary>
	class BranoVikHttpError : Exception
	{
		/// <summary>
		/// Error is null when the error body could not be read as a BranoVikError; Content always keeps
		/// the raw body so callers can parse it themselves.
		/// </summary>
		public BranoVikError Error { get; set; }
		public HttpStatusCode Status { get; set; }

		public string Content { get; set; }
	}

	/// <summary>
	/// Thrown for no network, timeouts, request failures and token responses that cannot be used,
	/// so the type alone does not tell these cases apart.
	/// </summary>
	class BranoVikErrorNoNetwork : Exception
	{

	}

	/// <summary>
	/// ToString escapes each key and value and ends every pair with "&amp;", so {"a b":"c"} gives
	/// "a%20b=c&amp;", an empty dictionary gives "", and a null value makes EscapeDataString throw.
	/// </summary>
	class BranoVikQueryStr : Dictionary<String, String>
	{
		public override string ToString()
		{
			string s = "";
			foreach (KeyValuePair<String, String> e in this)
			{
				s += Uri.EscapeDataString(e.Key) + "=" + Uri.EscapeDataString(e.Value) + "&";
			}
			return s;
		}
	}

	class BranovikHttpClient
	{
		/// <summary>
		/// In seconds; 1800 seconds is a 30-minute window after sign-in before ReLogin signs in
		/// again.
		/// </summary>
		private static readonly int MAX_HTTP_TIMESPAN = 1800;

		private OAuth2Token oauth2token;
		private HttpClient client;

		/// <summary>
		/// login and password are kept in memory only so that ReLogin can request a new token.
		/// </summary>
		private string login;
		private string password;

		private DateTime lastSignInTime;
		/// <summary>
		/// The ZALRODEX_API_URL environment variable, when set, overrides the default base address.
		/// </summary>
		private static readonly string BASE_URL = System.Environment.GetEnvironmentVariable("ZALRODEX_API_URL") ?? "https://files.example";
		private static readonly string BASE_URL_HOST = "files.example";
		private static readonly string BASE_URL_SCHEME = "https";
		private static readonly string API_PATH = "/api/1.0";
		/// <summary>
		/// Built once when the type is first used, from the device service's app version, the
		/// runtime platform in lower case and the device idiom.
		/// </summary>
		public static readonly string USER_AGENT = "apps "
												   + DependencyService.Get<IDevice>().CurrentAppVersion()
												   + "/"
												   + Device.RuntimePlatform.ToString().ToLower()
												   + Device.Idiom.ToString();

		public BranovikHttpClient()
		{
			this.client = new HttpClient();
			this.client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", USER_AGENT);
		}

		/// <summary>
		/// Removing the header before adding it keeps Authorization to one value; a null token only
		/// removes it.
		/// </summary>
		public void SetOAuth2Token(OAuth2Token token)
		{
			this.oauth2token = token;

			this.client.DefaultRequestHeaders.Remove("Authorization");
			if (this.oauth2token != null)
			{
				this.client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Bearer " + this.oauth2token.access_token);
			}
		}

		public OAuth2Token GetOAuth2Token()
		{
			return this.oauth2token;
		}

		/// <summary>
		/// Basic branovik request method, call each time we need an http Branovik call
		/// </summary>
		/// <param name="request">Request created (with GET | POST)</param>
		/// <typeparam name="T">Type of result (user, nodeEntry...)</typeparam>
		private async Task<T> makeRequestsAsync<T>(BranoVikRequest request, Func<BranoVikRequest, Task<HttpResponseMessage>> requestLauncher, 
			                                       uint retry = 3)
		{
			// A missing network fails at once, before any re-login or request.
			if(!new NetworkStatus().IsNetworkAvailable()){
				throw new BranoVikErrorNoNetwork();
			}

			// The network is checked again only when ReLogin ran a sign-in attempt, which can take
			// time.
			if(await this.ReLogin() && !new NetworkStatus().IsNetworkAvailable()){
				throw new BranoVikErrorNoNetwork();
			}

			HttpResponseMessage response = null;

			try
			{
				// The same request object is passed on every retry, so its URL and body content
				// are reused.
				response = await requestLauncher(request);
			}catch(WebException)
			{
				// Only WebException is retried: with retry = 3 there are up to 4 attempts, each
				// retry after a 1 s pause; the other failures map at once to BranoVikErrorNoNetwork.
				if (retry > 0)
				{
					await Task.Delay(1000);
					return await this.makeRequestsAsync<T>(request, requestLauncher, retry - 1); 
				}
				throw new BranoVikErrorNoNetwork();
			}catch(TaskCanceledException)
			{
				throw new BranoVikErrorNoNetwork();
			}catch(HttpRequestException)
			{
				throw new BranoVikErrorNoNetwork();
			}

			// The body is read for both outcomes: success parses it as T, and failure keeps it in
			// the error.
			string content = await response.Content.ReadAsStringAsync();

			if (response.IsSuccessStatusCode)
			{
				return JsonConvert.DeserializeObject<T>(content);
			}
			else
			{
				// The inner try sorts out the two failure cases: if the body parses, the
				// BranoVikHttpError is rethrown as is; if it does not, a new one is thrown with Error
				// null and the same status and content.
				try
				{
					throw new BranoVikHttpError()
					{
						Error = JsonConvert.DeserializeObject<BranoVikError>(content),
						Status = response != null ? response.StatusCode : HttpStatusCode.InternalServerError,
						Content = content
					};
				} catch (BranoVikHttpError)
				{
					throw;
				} catch (Exception)
				{
					throw new BranoVikHttpError()
					{
						Error = null,
						Status = response != null ? response.StatusCode : HttpStatusCode.InternalServerError,
						Content = content
					};
				}
			}
		}

		public async Task<T> GetAsync<T>(UriBuilder Uri)
		{
			// The lambda reads the URL from the request it receives, so a recursive retry replays
			// the same request.
			return await this.makeRequestsAsync<T>(new BranoVikRequest(Uri), async (r) => await this.client.GetAsync(r.Url)); 
		}

		public async Task<T> PostAsync<T>(UriBuilder Uri, Object content)
		{
			return await this.makeRequestsAsync<T>(new BranoVikRequest(Uri, content), async (r) => await this.client.PostAsync(r.Url, r.Post)); 
		}

		public async Task<T> PutAsync<T>(UriBuilder Uri, Object content)
		{
			return await this.makeRequestsAsync<T>(new BranoVikRequest(Uri, content), async (r) => await this.client.PutAsync(r.Url, r.Post)); 
		}

		public async Task<T> DeleteAsync<T>(UriBuilder Uri)
		{
			return await this.makeRequestsAsync<T>(new BranoVikRequest(Uri), async (r) => await this.client.DeleteAsync(r.Url)); 
		}


		/// <summary>
		/// Sets the path first and then the query, so the longer overloads can append escaped
		/// segments to the path without touching the query; for example Url("users", "7", "users",
		/// "9", q) gives /api/1.0/users/7/users/9 with q as the query.
		/// </summary>
		public static UriBuilder Url(String api, BranoVikQueryStr query = null) 
		{
			var builder = new UriBuilder(BASE_URL);

			builder.Path = API_PATH + "/" + api;
			if (query != null)
			{
				builder.Query = query.ToString();
			}
			return builder;
		}

		public static UriBuilder Url(String resource, String resourceId, BranoVikQueryStr query = null)
		{
			UriBuilder builder = Url(resource, query);
			// Escaping keeps an id a single segment; for example "a/b" becomes a%2Fb.
			builder.Path += "/" + Uri.EscapeDataString(resourceId);
			return builder;
		}

		public static UriBuilder Url(String resource, String resourceId, String subResource, BranoVikQueryStr query = null) 
		{
			UriBuilder builder = Url(resource, resourceId, query);
			builder.Path += "/" + Uri.EscapeDataString(subResource);
			return builder;
		}

		public static UriBuilder Url(String resource, String resourceId, String subResource, String subResourceId, BranoVikQueryStr query = null) 
		{
			UriBuilder builder = Url(resource, resourceId, subResource, query);
			builder.Path += "/" + Uri.EscapeDataString(subResourceId);

			return builder;
		}

		/// <summary>
		/// Returns false while still inside the window and true after any sign-in attempt, whether
		/// it succeeded or not; a failed attempt is swallowed and the old token stays installed.
		/// </summary>
		private async Task<bool> ReLogin()
		{
			// The window starts at the last sign-in, not at the last request, because
			// lastSignInTime is only set by OAuth2Async and by a successful re-login.
			if (this.lastSignInTime.AddSeconds(MAX_HTTP_TIMESPAN).CompareTo(DateTime.Now) > 0)
			{
				return false;
			}
			try
			{
				String content;
				OAuth2Token token;

				content = await this.OAuth2Async(this.login, this.password);
				token = JsonConvert.DeserializeObject<OAuth2Token>(content);

				if (token != null && !String.IsNullOrEmpty(token.access_token))
				{
					this.SetOAuth2Token(token);
					this.lastSignInTime = DateTime.Now;
				}
			}catch(Exception)
			{

			}
			return true;
		}

		private string GetOAuth2SecurityString()
		{
			// Reads the ZALRODEX_CLIENT_CREDENTIALS environment variable as Base64 and returns its
			// UTF-8 text for the Basic header.
			var buffer = Convert.FromBase64String(System.Environment.GetEnvironmentVariable("ZALRODEX_CLIENT_CREDENTIALS") ?? "PLACEHOLDERCLIENTCREDENTIALS");
			return Encoding.UTF8.GetString(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Stores the credentials and the sign-in time before sending, so even a failed attempt
		/// resets ReLogin's window.
		/// </summary>
		public async Task<String> OAuth2Async(String login, String password, uint retry = 3)
		{
			if(!new NetworkStatus().IsNetworkAvailable()){
				throw new BranoVikErrorNoNetwork();
			}

			this.login = login;
			this.password = password;
			this.lastSignInTime = DateTime.Now;

			// The form body is built with BranoVikQueryStr, so every field is escaped and joined
			// with "&".
			String formContent = new BranoVikQueryStr()
			{
				{"grant_type", "password"},
				{"username", login},
				{"password", password},
				{"scope", "basic basic:write network network:write groups groups:write files files:write reserved reserved:write"}
			}.ToString();

			HttpContent iContent = new StringContent(formContent);
			// The string length matches the byte count only because every key and value is escaped
			// to ASCII by BranoVikQueryStr.
			iContent.Headers.ContentLength = formContent.Length;
			iContent.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/x-www-form-urlencoded");

			// Uses a separate client with Basic authorization, disposed after the call, so the
			// shared client's bearer header never reaches the token endpoint.
			using(HttpClient authClient = new HttpClient())
			{
				authClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization","Basic " + GetOAuth2SecurityString());
				authClient.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", USER_AGENT);
				HttpResponseMessage response = null;

				try 
				{
					response = await authClient.PostAsync(new Uri(BASE_URL + "/oauth/token"), iContent);
					// The body is returned raw whatever the status code, and the caller decides
					// whether it holds a token.
					return await response.Content.ReadAsStringAsync();
				}catch(WebException)
				{
					// Retries WebException the same way makeRequestsAsync does: up to 3 more
					// attempts, each after a 1 s pause.
					if (retry > 0)
					{
						await Task.Delay(1000);
						return await this.OAuth2Async(login, password, retry - 1);
					}
					throw new BranoVikErrorNoNetwork();
				}catch(TaskCanceledException)
				{
					throw new BranoVikErrorNoNetwork();
				}
			}
		}
	}
}
