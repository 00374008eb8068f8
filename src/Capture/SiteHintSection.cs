/*
 * Plain data record for a section with an id, a title and a sort order.
 */
namespace Capture
{
    public class SiteHintSection
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public int Order { get; set; }        
    }

}
