using System;
using System.Collections.Generic;
using System.Linq;
using ManagedInterfaces;
using BelsaTra.Utils;

using ManagedConfig;

namespace IxroVex
{
    public class PowerManagement
    {
        public static PowerManagement Instance { get; private set; }

        static PowerManagement()
        {
            Instance = new PowerManagement();
        }

        private HashSet<string> sleepPreventersSet = new HashSet<string>();

        /// <summary>
        /// ES_CONTINUOUS keeps the state until the next call. Without the extra flags, the call
        /// clears an earlier sleep prevention.
        /// </summary>
        private void setExecutionState(bool preventSleep)
        {
            UInt32 flags = 0x80000000; // ES_CONTINUOUS

            if (preventSleep) //"wake up"
            {
                flags |= 0x00000003; //ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED; 
            } 

            // SetThreadExecutionState applies to the calling thread, so every call goes to the
            // same UI thread.
            UIDispatcher.BeginInvoke(new Action(() => Kernel32.SetThreadExecutionState(flags)));
        }

        /// <summary>
        /// Prevents any kind of system sleep during transfer operations (supports multiple simultaneous sleep preventers)
        /// </summary>
        /// <param name="prevent">control preventing sleep by setting to 'true', or allowing it again by setting to 'false'</param>
        /// <param name="id">identification of who wants to prevent sleep</param>
        public void preventSleep(bool prevent, string id)
        {
            lock (sleepPreventersSet)
            {
                bool? changeExecutionState = null; //only set execution if flag has to change

                if (prevent) //"wake up"
                {
                    if (sleepPreventersSet.Count == 0)
                    {
                        changeExecutionState = true;
                    }

                    sleepPreventersSet.Add(id);
                }
                else //don't "wake up"
                {
                    if (sleepPreventersSet.Contains(id))
                    {
                        sleepPreventersSet.Remove(id);

                        if (sleepPreventersSet.Count == 0)
                        {
                            changeExecutionState = false;
                        }
                    }
                }
                //	executed on GUI thread	

                if (changeExecutionState.HasValue)
                {                    
                    setExecutionState(changeExecutionState.Value);
                }
            }
        }

    }
}
