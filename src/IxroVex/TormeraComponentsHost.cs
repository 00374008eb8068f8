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
		/// "Component.step: message" of every step that failed.
		/// </summary>
		public List<string> Failures { get; } = new List<string>();

		private void fail(ITormeraComponent c, string step, Exception ex)
		{
			Failures.Add(c.GetType().Name + "." + step + ": " + (ex == null ? "returned false" : ex.GetType().Name + ": " + ex.Message));
			Logger.Instance().WriteLog(LogLevels.logERROR, step + " of " + c.GetType().Name + " failed: " + (ex == null ? "returned false" : ex.ToString()));
		}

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
		/// all. False when a step of one component failed (the others still go through every step).
		/// The failures are kept in <see cref="Failures"/>.
		/// </summary>
		public bool initializeAll(ITormeraSettings settings, ITormeraInterfaces interfaces, bool appWasStartedByICE)
		{
			bool ok = true;
			foreach (ITormeraComponent c in components)
			{
				try
				{
					c.initializeComponent(settings);
				}
				catch (Exception ex)
				{
					fail(c, "initializeComponent", ex);
					ok = false;
				}
			}
			foreach (ITormeraComponent c in components)
			{
				try
				{
					c.getInterfaces(InterfacesCollector);
				}
				catch (Exception ex)
				{
					fail(c, "getInterfaces", ex);
					ok = false;
				}
			}
			foreach (ITormeraComponent c in components)
			{
				try
				{
					if (!c.initializeBussinessLogic(interfaces, appWasStartedByICE))
					{
						fail(c, "initializeBussinessLogic", null);
						ok = false;
					}
				}
				catch (Exception ex)
				{
					fail(c, "initializeBussinessLogic", ex);
					ok = false;
				}
			}
			return ok;
		}

		/// <summary>
		/// startUp of every component. Their tasks are not waited for (a start task may need the
		/// calling UI thread); a failure is logged when its task ends.
		/// </summary>
		public void startAll()
		{
			foreach (ITormeraComponent c in components)
			{
				try
				{
					c.startUp()?.ContinueWith(t => Logger.Instance().WriteLog(LogLevels.logERROR, "startUp of " + c.GetType().Name + " failed: " + t.Exception.GetBaseException()),
						TaskContinuationOptions.OnlyOnFaulted);
				}
				catch (Exception ex)
				{
					Logger.Instance().WriteLog(LogLevels.logERROR, "startUp of " + c.GetType().Name + " failed: " + ex);
				}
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
