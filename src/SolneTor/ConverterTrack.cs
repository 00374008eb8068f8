/*
 * Converter track that is also display data for the player. Setting FilePath also sets the
 * headline and player name to the file name. HasVideo reads and writes the inherited
 * hasVideoContent field. Setting IsProtected or IsAudioBook to true makes the track unplayable.
 * Setting either flag back to false does not make it playable again.
 */
using System.IO;
using GlobalPlayer;

namespace SolneTor
{
    public class ConverterTrack : ItemDisplayData, Converter.IConverterTrack
    {
        public ConverterTrack()
        {
            FilePath = string.Empty;
            HasVideo = false;
            IsProtected = false;
            IsAudioBook = false;
            IsFittedForPerfectAudio = false;
        }

        /// <summary>
        /// Properties are assigned in order, so a track that is protected or an audiobook leaves
        /// the constructor with IsPlayable false.
        /// </summary>
        public ConverterTrack(string filePath, bool hasVideo, bool isProtected, bool isAudioBook, bool isFittedForPerfectAudio)
        {
            FilePath = filePath;
            HasVideo = hasVideo;
            IsProtected = isProtected;
            IsAudioBook = isAudioBook;
            IsFittedForPerfectAudio = isFittedForPerfectAudio;
        }
        
        private string filePath;
        
        public string FilePath
        {
            get { return filePath; }
            set
            {
                filePath = value;
                // Only the file name part is shown: a path ending in song.mp3 gives the headline
                // and player name song.mp3.
                Headline = PlayerDisplayName = Path.GetFileName(value);
            }
        }

        public bool HasVideo
        {
            get
            {
                return hasVideoContent;
            }
            set
            {
                hasVideoContent = value;
            }
        }

        bool isProtected;

        public bool IsProtected
        {
            get { return isProtected; }
            set
            {
                isProtected = value;
                if (value)
                {
                    // Only true changes playability; setting false later leaves IsPlayable false.
                    IsPlayable = false;
                }
            }
        }

        bool isAudioBook;

        public bool IsAudioBook
        {
            get { return isAudioBook; }
            set
            {
                isAudioBook = value;
                if (value)
                {
                    IsPlayable = false;
                }
            }
        }

        public bool IsFittedForPerfectAudio { get; set; }
    }
}
