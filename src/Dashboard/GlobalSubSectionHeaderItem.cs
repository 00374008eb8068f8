/*
 * A dashboard list entry that carries only a subsection heading text.
 */
using BelsaTra.Utils;

namespace Dashboard
{
   public class GlobalSubSectionHeaderItem : GlobalItem
   {
      public GlobalSubSectionHeaderItem( string text ) : base()
      {
         Text = text;
      }

      public string Text
      {
         get;set;
      }
   }
}
