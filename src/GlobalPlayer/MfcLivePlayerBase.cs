/*
 * Base for live players without a video window of their own: window creation returns a null
 * handle, and file or stream playback reports false unless a subclass overrides it.
 */
using ManagedInterfaces;
using System;

namespace GlobalPlayer
{
   public abstract class MfcLivePlayerBase : ItemPlayerBase
   {
      public override IntPtr CreateVideoWindow( IntPtr ptrParentWnd )
      {
         return IntPtr.Zero;
      }

      public override void DestroyVideoWindow()
      {
      }

      public virtual bool PlayFile( string filePath )
      {
         return false;
      }

      public virtual bool PlayStream( IMoFileSynchronizer moFileDownloader )
      {
         return false;
      }
   }
}
