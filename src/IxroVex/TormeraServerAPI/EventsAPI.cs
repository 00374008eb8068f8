using System.Collections.Specialized;
using System.Web;
using jData.events;

namespace IxroVex.TormeraServerAPI
{
	/// <summary>
	/// The event channel of a session: events/poll hands back the events not yet delivered
	/// (a jData.events.EventList), waiting up to the given time for the first one.
	/// </summary>
	public class EventsAPI : TormeraServerBaseAPI
	{
		public const string Functionality = "events";

		protected EventsAPI(TormeraServerBaseAPI apiBase) : base(apiBase)
		{
		}

		public static EventList poll(int timeoutSeconds)
		{
			NameValueCollection query = HttpUtility.ParseQueryString(string.Empty);
			query.Add("timeout", timeoutSeconds.ToString());
			EventsAPI api = new EventsAPI(GET(Functionality, "events/poll", query));
			return api.Request() as EventList;
		}
	}
}
