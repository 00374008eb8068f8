/*
 * Describes, in abstract form, a browser that capture sites can use. It carries capability flags,
 * leaves launch, status and shutdown operations to subclasses, and bases its identity only on Id.
 */
namespace Capture
{
    #region SiteHintBrowser

    public abstract class SiteHintBrowser
    {
        /// <summary>
        /// Every launch option starts off, and Url starts empty.
        /// </summary>
        public class LaunchParams
        {
            public string Url { get; set; }
            public bool   NoSandbox { get; set; }
            public bool   FullScreen { get; set; }
            public bool   Restart { get; set; }
            public bool   Maximized { get; set; }

            public LaunchParams()
            {
                this.Url        = string.Empty;
                this.NoSandbox  = false;
                this.FullScreen = false;
                this.Restart    = false;
                this.Maximized  = false;
            }
        }

        /// <summary>
        /// NoSandbox starts false and is reported through the out parameter of IsRunning.
        /// </summary>
        public class RunningParams
        {
            public bool NoSandbox { get; set; }

            public RunningParams()
            {
                this.NoSandbox = false;
            }
        }

        public string Id { get; set; }
        public string Name { get; set; }

        public bool IsInstalled { get; set; }
        public bool IsDefault { get; set; }
        public bool IsProtected { get; set; }
        public bool IsHighSpeedVideoRecordingSupported { get; set; }
        public bool DoesSubtitleCaptureRequireWorkaround { get; set; }
        public bool IsAdvancedSplittingSupported { get; set; }

        public abstract bool Launch(string url);
        public abstract bool Launch(Capture.LaunchParams param);
        public abstract bool IsRunning();
        public abstract bool IsRunning(out Capture.RunningParams param);
        public abstract bool Kill();
        public abstract bool Close();

        /// <summary>
        /// Returns Id rather than Name.
        /// </summary>
        public override string ToString()
        {
            return this.Id;
        }

        /// <summary>
        /// Two browsers are equal when their Id strings are equal (ordinal, case-sensitive); Name
        /// and the flags are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            var that = obj as SiteHintBrowser;
            if (that == null)
            {
                return false;
            }

            return this.Id.Equals(that.Id);
        }

        /// <summary>
        /// The hash comes from Id, the same key Equals uses, so equal browsers hash alike in sets
        /// and dictionaries.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }
    }

    #endregion
}
