/*
 * Buffers server events per resource and releases them by revision. Registering a listener for a
 * resource hooks InternalHandler into TormeraEventsFacade under this manager's functionality, and
 * incoming LivingAPIEventBase events are routed by their resource to an EventsHost. Events at the
 * host's current revision go straight to the UI dispatcher, newer ones wait until SetRevision
 * raises the revision and Process or ProcessAll releases them, and older ones are discarded.
 * EventInfo is a separate record of an event list or message body, stamped with time and thread.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using jData.events;
using jData.media;
using BelsaTra.Utils;

namespace IxroVex.TormeraEvents
{

    /// <summary>
    /// Snapshot taken at construction: Time and ThreadName come from the moment and thread that
    /// build it, and only one of EventList or MessageBody is set, the other staying null.
    /// </summary>
    public class EventInfo
    {
        public DateTime Time { get; } = DateTime.UtcNow;
        /// <summary>
        /// Falls back to the managed thread id as text when the thread has no name, so the value is
        /// never empty.
        /// </summary>
        public string ThreadName { get; } = String.IsNullOrEmpty(System.Threading.Thread.CurrentThread.Name) ? System.Threading.Thread.CurrentThread.ManagedThreadId.ToString() : System.Threading.Thread.CurrentThread.Name;
        public EventList EventList { get; }

        public EventInfo(EventList eventList)
        {
            EventList = eventList;
        }

        public EventInfo(string messageBody)
        {
            MessageBody = messageBody;
        }

        public String MessageBody { get;}
    }
    public class EventsManager
    {
        string functionality;
        /// <summary>
        /// One host per resource; adding a resource again replaces its host, discarding buffered
        /// events and resetting its revision to -1.
        /// </summary>
        Dictionary<String, EventsHost> eventsDictionary = new Dictionary<string, EventsHost>();

        public EventsManager(String functionality)
        {
            this.functionality = functionality;
        }

        public void AddMessageListener(String resource, MessageEventDelegate listener)
        {
            eventsDictionary[resource] = new EventsHost(listener);
            // The same InternalHandler serves all resources of this manager; routing happens later
            // by the event's resource field.
            TormeraEventsFacade.Instance.AddMessageListener(functionality, resource, InternalHandler);
        }

        public void SetRevision(String resource, int revision)
        {
            if(eventsDictionary.ContainsKey(resource))
            {
                eventsDictionary[resource].CurrentRevision = revision;
            }
        }

        public int GetRevision(String resource)
        {
            if(eventsDictionary.ContainsKey(resource))
            {
                return eventsDictionary[resource].CurrentRevision;
            }
            // Same value as a new host's starting revision, so an unknown resource and an
            // untouched one look alike.
            return -1;
        }

        void InternalHandler(TormeraAPIEventBase tormeraEvent)
        {
            LivingAPIEventBase e = tormeraEvent as LivingAPIEventBase;
            // Events of any other type are ignored, as are events for resources with no listener.
            if(null == e)
                return;
            if(eventsDictionary.ContainsKey(e.resource))
            {
                eventsDictionary[e.resource].AddEvent(e);
            }
        }
            

        /// <summary>
        /// Releases pending events for every resource, with callbacks on the calling thread.
        /// </summary>
        public void ProcessAll()
        {
            foreach(EventsHost host in eventsDictionary.Values)
            {
                host.ProcessEvents();
            }

        }

        public void Process(String resource)
        {
            if(eventsDictionary.ContainsKey(resource))
            {
                eventsDictionary[resource].ProcessEvents();
            }
        }

        class EventsHost
        {
            MessageEventDelegate action;
            List<LivingAPIEventBase> events = new List<LivingAPIEventBase>();
            /// <summary>
            /// Starts at -1, so until SetRevision is called any event with revision 0 or more is
            /// buffered rather than delivered.
            /// </summary>
            public int CurrentRevision { get; set; } = -1;

            public EventsHost(MessageEventDelegate action)
            {
                this.action = action;
            }

            public void AddEvent(LivingAPIEventBase e)
            {
                if(e.revision == CurrentRevision)
                {
                    // Current revision: delivered at once, but queued onto the UI dispatcher
                    // rather than run on the arriving thread.
                    UIDispatcher.BeginInvoke((Action)(() =>
                    {
                        action.Invoke(e);
                    }));
                }
                else if(e.revision > CurrentRevision)
                {
                    // Newer revision is held until the revision catches up. Example: at revision 3
                    // an event with revision 5 waits here and, after SetRevision(5) and Process,
                    // is invoked; an event with revision 2 matches neither branch and is dropped.
                    lock (events)
                    {
                        events.Add(e);
                        
                    }
                    
                }
            }

            /// <summary>
            /// First drops buffered events below CurrentRevision, then invokes those equal to it on
            /// the calling thread. Invoked events leave the buffer, so a repeat call at the same
            /// revision does not invoke them again.
            /// </summary>
            public void ProcessEvents()
            {
                List<LivingAPIEventBase> calledback;
                lock (events)
                {
                    events.RemoveAll(e => e.revision < CurrentRevision);
                    calledback = events.Where(e => e.revision == CurrentRevision).ToList();
                    // delivered once: a later call at the same revision must not apply them again
                    events.RemoveAll(e => e.revision == CurrentRevision);
                }
                // Callbacks run after the lock is released, so other threads adding events are not
                // held up while listeners work.
                calledback.ForEach((e) => 
                {
                    action.Invoke(e);
                });
            }
        }
    }
}
