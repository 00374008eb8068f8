// Replaces BelsaTra.Utils.PropertyChangedHelper of the maker's BelsaTra.Utils library.
using System;
using System.ComponentModel;
using System.Linq;

namespace BelsaTra.Utils
{
    public static class PropertyChangedHelper
    {
        /// <summary>
        /// Runs the action now and again each time the source reports a change of one of the named properties
        /// (any property when no name is given). Returns the handler, so it can be removed again.
        /// </summary>
        public static PropertyChangedEventHandler IfPropertyChanged(INotifyPropertyChanged source, Action action, params string[] propertyNames)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (action == null)
                throw new ArgumentNullException("action");
            PropertyChangedEventHandler handler = (s, e) =>
            {
                if (propertyNames == null || propertyNames.Length == 0 || string.IsNullOrEmpty(e.PropertyName) || propertyNames.Contains(e.PropertyName))
                    action();
            };
            source.PropertyChanged += handler;
            action();
            return handler;
        }
    }
}
