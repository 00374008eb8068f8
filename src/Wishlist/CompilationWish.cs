using System.Collections.Generic;

namespace Wishlist
{
    /// <summary>
    /// Wish for a compilation (an album without one artist), optionally with its track wishes.
    /// </summary>
    public class CompilationWish : BaseWish
    {
        public CompilationWish(string compilationUid, string compilation)
            : this(compilationUid, compilation, null, compilationUid)
        {
        }

        public CompilationWish(string wishUid, string compilation, List<TrackWish> tracks, string compilationUid)
            : base(wishUid, string.Empty, compilation)
        {
            Tracks = tracks ?? new List<TrackWish>();
            CompilationUID = compilationUid;
        }

        public string Compilation { get { return Title; } }
        public string CompilationUID { get; private set; }
        public List<TrackWish> Tracks { get; private set; }
    }
}
