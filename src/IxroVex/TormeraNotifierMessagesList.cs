/*
 * Queues and sends WM_COPYDATA messages to the notifier's window. The Report methods build a
 * COPYDATASTRUCT whose dwData is a registered id and whose cbData is a small argument, or a byte
 * count when lpData points to an unmanaged buffer. They add it to a list under operationalLock.
 * The operational thread calls sendNextMessage, which pops the oldest entry, sends it with the
 * main window as sender and frees its buffer. The target handle is kept apart under lock(this),
 * set by SetAudialNotifierWnd and cleared by InvalidateTormeraTrayWnd. Close frees what is left
 * and makes later posts free their data instead of queueing.
 */
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace IxroVex
{
    class TormeraNotifierMessagesList
    {
        private static uint WM_STARTUP_COMPLETE = User32.RegisterWindowMessage("WM_STARTUP_COMPLETE");
        private static uint WM_SHUTTING_DOWN = User32.RegisterWindowMessage("WM_SHUTTING_DOWN");
        private static uint WM_PLAYER_FUNCTION_AVAILABLE = User32.RegisterWindowMessage("WM_PLAYER_FUNCTION_AVAILABLE");
        private static uint WM_STOP_ALL_AVAILABLE = User32.RegisterWindowMessage("WM_STOP_ALL_AVAILABLE");
        private static uint WM_CLOSE_TORMERA_TRAY = User32.RegisterWindowMessage("WM_CLOSE_TORMERA_TRAY");
        private static uint WM_TORMERA_ACCOUNT_CHANGED = User32.RegisterWindowMessage("WM_TORMERA_ACCOUNT_CHANGED");
        private static uint WM_TORMERA_LICENSE_CHANGED = User32.RegisterWindowMessage("WM_TORMERA_LICENSE_CHANGED");

        /// <summary>
        /// Sent as the sender of every message; while it is zero, sendMessage sends nothing.
        /// </summary>
        public TormeraNotifierMessagesList(IntPtr mainWndHandle)
        {
            this.mainWndHandle = mainWndHandle;
        }

        // return has next message
        public bool sendNextMessage()
        {
            // Returns true whenever an entry was popped, even if the send was skipped or failed;
            // FreeHGlobal does nothing for the zero lpData of simple messages.
            Win32Structures.COPYDATASTRUCT copyDataStruct = new Win32Structures.COPYDATASTRUCT();
            if (popMessage(ref copyDataStruct))
            {
                sendMessage(copyDataStruct);
                Marshal.FreeHGlobal(copyDataStruct.lpData);
                return true;
            }
            return false;
        }

        public void ReportStartupComplete()
        {
            Logger.kernelLog.Info("Sending WM_STARTUP_COMPLETE message to TormeraNotifier...");
            postMessage(simpleMessage(WM_STARTUP_COMPLETE));
        }

        // 0 = false (will not enable 'Stop all' tray menu item)
        // 1 = true (will enable 'Stop all' tray menu item)
        public void ReportStopAllAvailableState()
        {
            Logger.kernelLog.Info("Sending WM_STOP_ALL_AVAILABLE message to TormeraNotifier...");
            // The flag is read when the message is posted, not when it is sent.
            postMessage(simpleMessage(WM_STOP_ALL_AVAILABLE, MainWndCommands.Instance.StopAllCommandAvailable ? 1 : 0));
        }

        public void ReportLicenseChanged()
        {
            Logger.kernelLog.Info("Sending WM_TORMERA_LICENSE_CHANGED message to TormeraNotifier...");
            postMessage(simpleMessage(WM_TORMERA_LICENSE_CHANGED));
        }

        public void ReportAccountChanged()
        {
            Logger.kernelLog.Info("Sending WM_TORMERA_ACCOUNT_CHANGED message to TormeraNotifier...");
            postMessage(simpleMessage(WM_TORMERA_ACCOUNT_CHANGED));
        }

        public void ReportShutDown()
        {
            Logger.kernelLog.Info("Sending WM_SHUTTING_DOWN message to TormeraNotifier...");
            postMessage(simpleMessage(WM_SHUTTING_DOWN));
        }

        public void ReportPlayerFunctionsAvailability()
        {
            GlobalPlayer.PlayerCommandState controlState
                = GlobalPlayer.GlobalPlayerControlsDataModel.Instance.PlayerCommandState;

            // Six bytes in a fixed order (play, stop, pause, next, previous, paused), each 0 or 1;
            // only Play enabled and not paused gives {1,0,0,0,0,0}.
            byte[] playerCommandsMask = { 
                (byte)(controlState.PlayCommandEnabled ? 1 : 0), 
                (byte)(controlState.StopCommandEnabled ? 1 : 0),
                (byte)(controlState.PauseCommandEnabled ? 1 : 0),
                (byte)(controlState.NextCommandEnabled ? 1 : 0),
                (byte)(controlState.PreviousCommandEnabled ? 1 : 0),
                (byte)(controlState.IsPaused ? 1 : 0)
            };

            Win32Structures.COPYDATASTRUCT copyDataStruct = simpleMessage(WM_PLAYER_FUNCTION_AVAILABLE);
            // Here cbData is the byte count of the buffer, equal to the mask's length.
            copyDataStruct.cbData = 6;
            // The queue entry owns this buffer; sendNextMessage frees it after sending, or Close
            // or postMessage frees it once the list is gone.
            copyDataStruct.lpData = Marshal.AllocHGlobal(copyDataStruct.cbData);

            Marshal.Copy(playerCommandsMask, 0, copyDataStruct.lpData, copyDataStruct.cbData);

            Logger.kernelLog.Info("Sending WM_PLAYER_FUNCTION_AVAILABLE message to TormeraNotifier...");
            postMessage(copyDataStruct);
        }

        public void SendNotifierCloseCommand()
        {
            Logger.kernelLog.Info("Sending WM_CLOSE_TORMERA_TRAY message to TormeraNotifier...");
            // Sent at once on the caller's thread, bypassing the queue; it carries no buffer, so
            // nothing needs freeing.
            sendMessage(simpleMessage(WM_CLOSE_TORMERA_TRAY));
        }

        /// <summary>
        /// simpleMessage(WM_STOP_ALL_AVAILABLE, 1) gives dwData set to that id, cbData 1 and lpData
        /// zero, so cbData is an argument here, not a size.
        /// </summary>
        private Win32Structures.COPYDATASTRUCT simpleMessage(uint msg, int data = 0)
        {
            Win32Structures.COPYDATASTRUCT info = new Win32Structures.COPYDATASTRUCT();
            info.dwData = (IntPtr)msg;
            info.cbData = data;
            info.lpData = IntPtr.Zero;
            return info;
        }

        private void freeMessageData(Win32Structures.COPYDATASTRUCT data)
        {
            Marshal.FreeHGlobal(data.lpData);
        }

        private IntPtr mainWndHandle = IntPtr.Zero;

        /// <summary>
        /// Guards m_listCopyStruct between the posting threads and the operational thread.
        /// </summary>
        private object operationalLock = new object();

        /// <summary>
        /// Oldest entry first; null after Close.
        /// </summary>
        private List<Win32Structures.COPYDATASTRUCT> m_listCopyStruct = new List<Win32Structures.COPYDATASTRUCT>();

        /// ********************** Application on main thread ***************************
        /// 

        // message owner should own data pointer/structure until message
        // is popped by pop and handled (use info 1st argument to differentiate owners)
        private void postMessage(Win32Structures.COPYDATASTRUCT data)
        {
            lock (operationalLock)
            {
                // After Close the list is null, so the message is dropped and its buffer freed at
                // once.
                if (m_listCopyStruct != null)
                {
                    m_listCopyStruct.Add(data);
                }
                else
                {
                    freeMessageData(data);
                }
            }
        }


        private bool popMessage(ref Win32Structures.COPYDATASTRUCT data)
        {
            lock (operationalLock)
            {
                // The null-conditional makes a closed list count as empty; taking index 0 keeps
                // the order in which entries were posted.
                if (m_listCopyStruct?.Count > 0)
                {
                    data = m_listCopyStruct[0];
                    m_listCopyStruct.RemoveAt(0);
                    return true;
                }
            }
            return false;
        }

        /// ********************** Operational thread ***************************
        ///        

        private IntPtr m_hTormeraTrayWnd = IntPtr.Zero;

        public void SetAudialNotifierWnd(IntPtr hWnd)
        {
            // Uses lock(this) rather than operationalLock, so handle updates never wait on queue
            // operations.
            lock (this)
            {
                m_hTormeraTrayWnd = hWnd;
            }
        }

        private IntPtr GetTormeraTrayWnd()
        {
            lock (this)
            {
                return m_hTormeraTrayWnd;
            }
        }

        public void InvalidateTormeraTrayWnd()
        {
            lock (this)
            {
                m_hTormeraTrayWnd = IntPtr.Zero;
            }
        }

        private void sendMessage(Win32Structures.COPYDATASTRUCT copyDataStruct)
        {
            // The handle is read once per send; if either handle is zero the message is only
            // logged and never retried.
            IntPtr hwnd = GetTormeraTrayWnd();
            if (mainWndHandle == IntPtr.Zero)
            {
                Logger.kernelLog.Error("SendMessage: Tormera main window handle is NULL");
                return;
            }
            if (hwnd == IntPtr.Zero)
            {
                Logger.kernelLog.Error("SendMessage: Notifier window handle is NULL");
                return;
            }

            // A zero result is logged as an error; the message is not queued again either way.
            if (IntPtr.Zero == ProcessUtils.SendCopyDataMessage(hwnd, mainWndHandle, copyDataStruct))
            {
                Logger.kernelLog.Error("Error sending message to TormeraNotifier");
            }
            else
            {
                Logger.kernelLog.Debug("Message successfully sent to TormeraNotifier");
            }

        }

        public void Close()
        {
            // Frees every buffer still queued; afterwards postMessage frees instead of queueing
            // and popMessage returns false.
            lock (operationalLock)
            {
                m_listCopyStruct.ForEach(data => { freeMessageData(data); });
                m_listCopyStruct = null;
            }
        }



    }
}
