/*
 * Models the capture queue. QueuedItem holds a URL, display names and scheduling flags, and
 * QueuedItemCollection is an observable list of these items that asks a SiteHintHelper which site
 * each URL belongs to. QueueRecordingHelper builds new items and supplies a numbered fallback
 * title. Site lookups walk the queue in order, so the first item with a known site decides
 * GetFirstSiteHint, while the browser and video-height queries work on the distinct sites of all
 * queued items. ToTopOfQueue reorders the list in place through Move, which raises the
 * collection's move notifications.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using IxroVex;

namespace Capture
{
   public class QueuedItem
   {
      /// <summary>
      /// Shared by all instances, so ids rise by one for each item created in the process, starting
      /// at 1.
      /// </summary>
      private static int nextId = 1;
      private static int NextId { get { return nextId++; } }
      public string Url { get; set; }
      public int Id { get; set; }
      public string PortalName { get; set; }
      public string MovieName { get; set; }

      public bool IsScheduled { get; set; }
      public bool IsScheduling { get; set; }
      public bool IsRecording { get; set; }
      public CapturedItem RecordingItem { get; set; }

      public QueuedItem( string url )
      {
         Url = url;
         Id = NextId;
         // Every new item starts as not scheduled, not scheduling and not recording.
         Reset();
      }

      public void Reset()
      {
         IsScheduled = false;
         IsScheduling = false;
         IsRecording = false;
      }
   }

   public class QueuedItemCollection : ObservableCollection<QueuedItem>
   {
      private SiteHintHelper helper;

      public QueuedItemCollection( SiteHintHelper helper )
      {
         this.helper = helper;
      }

      public SiteSessionInfo GetFirstSiteHint()
      {
         if( Count == 0 )
            return null;

         foreach( var item in this )
         {
            var siteHint = helper.GetSiteHintByUrl( item.Url );
            if( siteHint != null )
            {
               return siteHint;
            }
         }

         return null;
      }

      public List<SiteSessionInfo> GetSiteHints()
      {
         List<SiteSessionInfo> list = new List<SiteSessionInfo>();
         foreach( var item in this )
         {
            var siteHint = helper.GetSiteHintByUrl( item.Url );
            // Contains keeps each site once, so two URLs from the same site give one entry; items
            // with no matching site are skipped.
            if( siteHint != null && !list.Contains( siteHint ) )
            {
               list.Add( siteHint );
            }
         }
         return list;
      }

      public List<SiteHintBrowser> GetCompatibleBrowsers()
      {
         var sites = GetSiteHints();
         return helper.GetCompatibleBrowsers( sites );
      }

      public SiteSessionInfo GetMaxVideoHeightSite()
      {
         var sites = GetSiteHints();
         return helper.GetMaxVideoHeightSite( sites );
      }

      /// <summary>
      /// Moves the given items to positions 0, 1, 2 and so on, in list order. Example: queue
      /// A,B,C,D with list [C,A] becomes C,A,B,D. Each listed item must already be in the queue,
      /// because IndexOf returns -1 for an item that is not.
      /// </summary>
      public void ToTopOfQueue( List<QueuedItem> queueItems )
      {
         int i = 0;
         foreach( var queueItem in queueItems )
         {
            Move( GetItemIndexInQueue( queueItem ), i );
            i++;
         }
      }

      public int GetItemIndexInQueue( QueuedItem queueItem )
      {
         return IndexOf( queueItem );
      }
   }

   public static class QueueRecordingHelper
   {
      public static QueuedItem CreateQueuedItem( string url, string title, string portalName )
      {
         var item = new QueuedItem( url ) { MovieName = title, PortalName = portalName };
         SetDefaultMovieName( item );
         return item;
      }

      /// <summary>
      /// Counts the generated default names so each fallback title gets the next number.
      /// </summary>
      static int defaultMovieNumber;
      static void SetDefaultMovieName( QueuedItem item )
      {
         if( string.IsNullOrEmpty( item.MovieName ) )
            item.MovieName = GetDefaultMovieName();
      }

      static string GetDefaultMovieName()
      {
         // The counter is raised before it is used, so the first default name is formatted with
         // "1".
         return string.Format( BelsaTra.Utils.GUIUtils.GetStringResource( "CaptureVideo_AddMovieToQueueWizard_DefaultMovieName_StringFormat" ), ( ++defaultMovieNumber ).ToString() );
      }
   }
}
