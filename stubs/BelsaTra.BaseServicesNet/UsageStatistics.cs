// Replaces BelsaTra.BaseServicesNet.UsageStatistics of the maker's BaseServicesNet library: the program's usage
// report. Values are reported by key: Report sets a value, AppendReport appends one to a list, IncrementReport
// counts up, ReportAggregateValue keeps count/sum/min/max of a measured value. The report is kept in
// <local app data>/BelsaTra/Tormera/UsageStatistics.json (FilePath, settable) and survives restarts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelsaTra.Utils;
using Newtonsoft.Json;

namespace BelsaTra.BaseServicesNet
{
    public static class UsageStatistics
    {
        public class Aggregate
        {
            public long Count;
            public long Sum;
            public long Min;
            public long Max;

            public double Average
            {
                get { return Count == 0 ? 0 : (double)Sum / Count; }
            }
        }

        private class Data
        {
            public Dictionary<string, string> Values = new Dictionary<string, string>();
            public Dictionary<string, List<string>> Lists = new Dictionary<string, List<string>>();
            public Dictionary<string, long> Counters = new Dictionary<string, long>();
            public Dictionary<string, Aggregate> Aggregates = new Dictionary<string, Aggregate>();
        }

        private static readonly object sync = new object();
        private static Data data;
        private static string filePath;

        public static string FilePath
        {
            get
            {
                lock (sync)
                {
                    if (string.IsNullOrEmpty(filePath))
                        filePath = Path.Combine(GenUtils.LocalAppDataRoot, "UsageStatistics.json");
                    return filePath;
                }
            }
            set
            {
                lock (sync)
                {
                    filePath = value;
                    data = null;
                }
            }
        }

        private static Data Current
        {
            get
            {
                if (data == null)
                {
                    data = new Data();
                    try
                    {
                        if (File.Exists(FilePath))
                            data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(FilePath)) ?? new Data();
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance().WriteLog(LogLevels.logWARN, "UsageStatistics: cannot read " + FilePath + ": " + ex.Message);
                    }
                }
                return data;
            }
        }

        private static void Save()
        {
            try
            {
                string dir = Path.GetDirectoryName(FilePath);
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(data, Formatting.Indented));
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.logWARN, "UsageStatistics: cannot write " + FilePath + ": " + ex.Message);
            }
        }

        /// <summary>Sets the value of the key.</summary>
        public static void Report(string key, string value)
        {
            if (string.IsNullOrEmpty(key))
                return;
            lock (sync)
            {
                Current.Values[key] = value ?? string.Empty;
                Save();
            }
        }

        /// <summary>Appends the value to the key's list.</summary>
        public static void AppendReport(string key, string value)
        {
            if (string.IsNullOrEmpty(key))
                return;
            lock (sync)
            {
                List<string> list;
                if (!Current.Lists.TryGetValue(key, out list))
                    Current.Lists[key] = list = new List<string>();
                list.Add(value ?? string.Empty);
                Save();
            }
        }

        /// <summary>Adds the step to the key's counter.</summary>
        public static void IncrementReport(string key, int step)
        {
            if (string.IsNullOrEmpty(key))
                return;
            lock (sync)
            {
                long count;
                Current.Counters.TryGetValue(key, out count);
                Current.Counters[key] = count + step;
                Save();
            }
        }

        /// <summary>Adds a measured value to the key's count, sum, minimum and maximum.</summary>
        public static void ReportAggregateValue(string key, int value)
        {
            if (string.IsNullOrEmpty(key))
                return;
            lock (sync)
            {
                Aggregate agg;
                if (!Current.Aggregates.TryGetValue(key, out agg))
                    Current.Aggregates[key] = agg = new Aggregate { Min = value, Max = value };
                agg.Count++;
                agg.Sum += value;
                agg.Min = Math.Min(agg.Min, value);
                agg.Max = Math.Max(agg.Max, value);
                Save();
            }
        }
    }
}
