/*
 * Sends HTTP requests to the server of the current session and keeps the process-wide session that
 * every request is built from. Static GET and POST helpers create an instance that holds a
 * RequestData. Request then gets its URL from getRequestUrl, which reads CurrentSession under
 * SessionInitLock, sends a GET or a JSON POST, and stores the parsed body in Response or a
 * ServerError in Error. Errors that show an unreachable or failing server clear the session and
 * run discovery again, trying the discovered servers in order until one session starts. Debug
 * listeners and usage statistics are told about each request along the way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using log4net;
using BelsaTra.BaseServices.DebugUtils;
using BelsaTra.Utils;
using IxroVex.Utils;
using IxroVex.TormeraSessions;
using fastJSON;
using System.Diagnostics;
using ManagedInterfaces;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Threading;
using BelsaTra.BaseServicesNet;
using System.Web;
using System.Threading.Tasks;

namespace IxroVex.TormeraServerAPI
{
	public class TormeraServerBaseAPI
	{
		#region Network Security

		/// <summary>
		/// Process-wide switch; InitializeServerAPI overwrites it with the value from the common
		/// configuration before discovery starts.
		/// </summary>
		public static bool bTormeraServerEnableEncryption = true;

		#endregion

		#region Constants
		
		public const string API_VERSION = "3.0";

		#endregion

		#region SessionData

		/// <summary>
		/// Holds the last non-null session that was replaced. Rediscovery sets the current session
		/// to null, so the cleared session lands here, and the next new session does not overwrite
		/// it.
		/// </summary>
		private static SessionData PreviousSession = null;
		private static SessionData CurrentSession = null;
		/// <summary>
		/// The session this instance's URL was built from, captured in getRequestUrl so that
		/// HandleError can tell whether the session changed while the request was running.
		/// </summary>
		private SessionData RequestSession = null;

		/// <summary>
		/// Private Exception for internal use
		/// </summary>
		private class NoSessionAvailableException : Exception
		{
			public NoSessionAvailableException()
			{
			}
		}

		/// <summary>
		/// A scoped guard, used in using blocks, around one static monitor that serializes every
		/// read and write of CurrentSession and the rediscovery flag. Monitor locks are reentrant,
		/// so a thread that holds it can take it again, as doRediscovery does when it calls
		/// SetCurrentSession.
		/// </summary>
		internal class SessionInitLock : IDisposable
		{
			private static readonly object sessionInitLock = new object();
			private DateTime tryingTime, enteredTime;

			public SessionInitLock()
			{
				tryingTime = DateTime.Now;
				Monitor.Enter(sessionInitLock);
				enteredTime = DateTime.Now;
			}

			public void Dispose()
			{
				Monitor.Exit(sessionInitLock);
			}

			/// <summary>
			/// Monitor.IsEntered checks only the calling thread, so this throws when another thread
			/// holds the lock but the caller does not.
			/// </summary>
			public static void CheckLocked()
			{
				if (!Monitor.IsEntered(sessionInitLock))
				{
					throw new InvalidOperationException("sessionInitLock must be locked");
				}
			}
		}

		internal static void CheckLocked()
		{
			SessionInitLock.CheckLocked();
		}

		public static SessionData GetCurrentSession()
		{
			using (new SessionInitLock())
			{
				return CurrentSession;
			}
		}

		/// <summary>
		/// Replacing a non-null session moves it to PreviousSession. Setting null also marks the
		/// internet as unavailable, and setting a session marks it as available again.
		/// </summary>
		internal static void SetCurrentSession(SessionData newSession)
		{
			using (new SessionInitLock())
			{
				if (null != CurrentSession)
				{
					TormeraServerBaseAPI.PreviousSession = TormeraServerBaseAPI.CurrentSession;
				}

				TormeraServerBaseAPI.CurrentSession = newSession;
				if (null != CurrentSession)
				{
					logger.InfoFormat("Started new session: " + CurrentSession);
					InternetStatus.Instance.NoInternetAvailable = false;
				}
				else
				{
					logger.ErrorFormat("No session available");
					InternetStatus.Instance.NoInternetAvailable = true;
				}
			}
		}

		internal static string GetPreviousSessionId()
		{
			return PreviousSession?.TormeraSessionID;
		}

		internal static UriBuilder CreateHttpBuilder()
		{
			return GetCurrentSessionOrFallback().CreateHttpBuilder();
		}

	    /// <summary>
	    /// Blocks until SetInitialDiscoveryCompletedEvent has been called once. The event is
	    /// manual-reset, so every later call returns at once.
	    /// </summary>
	    public static UriBuilder CreateSecureHttpBuilderWithWaitForDiscovery()
	    {
	        initialDiscoveryCompletedEvent.WaitOne();
	        return GetCurrentSessionOrFallback().CreateSecureHttpBuilder();
	    }

	    /// <summary>
	    /// Without a session this falls back to a localhost SessionData, so builders never come
	    /// back null.
	    /// </summary>
	    private static SessionData GetCurrentSessionOrFallback()
		{
			return GetCurrentSession() ?? new SessionData("localhost", null);
		}

		#region InitialDiscoveryCompleted

		private static readonly ManualResetEvent initialDiscoveryCompletedEvent = new ManualResetEvent(false);

	    internal static void SetInitialDiscoveryCompletedEvent()
		{
			initialDiscoveryCompletedEvent.Set();
		}

		#endregion

		/// <summary>
		/// Throws InvalidOperationException once a session exists, so it can only configure
		/// encryption and start discovery before the first session is set.
		/// </summary>
		public static void InitializeServerAPI(ITormeraConfig tormeraConfig, ITormeraLoginAccountProvider tormeraLoginAccountProvider)
		{
			if (null != CurrentSession)
			{
				throw new InvalidOperationException();
			}

			bTormeraServerEnableEncryption = tormeraConfig.getCommonConfig().getTormeraServerEnableEncryption();
			DiscoveryAPI.Initialize(tormeraConfig, tormeraLoginAccountProvider);
		}

		#endregion

		#region Generic Requests

		/// <summary>
		/// protected method for inherited classes
		/// </summary>
		protected static string getResourceString(TormeraServerBaseAPI.ResourceType res)
		{
			// Any value not listed here maps to an empty string.
			switch (res)
			{
				case TormeraServerBaseAPI.ResourceType.Radio:  { return "radio"; }
				case TormeraServerBaseAPI.ResourceType.Podcast: { return "podcast"; }
				case TormeraServerBaseAPI.ResourceType.TV: { return "tvtab"; }
				case TormeraServerBaseAPI.ResourceType.Wishes: { return "wishes"; }
				case TormeraServerBaseAPI.ResourceType.Wishlists: { return "wishlists"; }
			}

			return String.Empty;
		}

		/// <summary>
		/// Identification for a set of broadcasting service related data
		/// </summary>
		public enum ResourceType
		{
			Radio,
			Podcast,
			TV,
			Wishes,
			Wishlists
		}
		
		/// <summary>
		/// A null Parameters4POST makes Request send a GET; a non-null one makes it send a POST
		/// with that dictionary as the JSON body. Text4POST is filled during Request with the body
		/// that was actually serialized.
		/// </summary>
		internal class RequestData
		{
			public string Text4POST;
			public string BasePath = string.Empty;
			public string NavigationUrl = string.Empty;
			public NameValueCollection QueryParams = new NameValueCollection();
			public String Functionality = String.Empty;
			public Dictionary<string, object> Parameters4POST;
			public bool UseGZipOnPost;
		}

		/// <summary>
		/// The check for a null session and the use of the session happen under the same lock, so
		/// the URL and RequestSession always come from the same session object. Without a session
		/// it throws the private exception that Request(sender, e) catches.
		/// </summary>
		protected virtual Uri getRequestUrl()
		{
			using (new ScopedTraceNET("TormeraServerBaseAPI.getRequestUrl"))
			{
				using (new ScopedTraceNET("TormeraServerBaseAPI.getRequestUrl " + requestData.BasePath))
				{
					using (new SessionInitLock())
					{
						if (null == CurrentSession)
						{
							throw new TormeraServerBaseAPI.NoSessionAvailableException();
						}

						RequestSession = CurrentSession;
						return CurrentSession.PrepareRequest(requestData.Functionality,
							requestData.BasePath, requestData.NavigationUrl, requestData.QueryParams, UseApiVersion, UseSessionId).Uri;
					}
				}
			}
		}

		/// <summary>
		/// Assigned again by both constructors; the protected one puts the same RequestData object
		/// into a derived instance.
		/// </summary>
		internal readonly RequestData requestData = new RequestData();

		/// <summary>
		/// Whether the request carries the API version parameter; calls to other servlets turn it off.
		/// </summary>
		public virtual bool UseApiVersion => true;

		/// <summary>
		/// Whether the request carries the session id parameter.
		/// </summary>
		public virtual bool UseSessionId => true;

		/// <summary>
		/// Set by the debug window: receives an ApiCallInfo for every request and every response.
		/// </summary>
		public static Action<object> DebugInfoAction;

		/// <summary>
		/// What the debug window is told about one request or its response.
		/// </summary>
		public class ApiCallInfo
		{
			internal TormeraServerBaseAPI Api { get; set; }
			public Uri Uri { get; set; }
			public string Method { get; set; }
			public DateTime Time { get; set; }
			public ServerError Error { get; set; }
			public string ResponseText { get; set; }
			public int Size { get; set; }
			public bool IsAsync { get; set; }
			public string ThreadName { get; set; }
		}

		/// <summary>
		/// Per thread, so only the pool thread that runs RequestAsync reports its calls as async.
		/// </summary>
		[ThreadStatic]
		private static bool isAsyncRequest;

		/// <summary>
		/// On the request report, ResponseText and Error are null. On an error response,
		/// ResponseText is an empty string instead of null. Exceptions thrown by the listener are
		/// logged and swallowed so that they cannot fail the request.
		/// </summary>
		private void reportDebugInfo(Uri requestUrl, string method, string responseText, ServerError error, bool isResponse)
		{
			// Copied to a local so that a listener cleared on another thread between the check and
			// the call cannot cause a null call.
			Action<object> action = DebugInfoAction;
			if (action == null)
			{
				return;
			}
			try
			{
				action(new ApiCallInfo
				{
					Api = this,
					Uri = requestUrl,
					Method = method,
					Time = DateTime.UtcNow,
					Error = isResponse ? error : null,
					ResponseText = isResponse ? (responseText ?? (error != null ? string.Empty : null)) : null,
					Size = responseText?.Length ?? 0,
					IsAsync = isAsyncRequest,
					ThreadName = Thread.CurrentThread.Name ?? Thread.CurrentThread.ManagedThreadId.ToString()
				});
			}
			catch (Exception ex)
			{
				logger.Warn("DebugInfoAction failed: " + ex.Message);
			}
		}

		/// <summary>
		/// Runs the request on a pool thread and hands back the response (null on error or without session).
		/// </summary>
		public Task<object> RequestAsync()
		{
			return Task.Run(() =>
			{
				isAsyncRequest = true;
				try
				{
					return Request();
				}
				finally
				{
					// Reset in finally because pool threads are reused; otherwise later
					// synchronous work on the same thread would be reported as async.
					isAsyncRequest = false;
				}
			});
		}

		//serialize Nullvalues or not
		public bool serializeNullValues =  true;
		
		protected TormeraServerBaseAPI(TormeraServerBaseAPI apiBase)
		{
			initDefaultData();
			requestData = apiBase.requestData;
		}

		private TormeraServerBaseAPI(RequestData data)
		{
			initDefaultData();
			requestData = data;
		}

		private object response;

		/// <summary>
		/// Response of server request
		/// </summary>
		public Object Response
		{
			get { return response; }
			protected set { response = value; }
		}

		public class ServerError
		{
			/// <summary>
			/// For a WebException the status code starts at 500 and is replaced by the real one
			/// when the exception carries an HttpWebResponse. Its body is then read as a JSON
			/// object, and the known keys fill the matching properties. Reading or parsing failures
			/// are only logged, so partial data stays. For any other exception the constructor
			/// defaults remain: 200, Success and ErrorNumber -1.
			/// </summary>
			public static ServerError From(Exception ex)
			{
				ServerError error = new ServerError(ex);
				if (error.Exception is WebException)
				{
					WebException wex = error.Exception as WebException;
					error.WebExceptionStatus = wex.Status;
					error.HttpStatusCode = HttpStatusCode.InternalServerError;

					if (wex.Response is HttpWebResponse)
					{
						try
						{
							using (HttpWebResponse httpResponse = (wex.Response as HttpWebResponse))
							{
								error.HttpStatusCode = httpResponse.StatusCode;

								using (StreamReader sr = new StreamReader(httpResponse.GetResponseStream(), Encoding.UTF8))
								{
									string jsonString = sr.ReadToEnd();

									Dictionary<string, object> errorObject = JSON.Instance.Parse(jsonString) as Dictionary<string, object>;
									if (null != errorObject)
									{
										//collision means that someone walked in another profile with the same account

										if (errorObject.ContainsKey("type"))
										{
											error.IsCustomError = (0 == String.Compare("custom", errorObject["type"].ToString()));
										}

										if (errorObject.ContainsKey("errorno"))
										{
											int errorNo = -1;
											// A non-numeric errorno leaves ErrorNumber at -1.
											if (Int32.TryParse(errorObject["errorno"].ToString(), out errorNo))
											{
												error.ErrorNumber = errorNo;
											}
										}

										if (errorObject.ContainsKey("description"))
										{
											error.Description = errorObject["description"].ToString();
										}

										if (errorObject.ContainsKey("erroraction"))
										{
											error.Action = errorObject["erroraction"].ToString();
										}

										if (errorObject.ContainsKey("username"))
										{
											error.CollisionAccountUsername = errorObject["username"].ToString();
										}

										if (errorObject.ContainsKey("limit"))
										{
											error.ExceededLimit = errorObject["limit"].ToString();
										}

										if (errorObject.ContainsKey("value"))
										{
											error.ExceedingValue = errorObject["value"].ToString();
										}
									}
								}
							}
						}
						catch (Exception readEx)
						{
							if (!string.IsNullOrEmpty(readEx.Message))
							{
								Logger.Instance().WriteLog(LogLevels.eLogInfo, "ServerError# Error reading WebResponse: " + readEx.Message);
							}
						}
					}
				}

				return error;
			}

			public Exception Exception { get; private set; }
			public HttpStatusCode HttpStatusCode { get; private set; }
			public WebExceptionStatus WebExceptionStatus { get; private set; }
			public bool IsCustomError { get; private set; }
			public int ErrorNumber { get; private set; }
			public string Description { get; private set; }
			public string Action { get; private set; }
			public string CollisionAccountUsername { get; private set; }
			public string ExceededLimit { get; private set; }
			public string ExceedingValue { get; private set; }

			private ServerError(Exception ex)
			{
				Exception = ex;
				HttpStatusCode = HttpStatusCode.OK;
				WebExceptionStatus = WebExceptionStatus.Success;
				IsCustomError = false;
				ErrorNumber = -1;
				Description = string.Empty;
				Action = string.Empty;
				CollisionAccountUsername = string.Empty;
			}
		}

		public ServerError Error { get; private set; }

		private void initDefaultData()
		{
			Response = null;
			Error = null;
		}

		protected virtual object ProcessJSON(string jsonString)
		{
			return JSON.Instance.ToObject(jsonString);
		}

		/// <summary>
		/// synchron request
		/// before calling make sure I'm not in UI thread, 
		/// getRequestUrl or Request could do blocking server interaction
		/// </summary>
		public object Request()
		{
			// Without a session the inner call logs and returns, and this returns whatever
			// Response already holds.
			Request(null, null);
			return Response;
		}

		/// <summary>
		/// request used in BackgroundWorker.DoWork
		/// before calling make sure I'm in the right thread (BackgroundWorker), 
		/// getRequestUrl or Request could do blocking server interaction
		/// </summary>
		public void Request(object sender, DoWorkEventArgs e)
		{
			if (null != e)
			{
				// The BackgroundWorker result is this instance, so the completion handler reads
				// Response and Error from it.
				e.Result = this;
			}

			try
			{
				Request(getRequestUrl());
			}
			catch (NoSessionAvailableException)
			{
				//skip execution if no session available
				logger.ErrorFormat("Skipped request because no session is available: " + this);
			}
		}

		public void Request(Uri requestUrl)
		{
			// Request returns at once when requestUrl is null. Otherwise it sends the request,
			// reports it, and stores either the parsed response or a ServerError; exceptions never
			// leave it.
			Error = null;

			if (null == requestUrl)
			{
				Logger.Instance().WriteLog(LogLevels.eLogWarn, "TormeraServerBaseAPI: RequestURL is null !!!");
				return;
			}

			using (new ScopedTraceNET("TormeraServerAPI.Request_FOR " + requestUrl))
			using (new ScopedTraceNET("TormeraServerAPI.Request"))
			{
				try
				{
					Stopwatch sw = Stopwatch.StartNew();

					HttpWebRequest request = WebRequest.Create(requestUrl) as HttpWebRequest;
			                // Replaces the whole header collection with the signature headers for
			                // the full URL, so any header has to be added after this line.
			                request.Headers = new TormeraViewsSignature(requestUrl.AbsoluteUri,null,null).GetAuthentificationHeader();

					request.Headers.Add("Cache-Control", "no-cache");
					request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

					Logger.Instance().WriteLog(LogLevels.eLogDebug, "ServerRequest# " + requestUrl.AbsoluteUri + " built");

					if (null != requestData.Parameters4POST)
					{
						//accommodate for old devices which support only .NET 2.0
						request.ProtocolVersion = new Version("1.0");

						//use POST with UTF8 encoding
						request.Method = "POST";
						request.ContentType = "application/json";

						if (requestData.UseGZipOnPost)
						{
							request.Headers.Add("Content-Encoding", "gzip");
						}

						// The request stream is disposed after the body is written. In the gzip
						// case the GZipStream is disposed first, so its trailer is written before
						// the stream closes.
						using (Stream stream = request.GetRequestStream())
						{							
							if (requestData.UseGZipOnPost)
							{
								using (System.IO.Compression.GZipStream zipStream =
											new System.IO.Compression.GZipStream(stream,
											System.IO.Compression.CompressionMode.Compress))
								{									
									Logger.Instance().WriteLog(LogLevels.eLogDebug, "ServerRequest# " + requestUrl.AbsoluteUri + " zipwrite");

									// The gzip body is serialized without passing
									// serializeNullValues; only the plain body below honors that
									// flag.
									string jsonString = JSON.Instance.ToJSON(requestData.Parameters4POST, false);
									requestData.Text4POST = jsonString;
									byte[] data = (new UTF8Encoding()).GetBytes(jsonString);
									zipStream.Write(data, 0, data.Length);
								}
							}
							else
							{
								// UTF8Encoding(false) writes no byte order mark, so the body
								// starts directly with the JSON text.
								using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)))
								{

									Logger.Instance().WriteLog(LogLevels.eLogDebug, "ServerRequest# " + requestUrl.AbsoluteUri + " write");

									string jsonString = JSON.Instance.ToJSON(requestData.Parameters4POST,
										false, true, true, serializeNullValues);
									requestData.Text4POST = jsonString;
									writer.Write(jsonString);
								}
							}
						}
					}

					Logger.Instance().WriteLog(LogLevels.eLogDebug, "ServerRequest# " + requestUrl.AbsoluteUri);
					reportDebugInfo(requestUrl, request.Method, null, null, false);

					using (WebResponse response = request.GetResponse())
					{
						using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
						{
							string jsonString = sr.ReadToEnd();
							reportDebugInfo(requestUrl, request.Method, jsonString, null, true);
							// ProcessJSON is virtual, so derived requests can turn the body into
							// their own types; the base version returns the generic fastJSON
							// object.
							Response = ProcessJSON(jsonString);
						}
					}
					
					// Only reached on success, so failed requests never count toward the timing
					// statistic.
					UsageStatistics.ReportAggregateValue("TormeraServerRequestTimesMS", (int) sw.ElapsedMilliseconds);
				}
				catch (Exception ex)
				{
					Error = ServerError.From(ex);
					// The method is worked out again from requestData because the exception may
					// have come before the request existed.
					reportDebugInfo(requestUrl, null != requestData.Parameters4POST ? "POST" : "GET", null, Error, true);
					logger.ErrorFormat("ServerError# for {0}: {1} - {2} (HttpStatusCode={3}, WebExceptionStatus={4}, ErrorNumber={5}, Action={6}, Description={7}, CollisionAccountUsername={8}",
					requestUrl.AbsoluteUri, ex.GetType().Name, ex.Message, Error.HttpStatusCode, Error.WebExceptionStatus, Error.ErrorNumber, Error.Action, Error.Description, Error.CollisionAccountUsername);
					// HandleError may block while it runs a full rediscovery on this thread.
					HandleError(requestUrl);

					if (InternetStatus.Instance.NoInternetAvailable)
					{
						UsageStatistics.IncrementReport("TormeraServerNoInternetCount", 1);
					}
					else
					{
						UsageStatistics.IncrementReport("TormeraServerSilentErrorCount", 1);
					}
				}
			}
		}
		
		/// <summary>
		/// Worked example: a 503 response gives true through the status range, a 500 without an
		/// erroraction of "rediscovery" gives false, and a failed DNS lookup gives true. The
		/// erroraction is compared without regard to case.
		/// </summary>
		public static bool requestErrorNeedsRediscovery(ServerError error)
		{
			return WebExceptionStatus.ConnectFailure == error.WebExceptionStatus
			|| WebExceptionStatus.NameResolutionFailure == error.WebExceptionStatus
			|| (502 <= (int) error.HttpStatusCode)
			|| (0 == String.Compare(error.Action, "rediscovery", true));
		}

		/// <summary>
		/// Starts a rediscovery of servers when a failed request requires it.
		/// </summary>
		protected virtual void HandleError(Uri requestUrl)
		{
			// Canceled requests and exceptions that are not WebExceptions never trigger
			// rediscovery.
			if (Error.Exception is WebException && WebExceptionStatus.RequestCanceled != Error.WebExceptionStatus)
			{
				if (requestErrorNeedsRediscovery(Error))
				{
					logger.WarnFormat("Failed request requires rediscovery: {0}", requestUrl);
					doRediscovery(requestUrl.AbsoluteUri, RequestSession);
				}
			}
		}

		/// <summary>
		/// Passing null as the request session means this proceeds only when no session is set;
		/// with any current session the session-changed check below skips it.
		/// </summary>
		public static void doRediscovery(string requestInfoForLogging)
		{
			doRediscovery(requestInfoForLogging, null);
		}

		private static void doRediscovery(string requestInfoForLogging, SessionData requestSession)
		{
			using (new ScopedTraceNET("TormeraServerBaseAPI.doRediscovery " + requestInfoForLogging))
			using (new SessionInitLock())
			{
				// Other threads wait on the lock, so this flag catches a nested call from the same
				// thread while it is already inside rediscovery.
				if (isRediscoveryRunning)
				{
					logger.WarnFormat("Skipped rediscovery because another one is already running (requestUrl={0})", requestInfoForLogging);
					return;
				}
							
				// If another request already replaced the session this request used, that newer
				// session is kept and no second discovery runs.
				if (null != CurrentSession
				&& requestSession != CurrentSession)
				{
					logger.WarnFormat("Skipped rediscovery because session already changed (requestUrl={0}, requestSession={1}, CurrentSession={2})", requestInfoForLogging, requestSession, CurrentSession);
					return;
				}

				try
				{
					isRediscoveryRunning = true;
					logger.WarnFormat("Started actual rediscovery for: {0} CurrentSession={1}", requestInfoForLogging, CurrentSession);
					// Clearing the session first makes requests made in the meantime fail with
					// NoSessionAvailableException instead of using the old server.
					SetCurrentSession(null);
					doRediscoveryInternal();
				}
				finally
				{
					isRediscoveryRunning = false;
					logger.WarnFormat("Finished actual rediscovery for: {0}", requestInfoForLogging);
				}
			}
		}
		
		private static bool isRediscoveryRunning;

		/// <summary>
		/// Servers are tried in the order DiscoverServers returns them, and empty entries are
		/// skipped. The first one for which createNewSession succeeds ends the loop; if none
		/// succeeds, only a failure is logged and counted.
		/// </summary>
		private static void doRediscoveryInternal()
		{
			Logger.Instance().WriteLog(LogLevels.eLogWarn, "ServersDiscovery#");

			List<string> list = DiscoveryAPI.DiscoverServers();

			UsageStatistics.IncrementReport("TormeraServerRediscovery", 1);

			foreach (string item in list)
			{
				if (!String.IsNullOrEmpty(item))
				{
					Logger.Instance().WriteLog(LogLevels.eLogInfo, "ServersDiscovery# try server: " + item);

					if (TormeraSessions.TormeraSession.Instance.createNewSession(item))
					{
						UsageStatistics.Report("ViewServerBestServerResult", item);
						Logger.Instance().WriteLog(LogLevels.eLogInfo, "ServersDiscovery# SUCCESS: " + CurrentSession);

						return;
					}
				}
			}

			Logger.Instance().WriteLog(LogLevels.eLogWarn, "ServersDiscovery# FAIL");

			UsageStatistics.IncrementReport("TormeraServerRediscoveryError", 1);
		}

		#endregion

		#region Server requests HELPER

		protected static TormeraServerBaseAPI GET(string functionality, string url)
		{
			return GET(functionality, url, null, null);
		}

		protected static TormeraServerBaseAPI GET(string functionality, string url, NameValueCollection queryParams)
		{
			return GET(functionality, url, null, queryParams);
		}

		protected static TormeraServerBaseAPI GET(string functionality, string baseUrl,
			string navigationUrl, NameValueCollection queryParams)
		{
			return new TormeraServerBaseAPI(new RequestData { 
				Functionality = functionality, 
				BasePath = baseUrl, 
				NavigationUrl = navigationUrl, 
				QueryParams = queryParams,
				Parameters4POST = null });
		}

		/// <summary>
		/// The parameters go through PrepareRequest first, so whatever it adds to the query is
		/// parsed back out and sent in the JSON body. Without a session a placeholder SessionData
		/// is used. A key that repeats in the query becomes one entry whose values are joined by
		/// commas, as NameValueCollection's indexer does.
		/// </summary>
		protected static TormeraServerBaseAPI POST_WithNameValueCollection(string functionality, string url, NameValueCollection queryParams)
		{
			//get query params as NameValueCollection build by GET
			var sessionData = GetCurrentSession();
			if (null == sessionData)
			{
				sessionData = new SessionData("INVALID", "INVALID");
			}

			var uriBuilder = sessionData.PrepareRequest(functionality, url, String.Empty, queryParams);
			queryParams = HttpUtility.ParseQueryString(uriBuilder.Query);

			//convert in to Dictionary<string, object> for server call using post
			var dictionary4Post = queryParams.AllKeys.ToDictionary(key => key,
				key => (Object)queryParams[key]);
			return POST(functionality, url, dictionary4Post, false);
		}

		protected static TormeraServerBaseAPI POST(string functionality, string url, Dictionary<string, object> postParams, 
			bool gzip)
		{
			// A null dictionary is replaced with an empty one, so the request is still sent as a
			// POST rather than a GET.
			if (null == postParams)
			{
				postParams = new Dictionary<string, object>();
			}

			return new TormeraServerBaseAPI(new RequestData { 
				Functionality = functionality, 
				BasePath = url, 
				NavigationUrl = String.Empty, 
				QueryParams = null,
				Parameters4POST = postParams,
				UseGZipOnPost = gzip });
		}

		#endregion

		#region Utils

		/// <summary>
		/// able to log to keep override ToString
		/// </summary>
		public override string ToString()
		{
			return requestData.BasePath;
		}

		/// <summary>
		/// adds parameters for tilemode with given count
		/// </summary>
		public static void addTilesModeToParams(NameValueCollection parameters, 
			int columnsCount)
		{
			// In list view no tile parameters are added at all.
			if (BroadcastViewsMode.ViewAs.List != BroadcastViewsMode.Instance.ViewMode)
			{
				addTilesModeToParamsNoViewModeCheck(parameters, columnsCount);
			}
		}

		/// <summary>
		/// kept for backward compatibility lists are currently implemented the same
		/// </summary>
		public static void addTilesModeToParamsNoViewModeCheck(NameValueCollection parameters, 
			int columnsCount)
		{
			// Example: columnsCount 3 adds tilemode=normal, tilecountdivider=3 and
			// landscape=false. Zero or a negative count adds nothing.
			if (columnsCount > 0)
			{
				parameters.Add("tilemode", "normal");
				parameters.Add("tilecountdivider", columnsCount.ToString());
				parameters.Add("landscape", "false");
			}
		}

		/// <summary>
		/// Gets from DateTime to a string with the agreed syntax.
		/// </summary>
		public static string getTimestampExpectedFormat(long timeStamp)
		{
			// timeStamp is a Windows file time, that is 100-nanosecond intervals counted in UTC; a
			// negative value makes FromFileTimeUtc throw ArgumentOutOfRangeException.
			DateTime dt = DateTime.FromFileTimeUtc(timeStamp);
			return dt.ToString("yyyy-MM-dd HH:mm:ss.fffZ", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Gets from DateTime to a timestamp with the agreed Tormera syntax
		/// </summary>
		public static string getExpectedFormatUTC(DateTime dt)
		{
			// ToUniversalTime treats a DateTime of Unspecified kind as local time. The Z is a
			// literal, and the milliseconds always have three digits.
			return dt.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.fffZ", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The logger is named after the class's short name, not its full name.
		/// </summary>
		private static readonly ILog logger = LogManager.GetLogger(typeof(TormeraServerBaseAPI).Name);

		#endregion
	}
}
