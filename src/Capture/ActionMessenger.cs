/*
 * Combines status messages from several concurrent actions into one bindable string. A caller
 * takes a unique key from GetKeyToSendActionStatus, sends statuses under that key, and clears its
 * entry by sending a null or empty status. Each send updates a shared dictionary of keys and
 * statuses. It then rebuilds CurrentActionStatus and IsActive inside the callback given to
 * UIDispatcher.BeginInvoke.
 */
using ManagedInterfaces;
using BelsaTra.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Capture
{
    public class ActionMessenger : BindableObject
    {
        #region Properties

        public string CurrentActionStatus
        {
            get => currentActionStatus;
            protected set => SetAndNotify(ref currentActionStatus, value, nameof(CurrentActionStatus));
        }

        public bool IsActive
        {
            get => isActive;
            private set => SetAndNotify(ref isActive, value, nameof(IsActive));
        }

        #endregion

        #region Init

        public ActionMessenger()
        {

        }

        #endregion

        #region Handle

        /// <summary>
        /// Each call returns a fresh GUID string, so two actions share an entry only if a caller
        /// reuses a key.
        /// </summary>
        public string GetKeyToSendActionStatus()
        {
            return Guid.NewGuid().ToString();
        }

        public void SendActionStatus(string key, string status)
        {
            UIDispatcher.BeginInvoke(() =>
            {
                // Any exception from the dictionary calls, such as one for a null key, is
                // swallowed, and the combined status is still rebuilt below.
                try
                {
                    if (string.IsNullOrEmpty(status))
                    {
                        actionsDictionary.TryRemove(key, out string _);
                    }
                    else
                    {
                        actionsDictionary.TryAdd(key, status);

                        // If a entry already exists set its status value with the latest one
                        string tmp = string.Empty;
                        actionsDictionary.TryGetValue(key, out tmp);
                        actionsDictionary.TryUpdate(key, status, tmp);
                    }
                }
                catch (Exception) { }

                // Rebuilt from every entry after each change. Entries "Saving" and "Uploading"
                // give "Saving, Uploading" in the dictionary's enumeration order. An empty
                // dictionary gives an empty string, which makes IsActive false.
                var tmpStatus = string.Empty;
                if (actionsDictionary.Count > 0)
                {
                    var values = actionsDictionary.Values.ToList();
                    tmpStatus = string.Join(", ", values);
                }
                CurrentActionStatus = tmpStatus;
                IsActive = !string.IsNullOrEmpty(CurrentActionStatus);
            });
        }
        #endregion

        #region Members

        ConcurrentDictionary<string, string> actionsDictionary = new ConcurrentDictionary<string, string>();
        string currentActionStatus = string.Empty;
        bool isActive;

        #endregion
    }
}
