using ManagedInterfaces;
using SolneTor;

namespace GlobalPlayer
{
    /// <summary>
    /// Base of everything the global player can play: list rows of every tab and the display data
    /// shown for them. It holds the play flags; getDisplayItem gives the data shown in the item
    /// display and the player while the item is current.
    /// </summary>
    public class PlayableItem : BindableObject
    {
        /// <summary>
        /// Stands in for "nothing is playing", so the current playing item is never null.
        /// </summary>
        public static PlayableItem DummyItem { get; } = new PlayableItem { id4Logging = "DUMMY PLAYABLE ITEM", isPlayable = false };

        protected bool hasVideoContent;
        protected string id4Logging;

        private bool isPlaying;
        private bool isPlayable = true;
        private bool isPlayVideoAsAudio;
        private bool isTV;
        private string playerDisplayName = string.Empty;

        /// <summary>
        /// The name written to the log for this item; the type name when none was given.
        /// </summary>
        public string Id4Logging
        {
            get { return string.IsNullOrEmpty(id4Logging) ? GetType().Name + " " + PlayerDisplayName : id4Logging; }
        }

        public bool IsVideo
        {
            get { return hasVideoContent; }
            set
            {
                if (hasVideoContent != value)
                {
                    hasVideoContent = value;
                    Notify("IsVideo");
                }
            }
        }

        /// <summary>
        /// A TV programme or a TV stream (played in the browser player).
        /// </summary>
        public bool IsTV
        {
            get { return isTV; }
            set
            {
                if (isTV != value)
                {
                    isTV = value;
                    Notify("IsTV");
                }
            }
        }

        /// <summary>
        /// A video that is played without showing the video window.
        /// </summary>
        public bool IsPlayVideoAsAudio
        {
            get { return isPlayVideoAsAudio; }
            set
            {
                if (isPlayVideoAsAudio != value)
                {
                    isPlayVideoAsAudio = value;
                    Notify("IsPlayVideoAsAudio");
                }
            }
        }

        public bool IsPlaying
        {
            get { return isPlaying; }
            set
            {
                if (isPlaying != value)
                {
                    isPlaying = value;
                    Notify("IsPlaying");
                    onPlayingStateChanged();
                }
            }
        }

        /// <summary>
        /// Called after IsPlaying changed, so a subclass can pass the state on.
        /// </summary>
        protected virtual void onPlayingStateChanged()
        {
        }

        public virtual bool IsPlayable
        {
            get { return isPlayable; }
            set
            {
                if (isPlayable != value)
                {
                    isPlayable = value;
                    Notify("IsPlayable");
                    Notify("CanStartPlay");
                }
            }
        }

        /// <summary>
        /// Whether the play command may start this item now.
        /// </summary>
        public virtual bool CanStartPlay
        {
            get { return IsPlayable; }
        }

        /// <summary>
        /// The name the player shows while this item plays.
        /// </summary>
        public string PlayerDisplayName
        {
            get { return playerDisplayName; }
            set
            {
                if (playerDisplayName != value)
                {
                    playerDisplayName = value;
                    Notify("PlayerDisplayName");
                }
            }
        }

        /// <summary>
        /// The data shown for this item in the item display and the player. A display item is its
        /// own display data; list rows override this.
        /// </summary>
        public virtual ItemDisplayData getDisplayItem()
        {
            return this as ItemDisplayData;
        }
    }
}
