using System;
using ManagedInterfaces;

namespace IxroVex
{
	/// <summary>
	/// The decisions of the features validator without any dialog: what FeatureLimitations says for
	/// the licences the licence manager holds. Enabled features are allowed, Limited ones until their
	/// demo counter reaches the demo limit, time- and size-limited ones up to their limit; all others
	/// are refused.
	/// </summary>
	public static class FeatureRules
	{
		public static FeatureLimitationType Limitation(EnumTormeraFeatures feature)
		{
			return FeatureLimitations.Instance.getCurrentFeatureLimitation(feature);
		}

		public static bool IsAllowed(EnumTormeraFeatures feature)
		{
			switch (Limitation(feature))
			{
				case FeatureLimitationType.Enabled:
					return true;
				case FeatureLimitationType.Limited:
					return !IsDemoLimitReached(feature);
				case FeatureLimitationType.Timelimit:
				case FeatureLimitationType.Sizelimit:
					// usable, but cut at the demo limit (TimeLimit/SizeLimit)
					return true;
				default:
					return false;
			}
		}

		public static bool IsVisible(EnumTormeraFeatures feature)
		{
			FeatureLimitationType lim = Limitation(feature);
			return lim != FeatureLimitationType.Invisible && lim != FeatureLimitationType.Undefined;
		}

		public static bool IsLimited(EnumTormeraFeatures feature)
		{
			FeatureLimitationType lim = Limitation(feature);
			return lim == FeatureLimitationType.Limited || lim == FeatureLimitationType.Timelimit || lim == FeatureLimitationType.Sizelimit;
		}

		public static bool IsDemoLimitReached(EnumTormeraFeatures feature)
		{
			uint limit = FeatureLimitations.Instance.getDemoLimit(feature);
			if (limit == 0)
				return false;
			uint counter = 0;
			FeatureLimitations.Instance.getDemoCounter(feature, ref counter);
			return counter >= limit;
		}

		/// <summary>
		/// Counts uses of a Limited feature; true when the demo limit is reached afterwards.
		/// </summary>
		public static bool IncrementDemoCounter(EnumTormeraFeatures feature, int value)
		{
			if (Limitation(feature) != FeatureLimitationType.Limited)
				return false;
			uint counter = 0;
			FeatureLimitations.Instance.getDemoCounter(feature, ref counter);
			long newValue = Math.Max(0L, (long)counter + value);
			FeatureLimitations.Instance.setDemoCounter(feature, (uint)Math.Min(uint.MaxValue, newValue));
			return IsDemoLimitReached(feature);
		}

		/// <summary>
		/// Seconds a time-limited feature may run; 0 means no limit.
		/// </summary>
		public static int TimeLimit(EnumTormeraFeatures feature)
		{
			if (Limitation(feature) != FeatureLimitationType.Timelimit)
				return 0;
			return (int)Math.Min(int.MaxValue, FeatureLimitations.Instance.getDemoLimit(feature));
		}

		/// <summary>
		/// Bytes a size-limited feature may produce; 0 means no limit.
		/// </summary>
		public static int SizeLimit(EnumTormeraFeatures feature)
		{
			if (Limitation(feature) != FeatureLimitationType.Sizelimit)
				return 0;
			return (int)Math.Min(int.MaxValue, FeatureLimitations.Instance.getDemoLimit(feature));
		}
	}
}
