/*
 * Stops each queued recording automatically after a fixed number of checks when testing mode is
 * on. Check receives the current queue item. A new or different item starts a fresh TestingItem
 * with a budget of timePerTrack, and each later call with the same item uses up one unit. When the
 * budget reaches zero, the recording is stopped once through the UI dispatcher.
 */
using BelsaTra.Utils;

namespace Capture
{
   internal class TestingMode
   {
      private bool isEnabled;
      private ICaptureDataModel captureDataModel;
      private int timePerTrack = 60;
      private TestingItem testingItem;

      class TestingItem
      {
         private ICaptureDataModel captureDataModel;
         public QueuedItem QueuedItem { get; protected set; }

         private int testingTime = 120;

         public TestingItem( QueuedItem queuedItem, int testingTime, ICaptureDataModel captureDataModel )
         {
            QueuedItem = queuedItem;
            this.testingTime = testingTime;
            this.captureDataModel = captureDataModel;
         }

         public bool HasRunOutOfTime()
         {
            // Decrements before comparing, so with a budget of 3 the third call returns true.
            return --testingTime <= 0;
         }

         private bool _isAlreadyStopped;
         public void Stop()
         {
            // Makes the stop happen only once, since Check keeps calling Stop for the same item
            // after its budget is spent.
            if( !_isAlreadyStopped )
            {
               _isAlreadyStopped = true;
               UIDispatcher.BeginInvoke( () =>
               {
                  var qi = QueuedItem;
                  if( captureDataModel != null && qi != null && qi.RecordingItem != null )
                  {
                     captureDataModel.DoActionForCaptureItem( qi.RecordingItem, CapturedItemAction.Stop );
                  }
               } );
            }
         }
      }

      public TestingMode( bool isEnabled, int timePerTrack, ICaptureDataModel captureDataModel )
      {
         this.isEnabled = isEnabled;
         this.timePerTrack = timePerTrack;
         this.captureDataModel = captureDataModel;
      }

      public void Check( QueuedItem currentItem )
      {
         if( !isEnabled )
            return;

         // A change of item resets the budget. A null current item keeps the old TestingItem, so
         // its count resumes if that item comes back.
         if( testingItem == null || testingItem.QueuedItem != currentItem )
         {
            if( currentItem != null )
               testingItem = new TestingItem( currentItem, timePerTrack, captureDataModel );
         }
         else if( testingItem.HasRunOutOfTime() )
         {
            testingItem.Stop();
         }
      }
   }
}
