/*
 * Wraps a server compilation as a dashboard tile. Its title and display title are the compilation
 * name, and its cover comes from the compilation's cover URL.
 */
using IxroVex.Utils;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace Dashboard
{
    public class GlobalCompilationItem : GlobalItem
    {
        public GlobalCompilationItem(jData.media.Compilation compilation, ETabButtonsSelection defaultTab)
        {
            DefaultTab = defaultTab;

            JDataCompilation = compilation;
            Title = compilation.compilation;

            DisplayTitle = compilation.compilation;

            IsSelectable = false;
            IsPlayable = false;
        }

        public jData.media.Compilation JDataCompilation
        {
            get;
            private set;
        }

        public string Title
        {
            get;
            set;
        }

        /// <summary>
        /// Called by GlobalItem's Cover getter on its first read. The image reaches Cover through
        /// the onCoverDownloaded callback handed to CachedServerImage.
        /// </summary>
        protected override void downloadCover()
        {
            var image = new CachedServerImage(JDataCompilation.coverUrl, onCoverDownloaded).Image;
        }
    }
}
