using BelsaTra.Utils;

namespace Dashboard
{
   public class GlobalSubSectionHeaderItem : GlobalItem
   {
      public GlobalSubSectionHeaderItem( string text ) : base( null )
      {
         Text = text;
      }

      public string Text
      {
         get;set;
      }
   }
}
