using System;

namespace ManagedInterfaces
{
    /// <summary>
    /// A dialog of the unmanaged engine (e.g. the ripper's dialog) that managed code shows and
    /// closes.
    /// </summary>
    public interface IUnmanagedDialogWrapper
    {
        /// <summary>
        /// Window handle of the dialog; IntPtr.Zero while it is not open.
        /// </summary>
        IntPtr Handle { get; }

        bool IsOpen { get; }

        void Show(IntPtr parentHwnd);

        void Close();
    }
}
