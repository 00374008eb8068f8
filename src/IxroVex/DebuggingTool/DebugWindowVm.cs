/*
 * Collects debugging records of server API calls and pushed events into a list that a debug window
 * shows, filters and can swap for a saved file. Initialize hooks
 * TormeraServerBaseAPI.DebugInfoAction to AddItem, which hands each record to the UI dispatcher,
 * and OnAddItem turns it into request, response or event items. A response is paired with the
 * earlier request that carried the same Api object. Items are numbered per session through static
 * counters, trimmed to MaxNrOfItems, and their resource or functionality keys feed AllResources
 * and CheckedResources, which Pass uses for filtering. LoadFile replaces the displayed list with
 * items read from XML.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using IxroVex.TormeraEvents;
using IxroVex.TormeraServerAPI;
using jData.events;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace IxroVex.DebuggingTool
{
	public class DebugWindowVm : BindableObject
	{
		/// <summary>
		/// One shared instance, and the id counters below are static as well, so all numbering is
		/// global to the process.
		/// </summary>
		public static DebugWindowVm Instance { get; } = new DebugWindowVm();
		public ObservableCollection<ApiItem> ApiCalls { get; } = new ObservableCollection<ApiItem>();

		/// <summary>
		/// While a file is loaded its items are shown instead of the live ApiCalls, which keep
		/// filling in the background.
		/// </summary>
		public IEnumerable<ApiItem> DisplayedApiCalls => fileApiCalls ?? ApiCalls;
		private IEnumerable<ApiItem> fileApiCalls;

		/// <summary>
		/// Always begins with a null entry, which RecreateResources puts back after clearing; the
		/// other entries are distinct non-empty keys.
		/// </summary>
		public ObservableCollection<string> AllResources { get; } = new ObservableCollection<string>() { null };
		/// <summary>
		/// An empty set means no filter, since Pass then lets every item through.
		/// </summary>
		public HashSet<string> CheckedResources { get; } = new HashSet<string>();

		private bool isInitialized;
		private static int currentSessionId;
		/// <summary>
		/// Request and event ids both restart at 1 when a /session/new request arrives.
		/// </summary>
		private static int lastReqId = 1;
		private static int lastEvtId = 1;

		public bool ColorByFunctionality
		{
			get { return colorByFunctionality; }
			set
			{
				// The filter keys switch between Functionality and Resource, so the key list is
				// rebuilt from the current items.
				if (SetAndNotify(ref colorByFunctionality, value))
				{
					RecreateResources();
				}
			}
		}
		private bool colorByFunctionality;
		public string LoadedFileName { get { return loadedFileName; } set { SetAndNotify(ref loadedFileName, value); } }
		private string loadedFileName;

		public bool LimitItems { get { return limitItems; } set { SetAndNotify(ref limitItems, value); } }
		private bool limitItems = true;

		public int MaxNrOfItems
		{
			get { return maxNrOfItems; }
			set
			{
				// Lowering the limit trims the oldest items at once.
				if (SetAndNotify(ref maxNrOfItems, value))
				{
					LimitApiCalls();
				}
			}
		}
		private int maxNrOfItems = 1000;

		public bool LimitText { get { return limitText; } set { SetAndNotify(ref limitText, value); } }
		private bool limitText = true;

		public int MaxTextLength { get { return maxTextLength; } set { SetAndNotify(ref maxTextLength, value); } }
		private int maxTextLength = 50000;
		public bool SimulatingError { get; set; }
		public bool RadioConnectionError
		{
			get { return radioConnectionError; }
			set { SetAndNotify(ref radioConnectionError, value); }
		}
		private bool radioConnectionError = false;

		public bool Radio_ReadData_Error
		{
			get { return radio_ReadData_Error; }
			set { SetAndNotify(ref radio_ReadData_Error, value); }
		}
		private bool radio_ReadData_Error = false;

		public void Initialize()
		{
			isInitialized = true;
			// Until this runs, AddItem drops every record.
			TormeraServerBaseAPI.DebugInfoAction = o => this.AddItem(o);
		}

		public void AddItem(object item)
		{
			// The collections are changed only inside the dispatched callback, which keeps bound
			// views on the UI thread.
			if (isInitialized)
				UIDispatcher.BeginInvoke(() =>
				{
					OnAddItem(item);
				});
		}

		public void OnAddItem(object item)
		{
			// Records of any type other than ApiCallInfo or EventInfo add nothing.
			var req = item as TormeraServerBaseAPI.ApiCallInfo;
			if (req != null)
			{
				// The same call is reported twice: first without error or response text as a
				// request, then with one of them as a response.
				bool hasResponse = req.Error != null || req.ResponseText != null;
				var api = req.Api;
				var reqData = api.requestData;
				var resource = GetResource(req);
				// Return is -1 for a request, 200 for a successful response, otherwise the error's
				// HTTP status; Text holds the indented response, or the POST text, or else the
				// serialized POST parameters.
				var apiItem = new ApiItem()
				{
					Api = api,
					RequestType = hasResponse ? RequestType.Res : RequestType.Req,
					Resource = resource,
					Functionality = reqData.Functionality,
					// the BasePath is used by MM calls to access local services (on the Windows device) and have the called path not interfere with the Tormera calls (with API on Tormera server, mostly)
					// for now, show the actual accessed local path in the "Path" column (necessary for debug)
					Path = "/" + (string.IsNullOrEmpty(reqData.BasePath) ? req.Uri.AbsolutePath : reqData.BasePath).TrimStart('/'),
					Url = req.Uri.AbsolutePath,
					Return = !hasResponse ? -1 : req.Error == null ? 200 : (int)req.Error.HttpStatusCode,
					Time = req.Time,
					Method = req.Method,
					QueryParams = reqData.QueryParams?.ToString(),
					Size = req.Size,
					IsAsync = req.IsAsync,
					ThreadName = req.ThreadName,
					Text = hasResponse ? IndentJson(req.ResponseText) : !string.IsNullOrEmpty(reqData.Text4POST) ? reqData.Text4POST : BeautifyJson(fastJSON.JSON.Instance.ToJSON(reqData.Parameters4POST, false, true, true, true, true))
				};
				if (hasResponse && req.Error != null)
				{
					apiItem.ErrorNumber = req.Error.ErrorNumber;
					apiItem.ErrorText = req.Error.Description;
				}

				// A negative maximum disables trimming; for example with 50000 and a 60000-char
				// text, 50000 chars stay and the note reports 10000 not displayed.
				if (limitText && maxTextLength >= 0 && apiItem.Text?.Length > maxTextLength)
				{
					apiItem.Text = apiItem.Text.Substring(0, maxTextLength) + $"\n\n... (trimmed text: {apiItem.Text.Length - maxTextLength} chars not displayed)";
				}

				// this only works for the standard test accessing the session; for behaviors, this is not true - the session is reset after logon, and restarted at the end (so that the previous session id is actually smaller by 2)
				if (!hasResponse)
				{
					// A /session/new request gets no Id of its own (it stays 0) but starts the
					// next session, so the following request is numbered 1 in it.
					if (apiItem.Path != "/session/new")
					{
						apiItem.Id = lastReqId++;
					}
					else
					{
						currentSessionId++;
						lastReqId = 1;
						lastEvtId = 1;
					}
					apiItem.SessionId = currentSessionId;
				}

				if (hasResponse)
				{
					// here we don't know if there was an exception (aka a missing response)
					// so we cannot know who is the correct request
					var matchingItem = ApiCalls.FirstOrDefault(i => i.Api == api);
					if (matchingItem != null)
					{
						apiItem.LinkedItem = matchingItem;
						apiItem.Id = matchingItem.Id;
						apiItem.SessionId = currentSessionId;
						// The resource may be found only on one side (query or POST parameters for
						// the request, response body for the response), so it is copied in
						// whichever direction is missing.
						if (string.IsNullOrEmpty(apiItem.Resource))
							apiItem.Resource = matchingItem.Resource;
						if (string.IsNullOrEmpty(matchingItem.Resource))
							matchingItem.Resource = apiItem.Resource;
						matchingItem.LinkedItem = apiItem;

						// Clearing Api on both items keeps this pair from being matched again and
						// drops the items' reference to the API object.
						apiItem.Api = null;
						matchingItem.Api = null;
					}
				}
				AddApiItem(apiItem);

				// New keys are added one at a time here; a full rebuild happens only in
				// RecreateResources.
				var resOrFunctionality = GetResourceOrFunctionality(apiItem);
				if (!string.IsNullOrEmpty(resOrFunctionality) && !AllResources.Contains(resOrFunctionality))
				{
					AllResources.Add(resOrFunctionality);
				}
			}

			var evt = item as EventInfo;
			if (evt != null)
			{
				// An event message without a parsed event list becomes a single item with Path
				// "Error", which is what HasError checks for events.
				if (evt.EventList == null)
				{
					var errorItem = new ApiItem()
					{
						RequestType = RequestType.Evt,
						Id = lastEvtId++,
						SessionId = currentSessionId,
						Path = "Error",
						Time = evt.Time,
						Size = evt.MessageBody?.Length ?? 0,
						ThreadName = evt.ThreadName,
						Text = evt.MessageBody
					};
					AddApiItem(errorItem);
				}
				else
				{
					// Every event in the message gets its own id, but all share the message's
					// time, and Size is the length of the whole message body.
					foreach (var e in evt.EventList.events)
					{
						string resource = (e as LivingAPIEventBase)?.resource;
						var apiItem = new ApiItem()
						{
							RequestType = RequestType.Evt,
							Id = lastEvtId++,
							SessionId = currentSessionId,
							Resource = resource,
							Functionality = e.functionality,
							Path = e.GetType().FullName,
							Time = evt.Time,
							Size = evt.MessageBody?.Length ?? 0,
							ThreadName = evt.ThreadName,
							Text = BeautifyJson(fastJSON.JSON.Instance.ToJSON(e, false, true, true, true, true))
						};
						AddApiItem(apiItem);

						var resOrFunctionality = GetResourceOrFunctionality(apiItem);
						if (!string.IsNullOrEmpty(resOrFunctionality) && !AllResources.Contains(resOrFunctionality))
						{
							AllResources.Add(resOrFunctionality);
						}
					}
				}
			}
		}

		public void AddApiItem(ApiItem item)
		{
			ApiCalls.Add(item);
			// store only a limited number of calls
			LimitApiCalls();
		}

		public void RemoveItems(IEnumerable<ApiItem> items)
		{
			// The list is copied first, so removal works even when items is a live query over
			// ApiCalls; the key list is rebuilt because removed items may have carried the last
			// use of a key.
			items.ToList().ForEach(i => ApiCalls.Remove(i));
			RecreateResources();
		}

		private void LimitApiCalls()
		{
			// With limiting off or a negative maximum, everything is kept.
			if (!limitItems || maxNrOfItems < 0)
			{
				return;
			}

			// Removal starts at index 0, the oldest item; with a maximum of 1000, adding the
			// 1001st item drops the first one.
			while (ApiCalls.Count > maxNrOfItems)
			{
				ApiCalls.RemoveAt(0);
			}
		}

		private void RecreateResources()
		{
			AllResources.Clear();
			AllResources.Add(null);
			ApiCalls.Select(GetResourceOrFunctionality).NotNullOrEmpty().Distinct().ForEach(AllResources.Add);
			// Checked keys that no longer exist are dropped, and the notification makes the view
			// filter again.
			CheckedResources.IntersectWith(AllResources);
			Notify("DisplayedApiCalls");
		}

		private string GetResourceOrFunctionality(ApiItem item)
		{
			var value = ColorByFunctionality ? item.Functionality : item.Resource;
			// Empty strings and null collapse into the same null key.
			return value != "" ? value : null;
		}

		public bool Pass(ApiItem apiItem)
		{
			// Items pass when nothing is checked or their current key is checked.
			return CheckedResources.Count <= 0 || CheckedResources.Contains(GetResourceOrFunctionality(apiItem));
		}

		public static int Compare(ApiItem x, ApiItem y)
		{
			// Usable as a Comparison<ApiItem> to sort items by time.
			return x.Time.CompareTo(y.Time);
		}

		public void LoadFile(string filePath)
		{
			// A null or empty path returns to the live list; a file with no items shows a message
			// and leaves the current display unchanged.
			if (string.IsNullOrEmpty(filePath))
			{
				LoadedFileName = null;
				fileApiCalls = null;
			}
			else
			{
				var loadedItems = XmlSerializerHelper.Deserialize<List<ApiItem>>(filePath, false);
				if (loadedItems.Count == 0)
				{
					TaskDialogs.TaskDialog.ShowMessage("The file contains no valid data", "Load API calls", null);
				}
				else
				{
					LoadedFileName = Path.GetFileName(filePath);
					fileApiCalls = loadedItems;
				}
			}
			Notify("DisplayedApiCalls");
		}

		/// <summary>
		/// Looks for the resource in three places: first the "resource" query parameter, then, for
		/// a response, the parsed JSON body and, for a request, the POST parameters; any exception
		/// yields null.
		/// </summary>
		private static string GetResource(TormeraServerBaseAPI.ApiCallInfo apiCallInfo)
		{
			try
			{
				var resource = apiCallInfo.Api.requestData.QueryParams?.Get("resource");
				if (resource != null)
				{
					return resource;
				}

				bool hasResponse = apiCallInfo.Error != null || apiCallInfo.ResponseText != null;
				// An error response may have no text, so parsing "" is attempted instead of
				// passing null.
				var parameters = hasResponse
					? fastJSON.JSON.Instance.Parse(apiCallInfo.ResponseText ?? "") as Dictionary<string, object>
					: apiCallInfo.Api.requestData.Parameters4POST;
				if (parameters == null)
				{
					return null;
				}

				object value;
				return parameters.TryGetValue("resource", out value) ? value as string : null;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Round-trips the JSON through fastJSON to get consistent formatting; text that fails to
		/// parse is returned unchanged.
		/// </summary>
		private static string IndentJson(string json)
		{
			if (string.IsNullOrEmpty(json))
			{
				return json;
			}

			try
			{
				var parsed = fastJSON.JSON.Instance.Parse(json);
				return BeautifyJson(fastJSON.JSON.Instance.ToJSON(parsed, false, true, true, true, true));
			}
			catch (Exception)
			{
				return json;
			}
		}

		/// <summary>
		/// Tabs become four spaces and blank lines are dropped; if the text is an object spanning
		/// more than two lines, the lines between the braces get four more spaces, so a
		/// tab-indented "a": 1 ends up eight spaces deep.
		/// </summary>
		private static string BeautifyJson(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return text;
			}

			text = text.Trim().Replace("\t", "    ");
			// Splitting on both characters with empty entries removed handles both LF and CRLF
			// line ends.
			var lines = text.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
			if (lines.Length > 2 && lines[0] == "{" && lines.Last() == "}")
			{
				for (int i = 1; i < lines.Length - 1; i++)
				{
					lines[i] = "    " + lines[i];
				}
				text = string.Join(Environment.NewLine, lines);
			}

			// A serialized result of exactly null is shown as empty text.
			if (text == "null")
			{
				text = "";
			}
			return text;
		}

		public enum RequestType
		{
			Req,
			Res,
			Evt
		}
		/// <summary>
		/// One row of the debug list; the XmlAttribute properties and Text are what LoadFile reads
		/// back from a saved file, while LinkedItem is not stored.
		/// </summary>
		public class ApiItem
		{
			[XmlAttribute]
			public int Id { get; set; }
			[XmlAttribute]
			public int SessionId { get; set; }
			/// <summary>
			/// Session 3 and id 7 give 3.7, so items sort by session first, then by id.
			/// </summary>
			public Version FullId => new Version(SessionId, Id);
			[XmlAttribute]
			public RequestType RequestType { get; set; }
			public bool IsResponse => RequestType == RequestType.Res;
			[XmlAttribute]
			public string Resource { get; set; }
			[XmlAttribute]
			public string Path { get; set; }
			[XmlAttribute]
			public string Url { get; set; }
			[XmlAttribute]
			public string Method { get; set; }
			// receive
			[XmlAttribute]
			public int ErrorNumber { get; set; }
			[XmlAttribute]
			public string ErrorText { get; set; }
			[XmlAttribute]
			public int Return { get; set; } = -1;
			[XmlAttribute]
			public DateTime Time { get; set; }
			/// <summary>
			/// Only a response linked to its request has a duration: response time minus request
			/// time.
			/// </summary>
			public TimeSpan TimeDiff => IsResponse && LinkedItem != null ? (Time - LinkedItem.Time) : TimeSpan.Zero;
			[XmlAttribute]
			public string Functionality { get; set; }
			[XmlAttribute]
			public string QueryParams { get; set; }
			public string Text { get; set; }
			[XmlAttribute]
			public int Size { get; set; }
			[XmlAttribute]
			public string ThreadName { get; set; }
			[XmlAttribute]
			public bool IsAsync { get; set; }

			/// <summary>
			/// A request reports the error of its linked response; a response errs when it has a
			/// status other than 200; an event errs when it is the "Error" item.
			/// </summary>
			public bool HasError
			{
				get
				{
					switch (RequestType)
					{
						case RequestType.Req:
							return LinkedItem?.HasError == true;
						case RequestType.Res:
							return Return != -1 && Return != 200;
						case RequestType.Evt:
							return Path == "Error";
						default:
							return false;
					}
				}
			}

			[XmlIgnore]
			public ApiItem LinkedItem { get; set; }
			private int linkedItemId = -1;
			/// <summary>
			/// Prefers the live link's Id and falls back to the stored value, -1 by default, for
			/// loaded items that have no object link.
			/// </summary>
			public int LinkedItemId { get { return LinkedItem?.Id ?? linkedItemId; } set { linkedItemId = value; } }

			internal TormeraServerBaseAPI Api { get; set; }

			/// <summary>
			/// Maps a column id to a comparable value for display and sorting; unknown columns give
			/// "".
			/// </summary>
			public IComparable GetData(string columnId)
			{
				switch (columnId)
				{
					case "req":
						return $"{RequestType} {FullId:2}";
					case "path":
						return Path;
					case "method":
						return Method;
					case "return":
						return Return;
					case "error":
						return ErrorNumber;
					case "error text":
						return ErrorText;
					case "time":
					case "utc time":
						return Time;
					case "time diff":
						return TimeDiff;
					case "url":
						return Url;
					case "functionality":
						return Functionality;
					case "resource":
						return Resource;
					case "query params":
						return QueryParams;
					case "thread":
						return ThreadName;
					case "size":
						return Size;
					case "async":
						return IsAsync;
					default:
						return "";
				}
			}
		}
	}
}
