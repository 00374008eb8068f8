using ManagedInterfaces;
using System;

namespace GlobalPlayer
{
   public abstract class MfcLivePlayerBase : ItemPlayerBase
   {
      public virtual IntPtr CreateVideoWindow( IntPtr ptrParentWnd )
      {
         return IntPtr.Zero;
      }

      public virtual void DestroyVideoWindow()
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
