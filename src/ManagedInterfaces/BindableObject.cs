using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using BelsaTra.Utils;

namespace ManagedInterfaces
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the name a setter passes to Notify, or
    /// for every property at once through NotifyAll. SetAndNotify stores a new value and notifies
    /// only when the value really changed. UIDelayedNotify raises the notification later on the UI
    /// thread, for values that change on other threads.
    /// </summary>
    public abstract class BindableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for one property; an empty or null name tells the bindings that
        /// every property may have changed.
        /// </summary>
        protected void Notify(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged with an empty name, so bindings re-read all properties.
        /// </summary>
        protected void NotifyAll()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(string.Empty));
        }

        /// <summary>
        /// Stores value in field and, when it differs from the old value, notifies the property
        /// (by default the calling property). Returns whether the value changed.
        /// </summary>
        protected bool SetAndNotify<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            Notify(propertyName);
            return true;
        }

        /// <summary>
        /// Like SetAndNotify with one name, but notifies every given property (the changed one and
        /// those computed from it).
        /// </summary>
        protected bool SetAndNotify<T>(ref T field, T value, params string[] propertyNames)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            if (propertyNames != null)
            {
                foreach (string name in propertyNames)
                {
                    Notify(name);
                }
            }
            return true;
        }

        /// <summary>
        /// Names queued by UIDelayedNotify and not yet raised.
        /// </summary>
        private HashSet<string> pendingUINotifications;
        private readonly object pendingUINotificationsLock = new object();

        /// <summary>
        /// Raises PropertyChanged for the property on the UI thread, after the work queued there
        /// now. Several calls for the same name before it is raised give one notification.
        /// </summary>
        protected void UIDelayedNotify(string propertyName)
        {
            string key = propertyName ?? string.Empty;
            lock (pendingUINotificationsLock)
            {
                if (pendingUINotifications == null)
                {
                    pendingUINotifications = new HashSet<string>();
                }
                if (!pendingUINotifications.Add(key))
                {
                    return;
                }
            }
            UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
            {
                lock (pendingUINotificationsLock)
                {
                    pendingUINotifications.Remove(key);
                }
                Notify(propertyName);
            }));
        }

        /// <summary>
        /// Like SetAndNotify with a name, the property given as an expression (() => Property).
        /// </summary>
        protected bool SetAndNotify<T>(ref T field, T value, Expression<Func<T>> propertyExpression)
        {
            return SetAndNotify(ref field, value, PropertyName(propertyExpression));
        }

        /// <summary>
        /// The name of the property in an expression such as () => Property.
        /// </summary>
        protected static string PropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null)
            {
                throw new ArgumentNullException("propertyExpression");
            }
            Expression body = propertyExpression.Body;
            UnaryExpression unary = body as UnaryExpression;
            if (unary != null)
            {
                body = unary.Operand;
            }
            MemberExpression member = body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression must name a property, e.g. () => Property.", "propertyExpression");
            }
            return member.Member.Name;
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
