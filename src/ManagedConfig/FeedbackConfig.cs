using System;
using System.Collections.Generic;
using BelsaTra.BaseServicesNet;

namespace ManagedConfig
{
    /// <summary>
    /// Typed view over the Feedback keys: the feedback survey addresses and the counters sent with
    /// them; live through Instance or a loaded snapshot otherwise.
    /// </summary>
    public class FeedbackConfig
    {
        private IConfig config;
        private bool onlineMode;

        public const string key_Url_UserFeedback = "MACHINE.Feedback.Url_UserFeedback";
        public const string key_Url_PostSessionFeedback = "MACHINE.Feedback.Url_PostSessionFeedback";
        public const string key_SurveyToken = "USER.Feedback.SurveyToken";
        public const string key_SoftUsageCounter = "USER.Feedback.SoftUsageCounter";

        private string value_Url_UserFeedback;
        private string value_Url_PostSessionFeedback;
        private string value_SurveyToken;
        private int value_SoftUsageCounter;

        static FeedbackConfig()
        {
            Instance = new FeedbackConfig(true);
        }

        public static FeedbackConfig Instance { get; private set; }

        private HashSet<string> mySections = new HashSet<string>();

        /// <summary>
        /// Live mode (Instance) reads and writes the store on every access; a snapshot loads in
        /// the constructor, so it must follow RegisterConfigValues, and keeps changes until
        /// SaveToConfig.
        /// </summary>
        public FeedbackConfig(bool onlineMode = false)
        {
            config = Config.Instance;
            this.onlineMode = onlineMode;

            if (!onlineMode)
            {
                LoadFromConfig();
            }
        }

        /// <summary>
        /// Registers every key with its default; ResetToDefaults must be kept in step with these
        /// values.
        /// </summary>
        public void RegisterConfigValues()
        {
            Config.Instance.Register(key_Url_UserFeedback, "http://feedback.example/survey");
            AddMyKey(key_Url_UserFeedback);
            Config.Instance.Register(key_Url_PostSessionFeedback, "");
            AddMyKey(key_Url_PostSessionFeedback);
            Config.Instance.Register(key_SurveyToken, "");
            AddMyKey(key_SurveyToken);
            Config.Instance.Register(key_SoftUsageCounter, 0);
            AddMyKey(key_SoftUsageCounter);
        }

        /// <summary>
        /// Survey the user opens from the help menu; the language is appended as a path segment.
        /// </summary>
        public string Url_UserFeedback
        {
            get
            {
                if (onlineMode)
                {
                    value_Url_UserFeedback = config.GetString(key_Url_UserFeedback);
                }
                return value_Url_UserFeedback;
            }
            set
            {
                value_Url_UserFeedback = value;
                if (onlineMode)
                {
                    config.Set(key_Url_UserFeedback, value_Url_UserFeedback);
                }
            }
        }

        /// <summary>
        /// Survey opened after a beta session; empty turns it off.
        /// </summary>
        public string Url_PostSessionFeedback
        {
            get
            {
                if (onlineMode)
                {
                    value_Url_PostSessionFeedback = config.GetString(key_Url_PostSessionFeedback);
                }
                return value_Url_PostSessionFeedback;
            }
            set
            {
                value_Url_PostSessionFeedback = value;
                if (onlineMode)
                {
                    config.Set(key_Url_PostSessionFeedback, value_Url_PostSessionFeedback);
                }
            }
        }

        public string SurveyToken
        {
            get
            {
                if (onlineMode)
                {
                    value_SurveyToken = config.GetString(key_SurveyToken);
                }
                return value_SurveyToken;
            }
            set
            {
                value_SurveyToken = value;
                if (onlineMode)
                {
                    config.Set(key_SurveyToken, value_SurveyToken);
                }
            }
        }

        /// <summary>
        /// Number of starts counted for the survey.
        /// </summary>
        public int SoftUsageCounter
        {
            get
            {
                if (onlineMode)
                {
                    value_SoftUsageCounter = config.GetInt(key_SoftUsageCounter);
                }
                return value_SoftUsageCounter;
            }
            set
            {
                value_SoftUsageCounter = value;
                if (onlineMode)
                {
                    config.Set(key_SoftUsageCounter, value_SoftUsageCounter);
                }
            }
        }

        private void LoadFromConfig()
        {
            value_Url_UserFeedback = config.GetString(key_Url_UserFeedback);
            value_Url_PostSessionFeedback = config.GetString(key_Url_PostSessionFeedback);
            value_SurveyToken = config.GetString(key_SurveyToken);
            value_SoftUsageCounter = config.GetInt(key_SoftUsageCounter);
        }

        /// <summary>
        /// Writes every field, so a stale snapshot also overwrites values it never touched.
        /// </summary>
        public void SaveToConfig()
        {
            config.Set(key_Url_UserFeedback, value_Url_UserFeedback);
            config.Set(key_Url_PostSessionFeedback, value_Url_PostSessionFeedback);
            config.Set(key_SurveyToken, value_SurveyToken);
            config.Set(key_SoftUsageCounter, value_SoftUsageCounter);
        }

        /// <summary>
        /// Setter-based, so live mode persists the reset at once and a snapshot waits for
        /// SaveToConfig.
        /// </summary>
        public void ResetToDefaults()
        {
            Url_UserFeedback = "http://feedback.example/survey";
            Url_PostSessionFeedback = "";
            SurveyToken = "";
            SoftUsageCounter = 0;
        }

        private void AddMyKey(string key)
        {
            string section, sub;
            if (ConfigChangeEventArgs.SplitKey(key, out section, out sub))
            {
                mySections.Add(section.ToUpper());
            }
        }

        /// <summary>
        /// A case-insensitive prefix match against registered sections; null or empty is never
        /// mine.
        /// </summary>
        public bool IsKeyMine(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            string theKey = key.ToUpper();
            foreach (string startsWithKey in mySections)
            {
                if (theKey.StartsWith(startsWithKey))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
