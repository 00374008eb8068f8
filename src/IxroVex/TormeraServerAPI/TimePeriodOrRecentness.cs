using System.Collections.Specialized;

namespace IxroVex.TormeraServerAPI
{
	/// <summary>
	/// The charts choice of a request: either a time period (a year or a decade, sent as a path
	/// segment "timeperiod") or a recentness (hot, popular, evergreen, sent as the "recentness"
	/// parameter). An empty choice means all years.
	/// </summary>
	public class TimePeriodOrRecentness
	{
		public bool IsTimePeriod { get; private set; }

		/// <summary>
		/// The year/decade or the recentness text.
		/// </summary>
		public string Value { get; private set; }

		public TimePeriodOrRecentness(bool isTimePeriod, string value)
		{
			IsTimePeriod = isTimePeriod;
			Value = value;
		}

		/// <summary>
		/// The time period, or "year_all" when this is a recentness or empty.
		/// </summary>
		public string getTimePeriodOrYearAll()
		{
			return IsTimePeriod && !string.IsNullOrEmpty(Value) ? Value : ArtistBrowserAPI.YEAR_ALL;
		}

		/// <summary>
		/// Adds "recentness" when this is a recentness.
		/// </summary>
		public void addRecentnessToParams(NameValueCollection parms)
		{
			if (!IsTimePeriod && !string.IsNullOrEmpty(Value))
			{
				parms.Set("recentness", Value);
			}
		}

		/// <summary>
		/// Adds "timeperiod" or "recentness", whichever this is.
		/// </summary>
		public void addTimePeriod_OR_Recentness(NameValueCollection parms)
		{
			if (string.IsNullOrEmpty(Value))
				return;
			parms.Set(IsTimePeriod ? "timeperiod" : "recentness", Value);
		}

		public override string ToString()
		{
			return (IsTimePeriod ? "timeperiod=" : "recentness=") + Value;
		}
	}
}
