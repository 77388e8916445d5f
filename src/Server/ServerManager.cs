/*
 * Sends typed endpoint requests to the game server as signed POST bodies and routes each reply to
 * a success or failure callback. CallAsync starts a coroutine that builds an HttpClient through
 * CreateClient, which packs the serialized request into "data" plus an MD5 "secure" field made
 * from the request's sugar, then polls every frame until the client finishes or times out. Replies
 * are verified with the same sugar-based hash before being deserialized, populated through
 * DependencyManager, processed, and passed through the request's pre-callback hooks. Static
 * helpers also build cache-busting URLs and run blocking HttpWebRequest downloads under a custom
 * certificate validation callback, and the server configuration is read lazily from two Base64
 * text assets.
 */
using MelleVel.Server.Serializable;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Zenject;

using MelleVel.Server.Endpoints.Base;
using MelleVel.Dependency;
using MelleVel.Persisting;
using MelleVel.Crypto;
using MelleVel.Assets;
using MelleVel.Http;
using MelleVel.Server.Endpoints.Base.Client;
using MelleVel.Persisting.Base;
using MelleVel.GameTime;
using System.Net;
using System.Linq;
using System.Text;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using MelleVel.Utils;

namespace MelleVel.Server
{
	public class ServerManager : BasePersistingSubManager
	{
		public override int EventExecutionOrder
		{
			get
			{
				return 4;
			}
		}

		ServerConfiguration mServerConfiguration;
		/// <summary>
		/// Loads on first read and caches the result, so the assets are decoded once per manager;
		/// if loading throws, the field stays null and the next read tries again.
		/// </summary>
		public ServerConfiguration ServerConfiguration
		{
			get{
				if(mServerConfiguration == null)
				{
					LoadServerConfiguration();
				}
				return mServerConfiguration;
			}
		}

		protected DiContainer DiContainer;
		protected AnalyticsManager AnalyticsManager;
		protected DependencyManager DependencyManager;

		/// <summary>
		/// Zenject calls this on injection; Create, CallInternalAsync and the callbacks rely on
		/// these three fields, so the manager must be resolved through the container before use.
		/// </summary>
		[Inject]
		public void Construct(DiContainer diContainer, AnalyticsManager analyticsManager, DependencyManager dependencyManager)
		{
			this.DiContainer = diContainer;
			this.AnalyticsManager = analyticsManager;
			this.DependencyManager = dependencyManager;
		}

		/// <summary>
		/// Coroutine body: while the client runs it yields once per frame; a timeout reports
		/// failure and analytics and then stops, so neither the success branch nor the normal
		/// failure branch runs for that request.
		/// </summary>
		protected IEnumerator CallInternalAsync<TRequest, TResponse>(TRequest Request, ResponseCompleteCallBack<TRequest, TResponse> SuccessCallBack, ResponseFailedCallBack FailedCallBack)
			where TRequest : BaseClientEndpointRequest<TRequest, TResponse>
			where TResponse : BaseClientEndpointResponse<TRequest, TResponse>
		{
			Dictionary<string, string> RequestData;
			Dictionary<string, string> RequestHeaders;

			var Client = CreateClient<TRequest, TResponse>(Request, out RequestData, out RequestHeaders);

			while (!Client.isDone)
			{
				// Timeout is checked before yielding, so a timed-out client is reported on the
				// first frame it is seen, even if isDone never becomes true.
				if(Client.isTimeout)
				{
					CallBackFailed<TRequest, TResponse>(Request, FailedCallBack, Client, DependencyManager);

					AnalyticsManager.OnServerRequestTimedOut<TRequest, TResponse>(Request, Client);

					yield break;
				}

				// The yielded value is ignored by Unity; it only suspends the coroutine until the
				// next frame.
				yield return true;
			}

			if (Client.isSuccess)
			{
				CallBackSuccess(Request, SuccessCallBack, FailedCallBack, Client, DependencyManager);
			}
			else
			{
				CallBackFailed<TRequest, TResponse>(Request, FailedCallBack, Client, DependencyManager);

				AnalyticsManager.OnServerRequestFailed<TRequest, TResponse>(Request, Client);
			}
		}

		/// <summary>
		/// Returns at once; the callbacks fire on later frames from the coroutine, which belongs to
		/// this component and ends with it.
		/// </summary>
		public void CallAsync<TRequest, TResponse>(TRequest Request, ResponseCompleteCallBack<TRequest, TResponse> SuccessCallBack, ResponseFailedCallBack FailedCallBack)
			where TRequest : BaseClientEndpointRequest<TRequest, TResponse>
			where TResponse : BaseClientEndpointResponse<TRequest, TResponse>
		{
			StartCoroutine(CallInternalAsync<TRequest, TResponse>(Request, SuccessCallBack, FailedCallBack));
		}

		/// <summary>
		/// The URL gets "?" and the current Unix time appended so every call is unique and is not
		/// served from a cache, e.g. GetRequestUrl() + "?" + seconds since the epoch.
		/// </summary>
		public static HttpClient CreateClient<TRequest,TResponse>(TRequest Request, out Dictionary<string, string> OutData, out Dictionary<string, string> OutHeaders)
			where TRequest: BaseEndpointRequest<TRequest, TResponse>
			where TResponse : BaseEndpointResponse<TRequest, TResponse>
		{
			var RequestData = CompileData<TRequest, TResponse>(Request);
			var RequestHeaders = CompileHeaders();

			var Client = new HttpClient(Request.GetRequestUrl() + "?" +TimeManagerExtensions.Unix(DateTime.UtcNow), HttpMethod.POST, RequestData, RequestHeaders, 15f);

			OutData = RequestData;
			OutHeaders = RequestHeaders;

			return Client;
		}

		/// <summary>
		/// The body has exactly two fields: "data" holds the request JSON and "secure" holds MD5 of
		/// GetSugar() followed by that JSON, e.g. sugar "s" and JSON "{}" hash the string "s{}".
		/// </summary>
		public static Dictionary<string, string> CompileData<TRequest, TResponse>(TRequest Request)
			where TRequest : BaseEndpointRequest<TRequest, TResponse>
			where TResponse : BaseEndpointResponse<TRequest, TResponse>
		{
			var RequestData = new Dictionary<string, string>();

			var RequestJson = Request.SerializeData();

			RequestData.Add("data", RequestJson);
			RequestData.Add("secure", HashCalculator.MD5(Request.GetSugar() + RequestJson));

			return RequestData;
		}

		/// <summary>
		/// A new dictionary is built on each call, so a caller can change its copy without
		/// affecting later requests.
		/// </summary>
		public static Dictionary<string, string> CompileHeaders()
		{
			var Headers = new Dictionary<string, string>()
			{
				{ "Content-Type", "text/plain" },
				{ "Accept", "*/*"},
				{ "accept-encoding", "gzip, deflate"}
			};

			return Headers;
		}

		/// <summary>
		/// Handles a completed HTTP call: the body must be a JSON object with both "data" and
		/// "secure", and the hash must match, before the response is built; otherwise the request's
		/// failure hook and callback get a ServerError instead.
		/// </summary>
		public static void CallBackSuccess<TRequest, TResponse>(TRequest Request, ResponseCompleteCallBack<TRequest, TResponse> SuccessCallBack, ResponseFailedCallBack FailedCallBack, HttpClient HttpClient, DependencyManager DependencyManager=null)
			where TRequest : BaseEndpointRequest<TRequest, TResponse>
			where TResponse : BaseEndpointResponse<TRequest, TResponse>
		{
			TResponse Response = null;
			string Message = string.Empty;

			var ContentObject = ObjectUtil.Deserialize<Dictionary<string, object>>(HttpClient.Content, new Dictionary<string, object>());

			var HasDataAndSecure = ContentObject.ContainsKey("data") && ContentObject.ContainsKey("secure");

			if (HasDataAndSecure)
			{
				var data = ContentObject["data"].ToString();
				var secure = ContentObject["secure"].ToString();

				var SecureContent = data;
				// Only the first 1024 characters of "data" go into the hash, e.g. a 3000-character
				// payload is checked on characters 0 to 1023, so later characters are not covered
				// by the check.
				if(SecureContent.Length > 1024)
				{
					SecureContent = SecureContent.Substring(0, 1024);
				}

				var compare = HashCalculator.MD5(Request.GetSugar() + SecureContent);

				// Plain ordinal string comparison, so the received hash must match
				// HashCalculator's output exactly, including letter case.
				if (secure == compare)
				{
					// Any deserialization exception is swallowed; Response stays null and control
					// falls into the failure branch below with an empty Message.
					try
					{
						if(DependencyManager != null)
						{
							Response = DependencyManager.Deserialize<TResponse>(data);
						}
						else
						{
							Response = ObjectUtil.Deserialize<TResponse>(data, null);
						}
					}
					catch(Exception e)
					{

					}
				}
				else
				{
					Message = string.Format("Failed to Verify s:{0} == g:{1}", secure, compare);
				}

				if(Response != null)
				{
					Response.ResponseContent = data;
				}
			}

			// Response is null here when a key is missing, the hash does not match, or
			// deserialization threw or returned null.
			if (Response != null)
			{
				// Steps run in a fixed order: dependencies are populated before Process, and
				// Process runs before the request decides whether the success callback may fire.
				if (DependencyManager != null)
				{
					DependencyManager.Populate(Response);
				}

				Response.Process(Request);

				var AllowCompleteResponse = Request.OnBeforeSuccessCallBack(Response);

				if(AllowCompleteResponse)
				{
					if (SuccessCallBack != null)
					{
						SuccessCallBack.Invoke(Request, Response);
					}
				}
			}
			else
			{
				// The HTTP call itself succeeded, so the status is fixed at 200; the message is
				// the verify text (empty unless the hash failed) plus " -- " and the raw body.
				var Error = new ServerError()
				{
					ErrorCode = 0,
					ResponseStatusCode = 200,
					ErrorMessage = Message + " -- " + HttpClient.Content
				};

				// The request can suppress the failure callback by returning false.
				var AllowCompleteFailed = Request.OnBeforeFailCallBack(Error);

				if (AllowCompleteFailed)
				{
					if (FailedCallBack != null)
					{
						FailedCallBack.Invoke(Error);
					}
				}
			}
		}

		/// <summary>
		/// Does nothing at all when FailedCallBack is null. Otherwise it always hands over a
		/// non-null ServerError with a non-empty message: a body that fails to parse becomes the
		/// message, a null result becomes "Internal Error", and the status code always comes from
		/// the client.
		/// </summary>
		public static void CallBackFailed<TRequest, TResponse>(TRequest Request, ResponseFailedCallBack FailedCallBack, HttpClient HttpClient, DependencyManager DependencyManager = null)
			where TRequest : BaseEndpointRequest<TRequest, TResponse>
			where TResponse : BaseEndpointResponse<TRequest, TResponse>
		{

			if (FailedCallBack != null)
			{
				ServerError Error=null;
				try
				{
					if (DependencyManager != null)
					{
						Error = DependencyManager.Deserialize<ServerError>(HttpClient.Content);
					}
					else
					{
						Error = ObjectUtil.Deserialize<ServerError>(HttpClient.Content, null);
					}
				}
				catch(Exception e)
				{
					Error = new ServerError()
					{
						ErrorCode = 0,
						ErrorMessage = HttpClient.Content
					};

				}
				if(Error == null)
				{
					Error = new ServerError()
					{
						ErrorCode = 0,
						ErrorMessage = "Internal Error"
					};
				}

				// Overwrites any status code the body carried with the real HTTP status.
				Error.ResponseStatusCode = HttpClient.StatusCode;

				if (string.IsNullOrEmpty(Error.ErrorMessage))
				{
					Error.ErrorMessage = "Internal Error";
				}

				FailedCallBack.Invoke(Error);
			}
		}

		/// <summary>
		/// Both text assets must already be loaded under the names "Server" and "Sugar"; their
		/// Base64-decoded text is passed to ServerConfiguration with the "Server" text first.
		/// </summary>
		protected void LoadServerConfiguration()
		{
			if (mServerConfiguration == null)
			{
				string garden = string.Empty;
				string earth = string.Empty;

				var serverConfig = ResourcesHelper.LoadAssetFromLoadedAssets<TextAsset>("Server");
				var sugarCube = ResourcesHelper.LoadAssetFromLoadedAssets<TextAsset>("Sugar");

				earth = Base64.ConvertFromBase64(serverConfig.text);
				garden = Base64.ConvertFromBase64(sugarCube.text);

				mServerConfiguration = new ServerConfiguration(earth, garden);
			}
		}

		/// <summary>
		/// Instantiating through the container fills the request's injected members before
		/// OnCreated runs, so OnCreated can use them.
		/// </summary>
		public TRequest Create<TRequest, TResponse>()
			where TRequest : BaseClientEndpointRequest<TRequest, TResponse>,new()
			where TResponse : BaseClientEndpointResponse<TRequest, TResponse>
		{
			var request = DiContainer.Instantiate<TRequest>();

			request.OnCreated();

			return request;
		}

		/// <summary>
		/// Passing null as post data makes WWW issue a GET; the no-cache headers and the
		/// timestamped URL both keep intermediate caches from returning stale content.
		/// </summary>
		public static WWW CreateNonCacheWWW(string InputUrl)
		{

			var BustedUrl = CreateNonCacheURL(InputUrl);

			var Www = new WWW(BustedUrl, null, new Dictionary<string, string>()
			{
				{ "Cache-Control", "no-cache" },
				{ "Expires", "Fri, 30 Oct 1998 14:19:41 GMT" }
			  });

			return Www;
		}

		/// <summary>
		/// Adds an empty-named query parameter holding the Unix time: "a.json" becomes
		/// "a.json?=&lt;seconds&gt;" and "a.json?v=2" becomes "a.json?v=2&amp;=&lt;seconds&gt;".
		/// </summary>
		public static string CreateNonCacheURL(string InputUrl)
		{
			string ResultUrl;

			var Concatenator = "?";
			var TimestampString = TimeManagerExtensions.Unix(DateTime.UtcNow).ToString();

			if (InputUrl.IndexOf('?') > -1)
				Concatenator = "&";

			ResultUrl = InputUrl + Concatenator + "=" + TimestampString;

			return ResultUrl;
		}

		/// <summary>
		/// Blocks the calling thread until the whole body is read, with no proxy, a 20000 ms
		/// timeout and automatic gzip or deflate decoding. GetResponse throws a WebException on
		/// network or HTTP error statuses, and that exception reaches the caller.
		/// </summary>
		public static ServerWebResponse CreateWebRequestSync(string Tag, string Url, string Method, Action<float> ProgressCallBack = null)
		{
			ServerWebResponse Response = new ServerWebResponse();
			ServerManager.RefreshCertificateValidation();

			var WebRequest = (HttpWebRequest)HttpWebRequest.Create(Url);
			{
				WebRequest.Method = Method;
				WebRequest.Proxy = null;
				WebRequest.Timeout = 20000;
				WebRequest.AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip;
				

				// The certificate callback must be installed before this call, because the TLS
				// handshake happens while the response is fetched.
				using (var WebResponse = WebRequest.GetResponse() as HttpWebResponse)
				{
					Response.ContentLength = WebResponse.ContentLength;
					Response.LastModified = WebResponse.LastModified;

					var bufferSize = 255;

					byte[] buffer = new byte[bufferSize];
					List<byte> content = new List<byte>();

					int Processed = 0;

					int BytesRead = 0;

					using (var WebStream = WebResponse.GetResponseStream())
					{
						do
						{
							// A read may return fewer than 255 bytes, so Take(BytesRead) copies
							// only the bytes actually filled; a read of 0 ends the loop.
							BytesRead = WebStream.Read(buffer, 0, 255);

							content.AddRange(buffer.Take(BytesRead));

							Processed += BytesRead;

							// Progress is the fraction read so far, e.g. 510 of 1020 bytes gives
							// 0.5; it is also reported after the final zero-byte read, and when
							// the server sends no length ContentLength is -1, so the values come
							// out negative.
							var Progress = (float)Processed / (float)Response.ContentLength;

							if (ProgressCallBack != null)
							{
								ProgressCallBack.Invoke(Progress);
							}

						} while (BytesRead > 0);
					}

								// The body is decoded only after all chunks are collected, so a
								// multi-byte UTF-8 character split across two reads still decodes
								// correctly.
								Response.Content = System.Text.Encoding.UTF8.GetString(content.ToArray());
				}
			}

			return Response;
		}

		/// <summary>
		/// ServicePointManager is process-wide, so this callback applies to every HttpWebRequest in
		/// the application, not only the ones made here.
		/// </summary>
		public static void RefreshCertificateValidation()
		{
			ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;
		}

		/// <summary>
		/// Rejects a certificate outright on a name mismatch or when none is presented. For any
		/// other policy error, each chain status other than RevocationStatusUnknown triggers a
		/// rebuild with online revocation checks over the entire chain and a one-minute retrieval
		/// timeout, and any failed rebuild rejects. With no errors, or only unknown-revocation
		/// statuses, the result is true.
		/// </summary>
		public static bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			bool isOk = true; ;

			if ((sslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable)) != SslPolicyErrors.None)
			{
				return false;
			}

			if (sslPolicyErrors != SslPolicyErrors.None)
			{
				for (int i = 0; i < chain.ChainStatus.Length; i++)
				{
					if (chain.ChainStatus[i].Status != X509ChainStatusFlags.RevocationStatusUnknown)
					{
						chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
						chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
						chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
						chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;

						bool chainIsValid = chain.Build((X509Certificate2)certificate);
						if (!chainIsValid)
						{
							isOk = false;
						}
					}
				}
			}
			return isOk;
		}
	}
}
