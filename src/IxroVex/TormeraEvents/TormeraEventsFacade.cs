using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using jData.events;
using IxroVex.TormeraServerAPI;
using BelsaTra.Utils;

namespace IxroVex.TormeraEvents
{
	/// <summary>
	/// How server events reach the program: a background reader asks the server for the events of
	/// the current session (events/poll, answered with a jData.events.EventList) and hands each
	/// event to the listeners registered for its functionality and resource.
	/// A resource event (LivingAPIEventBase) goes to the listeners of its functionality and
	/// resource (a listener registered with a null resource gets all resources); any other event
	/// goes to every listener of its functionality. GetMultipleLocalTracks goes to the local
	/// tracks listener.
	/// </summary>
	public class TormeraEventsFacade
	{
		public static TormeraEventsFacade Instance { get; } = new TormeraEventsFacade();

		private class Listener
		{
			public string Functionality;
			public string Resource;
			public MessageEventDelegate Handler;
		}

		private readonly List<Listener> listeners = new List<Listener>();
		private Action<GetMultipleLocalTracks> localTracksListener;
		private Thread pollThread;
		private volatile bool running;

		/// <summary>
		/// How long the server may hold one poll open, in seconds.
		/// </summary>
		public int PollTimeoutSeconds { get; set; } = 20;

		private TormeraEventsFacade()
		{
		}

		/// <summary>
		/// The same handler for the same functionality and resource is registered only once.
		/// </summary>
		public void AddMessageListener(string functionality, string resource, MessageEventDelegate listener)
		{
			if (listener == null)
				return;
			lock (listeners)
			{
				if (listeners.Any(l => l.Functionality == functionality && l.Resource == resource && l.Handler == listener))
					return;
				listeners.Add(new Listener { Functionality = functionality, Resource = resource, Handler = listener });
			}
		}

		public void RemoveMessageListener(string functionality, string resource, MessageEventDelegate listener)
		{
			lock (listeners)
			{
				listeners.RemoveAll(l => l.Functionality == functionality && l.Resource == resource && l.Handler == listener);
			}
		}

		/// <summary>
		/// A null listener removes the current one.
		/// </summary>
		public void setGetLocalTracksEventsListener(Action<GetMultipleLocalTracks> listener)
		{
			localTracksListener = listener;
		}

		/// <summary>
		/// Starts the background reader (once).
		/// </summary>
		public void Start()
		{
			lock (listeners)
			{
				if (running)
					return;
				running = true;
				pollThread = new Thread(pollLoop) { IsBackground = true, Name = "TormeraEventsPoll" };
				pollThread.Start();
			}
		}

		public void Stop()
		{
			running = false;
		}

		public bool IsRunning => running;

		private void pollLoop()
		{
			while (running)
			{
				bool ok = false;
				try
				{
					if (TormeraServerBaseAPI.GetCurrentSession() != null)
					{
						DateTime started = DateTime.UtcNow;
						EventList list = EventsAPI.poll(PollTimeoutSeconds);
						if (list != null)
						{
							dispatch(list);
							// a server that answers an empty list at once is asked again a bit later
							ok = (list.events != null && list.events.Count > 0) || (DateTime.UtcNow - started).TotalMilliseconds >= 500;
						}
					}
				}
				catch (Exception ex)
				{
					Logger.Instance().WriteLog(LogLevels.logERROR, "TormeraEventsFacade poll failed: " + ex.Message);
					TormeraServerBaseAPI.DebugInfoAction?.Invoke(new EventInfo(ex.Message));
				}
				if (!ok && running)
				{
					Thread.Sleep(1000);
				}
			}
		}

		/// <summary>
		/// Hands every event of the list to its listeners (on the calling thread).
		/// </summary>
		public void dispatch(EventList eventList)
		{
			if (eventList == null || eventList.events == null)
				return;
			TormeraServerBaseAPI.DebugInfoAction?.Invoke(new EventInfo(eventList));
			foreach (TormeraAPIEventBase e in eventList.events)
			{
				dispatch(e);
			}
		}

		public void dispatch(TormeraAPIEventBase e)
		{
			if (e == null)
				return;

			GetMultipleLocalTracks localTracks = e as GetMultipleLocalTracks;
			if (localTracks != null)
			{
				localTracksListener?.Invoke(localTracks);
				return;
			}

			List<Listener> targets;
			LivingAPIEventBase living = e as LivingAPIEventBase;
			lock (listeners)
			{
				targets = listeners.Where(l =>
					(e.functionality == null || l.Functionality == null || l.Functionality == e.functionality)
					&& (living == null || l.Resource == null || l.Resource == living.resource)).ToList();
			}
			foreach (Listener l in targets)
			{
				try
				{
					l.Handler(e);
				}
				catch (Exception ex)
				{
					Logger.Instance().WriteLog(LogLevels.logERROR, "TormeraEventsFacade listener failed for " + e.GetType().Name + ": " + ex);
				}
			}
		}
	}
}
