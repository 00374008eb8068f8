/*
 * Turns WM_COPYDATA messages arriving at the main window into application commands. A HwndSource
 * hook calls HwndSourceHookHandler, which reads the COPYDATASTRUCT and compares its dwData with
 * ids registered by name. cbData carries the command's argument, and lpData is not read. Some
 * commands act at once on the hook's thread, while others are queued with
 * UIDispatcher.BeginInvoke. After Close, every message passes through unhandled.
 */
using BelsaTra.Utils;
using System.Runtime.InteropServices;
using ManagedInterfaces;
using System;

namespace IxroVex
{
    class NotifierCommandsDispatcher
    {
        /// <summary>
        /// RegisterWindowMessage returns the same id for the same string in every process of the
        /// session, so these ids match the sender's when it registers the same names.
        /// </summary>
        private static uint WM_TORMERA_NOTIFIER_READY = User32.RegisterWindowMessage("WM_TORMERA_NOTIFIER_READY");

        private static uint WM_SHOW_TORMERA = User32.RegisterWindowMessage("WM_SHOW_TORMERA");
        private static uint WM_SHOW_UPDATE_DIALOG = User32.RegisterWindowMessage("WM_SHOW_UPDATE_DIALOG");
        private static uint WM_PLAYER_COMMAND = User32.RegisterWindowMessage("WM_PLAYER_COMMAND");
        private static uint WM_STOP_ALL = User32.RegisterWindowMessage("WM_STOP_ALL");
        private static uint WM_CHANGE_MINIMIZE_BEHAVIOR = User32.RegisterWindowMessage("WM_CHANGE_MINIMIZE_BEHAVIOR");
        private static uint WM_MINIMIZE_TORMERA = User32.RegisterWindowMessage("WM_MINIMIZE_TORMERA");
        private static uint WM_SHUTDOWN_TORMERA = User32.RegisterWindowMessage("WM_SHUTDOWN_TORMERA");


        /// <summary>
        /// Receives the message's wParam, which for WM_COPYDATA holds the sending window's handle.
        /// </summary>
        private Action<IntPtr> onTormeraNotifierReady;
        /// <summary>
        /// Cleared by Close and never set again.
        /// </summary>
        private bool dispatchCommands = true;

        public NotifierCommandsDispatcher(Action<IntPtr> onTormeraNotifierReady)
        {
            this.onTormeraNotifierReady = onTormeraNotifierReady;
        }

        public void Close()
        {
            dispatchCommands = false;
        }

        /// <summary>
        /// Always returns zero; handled is only touched for WM_COPYDATA, where it becomes true for
        /// a known command and false otherwise.
        /// </summary>
        public IntPtr HwndSourceHookHandler(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (dispatchCommands && msg == User32.WM_COPYDATA) 
                handled = DispatchCommand(wParam, lParam);

            return IntPtr.Zero;
        }

        private bool DispatchCommand(IntPtr wParam, IntPtr lParam)
        {
            Win32Structures.COPYDATASTRUCT info = (Win32Structures.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(Win32Structures.COPYDATASTRUCT));
            // Registered ids lie in 0xC000–0xFFFF, so narrowing the pointer-sized dwData to int
            // cannot overflow and keeps the low 32 bits.
            var command = (uint)(int)info.dwData; // cast to 32-bits

            // TormeraNotifier defines the commands
            int commandParamSize = info.cbData;
            // Stays true unless the final else finds the command unknown.
            bool commandHandled = true;

            if (WM_TORMERA_NOTIFIER_READY == command)
            {
                Logger.kernelLog.Debug("Received WM_TORMERA_NOTIFIER_READY message from TormeraNotifier");
                onTormeraNotifierReady(wParam);
            }
            else if (WM_SHOW_TORMERA == command)
            {
                Logger.kernelLog.Debug("Received WM_SHOW_TORMERA message from TormeraNotifier");
                // Runs directly in the hook, unlike the update dialog, player and shutdown
                // commands, which are queued and run after the hook returns.
                MainWndCommands.Instance.Activate();
            }
            else if (WM_SHOW_UPDATE_DIALOG == command)
            {
                Logger.kernelLog.Debug("Received WM_SHOW_UPDATE_DIALOG message from TormeraNotifier");
                UIDispatcher.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MainWndCommands.Instance.activateAndShowUpdateDialog();
                }));
            }
            else if (WM_PLAYER_COMMAND == command)
            {
                Logger.kernelLog.Debug("Received WM_PLAYER_COMMAND message from TormeraNotifier");
                UIDispatcher.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The cbData value is cast to the enum, so cbData 2 becomes player command 2;
                    // the lambda captures that number.
                    PlayerControlCommands.ExecutePlayerCommand((PlayerControlCommands.PlayerControlCommand) commandParamSize);
                }));
            }
            else if (WM_STOP_ALL == command)
            {
                Logger.kernelLog.Debug("Received WM_STOP_ALL message from TormeraNotifier");
                MainWndCommands.Instance.StopAll();
            }
            else if (WM_CHANGE_MINIMIZE_BEHAVIOR == command)
            {
                Logger.kernelLog.Debug("Received WM_CHANGE_MINIMIZE_BEHAVIOR message from TormeraNotifier");
                // The minimize behavior arrives the same way, as the numeric value of cbData.
                MainWndCommands.Instance.ChangeMinimizeBehavior((MainWndCommands.MinimizeBehavior) commandParamSize);
            }
            else if (WM_MINIMIZE_TORMERA == command)
            {
                Logger.kernelLog.Debug("Received WM_MINIMIZE_TORMERA message from TormeraNotifier");
                MainWndCommands.Instance.Minimize();
            }
            else if (WM_SHUTDOWN_TORMERA == command)
            {
                Logger.kernelLog.Debug("Received WM_SHUTDOWN_TORMERA message from TormeraNotifier");
                UIDispatcher.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Queued, so the window closes only after this hook has returned rather than
                    // inside it.
                    MainWndCommands.Instance.Close();
                }));
            }
            else
            {
                // Reporting false leaves the message to other hooks and default handling.
                commandHandled = false; // unhandled command
            }

            return commandHandled;
        }
    }
}
