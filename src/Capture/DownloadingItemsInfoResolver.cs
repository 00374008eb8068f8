/*
 * Keeps per-download details in memory so they can be copied back onto a capture core item later.
 * Each DownloadingItemInfo has a key, either given or a fresh GUID, and the resolver stores the
 * info under that key. RestoreDownloadingItemInfo looks the info up by the item's
 * TormeraItemInfoKey, copies its fields onto the item and removes the entry, so each saved info is
 * restored at most once. The storage wraps a ConcurrentDictionary, rejects null or empty keys, and
 * turns any exception into a false or null result instead of throwing.
 */
using BelsaTra.Utils;
using System.Collections.Concurrent;

namespace Capture
{
   public class DownloadingItemInfo
   {
      public string TormeraItemInfoKey { get; }
      public int MetaWebId { get; set; }
      public string DownloadUrl { get; set; }
      public string SourceKey { get; set; }
      public string PluginName { get; set; }
      public string ClipUID { get; set; }
      public bool ToBeSkipped { get; set; }
      public bool IsVideo { get; set; }

      /// <summary>
      /// A null or empty key is replaced with a new GUID string, so every instance ends up with a
      /// non-empty key that the storage accepts.
      /// </summary>
      public DownloadingItemInfo( string tormeraItemInfoKey = null )
      {     
         if( string.IsNullOrEmpty( tormeraItemInfoKey ) )
            tormeraItemInfoKey = System.Guid.NewGuid().ToString();

         TormeraItemInfoKey = tormeraItemInfoKey;
      }     
   }

   public class DownloadingItemsInfoResolver
   {
      private DownloadingItemsInfoStorage infoStorage;

      public DownloadingItemsInfoResolver()
      {
         infoStorage = new DownloadingItemsInfoStorage();
      }

      public void SaveDownloadingItemInfo( DownloadingItemInfo downloadingItemInfo )
      {
         // Saving again with the same key replaces the earlier info. The AddToStorage result is
         // not checked, so a rejected save goes unnoticed.
         infoStorage.AddToStorage( downloadingItemInfo.TormeraItemInfoKey, downloadingItemInfo );
      }

      public CaptureCore.ICaptureCoreItem RestoreDownloadingItemInfo( CaptureCore.ICaptureCoreItem captureCoreItem )
      {
         // Passing true removes the entry once it is read, so a second restore for the same key
         // finds nothing and leaves the item unchanged.
         var downloadingItemInfo = infoStorage.GetFromStorage( captureCoreItem.TormeraItemInfoKey, true );
         if( downloadingItemInfo != null )
         {
            captureCoreItem.DownloadUrl = downloadingItemInfo.DownloadUrl;
            captureCoreItem.SourceKey = downloadingItemInfo.SourceKey;
            captureCoreItem.PluginName = downloadingItemInfo.PluginName;
            captureCoreItem.IsVideo = downloadingItemInfo.IsVideo;
            captureCoreItem.ItemData4PPQ.searchData.clipUID = downloadingItemInfo.ClipUID;
            captureCoreItem.ToBeSkipped = downloadingItemInfo.ToBeSkipped;
         }

         // The same instance is returned, changed in place only when info was found.
         return captureCoreItem;
      }
   }

   public class DownloadingItemsInfoStorage
   {
      public bool HasItems => !itemsStorage.IsEmpty;

      private ConcurrentDictionary<string, DownloadingItemInfo> itemsStorage = new ConcurrentDictionary<string, DownloadingItemInfo>();

      public DownloadingItemsInfoStorage()
      {
      }

      public bool AddToStorage( string itemInfoKey, DownloadingItemInfo downloadItemInfo )
      {
         try
         {
            if( IsInfoKeyValid( itemInfoKey ) )
            {
               // The update delegate ignores the old value, so the latest info saved for a key
               // always wins.
               itemsStorage.AddOrUpdate( itemInfoKey, downloadItemInfo, ( key, oldValue ) => downloadItemInfo );
               return true;
            }
            else
               return false;
         }
         catch( System.Exception )
         {
            return false;
         }
      }

      public bool RemoveFromStorage( string itemInfoKey )
      {
         try
         {
            if( IsInfoKeyValid( itemInfoKey ) )
               return itemsStorage.TryRemove( itemInfoKey, out var value );
            else
               return false;
         }
         catch( System.Exception )
         {
            return false;
         }
      }

      /// <summary>
      /// Returns null for an invalid key, a missing key or any exception. With
      /// removeAfterExtraction the entry is removed after a successful lookup, and the found value
      /// is returned whether or not that removal succeeds.
      /// </summary>
      public DownloadingItemInfo GetFromStorage( string itemInfoKey, bool removeAfterExtraction = false )
      {
         DownloadingItemInfo downloadingItemInfo = null;

         try
         {
            if( IsInfoKeyValid( itemInfoKey ) )
            {
               if( itemsStorage.TryGetValue( itemInfoKey, out downloadingItemInfo ) )
               {
                  if( removeAfterExtraction )
                     RemoveFromStorage( itemInfoKey );
               }
            }
         }
         catch( System.Exception )
         {
         }

         return downloadingItemInfo;
      }

      public void CleanStorage()
      {
         itemsStorage.Clear();
      }

      /// <summary>
      /// Only null and empty keys are rejected; keys made of whitespace pass.
      /// </summary>
      private bool IsInfoKeyValid( string itemInfoKey )
      {
         return !string.IsNullOrEmpty( itemInfoKey );
      }
   }
}
