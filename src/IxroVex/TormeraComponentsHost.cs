using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace IxroVex
{
	/// <summary>
	/// Drives the program's components through their life: initializeComponent, getInterfaces,
	/// initializeBussinessLogic, startUp, notifications, uninitializeComponent. The kernel owns one;
	/// it holds no window, so it can also run without the GUI.
	/// </summary>
	public class TormeraComponentsHost
	{
		private readonly List<ITormeraComponent> components;

		public TormeraComponentsHost(IEnumerable<ITormeraComponent> components)
		{
			this.components = new List<ITormeraComponent>(components ?? new ITormeraComponent[0]);
		}

		public IReadOnlyList<ITormeraComponent> Components => components;

		public InterfacesCollector InterfacesCollector { get; } = new InterfacesCollector();

		/// <summary>
		/// The first component of the given type, or null.
		/// </summary>
		public T getComponent<T>() where T : class, ITormeraComponent
		{
			foreach (ITormeraComponent c in components)
			{
				T t = c as T;
				if (t != null)
					return t;
			}
			return null;
		}

		/// <summary>
		/// initializeComponent of all, then getInterfaces of all, then initializeBussinessLogic of
		/// all. False when one business logic could not be created (the others are still created).
		/// </summary>
		public bool initializeAll(ITormeraSettings settings, ITormeraInterfaces interfaces, bool appWasStartedByICE)
		{
			foreach (ITormeraComponent c in components)
			{
				c.initializeComponent(settings);
			}
			foreach (ITormeraComponent c in components)
			{
				c.getInterfaces(InterfacesCollector);
			}
			bool ok = true;
			foreach (ITormeraComponent c in components)
			{
				try
				{
					if (!c.initializeBussinessLogic(interfaces, appWasStartedByICE))
					{
						Logger.Instance().WriteLog(LogLevels.logERROR, "initializeBussinessLogic of " + c.GetType().Name + " returned false");
						ok = false;
					}
				}
				catch (Exception ex)
				{
					Logger.Instance().WriteLog(LogLevels.logERROR, "initializeBussinessLogic of " + c.GetType().Name + " failed: " + ex);
					ok = false;
				}
			}
			return ok;
		}

		/// <summary>
		/// startUp of every component; waits (at most the given time) until all have started.
		/// </summary>
		public void startAll(TimeSpan timeout)
		{
			List<Task> tasks = new List<Task>();
			foreach (ITormeraComponent c in components)
			{
				try
				{
					Task t = c.startUp();
					if (t != null)
						tasks.Add(t);
				}
				catch (Exception ex)
				{
					Logger.Instance().WriteLog(LogLevels.logERROR, "startUp of " + c.GetType().Name + " failed: " + ex);
				}
			}
			try
			{
				Task.WaitAll(tasks.ToArray(), timeout);
			}
			catch (AggregateException ex)
			{
				Logger.Instance().WriteLog(LogLevels.logERROR, "startUp of a component failed: " + ex.InnerException?.Message);
			}
		}

		public void notifyAll(ETormeraNotifications notification)
		{
			foreach (ITormeraComponent c in components)
			{
				try
				{
					c.onNotificationFromKernel(notification);
				}
				catch (Exception ex)
				{
					Logger.Instance().WriteLog(LogLevels.logERROR, "onNotificationFromKernel(" + notification + ") of " + c.GetType().Name + " failed: " + ex.Message);
				}
			}
		}

		public void uninitializeAll()
		{
			foreach (ITormeraComponent c in components)
			{
				try
				{
					c.uninitializeComponent();
				}
				catch (Exception ex)
				{
					Logger.Instance().WriteLog(LogLevels.logERROR, "uninitializeComponent of " + c.GetType().Name + " failed: " + ex.Message);
				}
			}
		}
	}
}
