/*
 * Holds one subtitle track of a media file: its XML-serialized description (name, path, language,
 * embedded stream index, source kind) and its SRT text, parsed into items ordered by start time.
 * Setting Text normalizes line endings and queues a background parse. Parses are chained so that
 * each one runs after the previous one, and the item list is locked while parsing and while
 * looking up. LoadAsync fills the text off the calling thread, either from a file on disk or, for
 * embedded streams, by calling the FFmpeg helper with this object. GetSubtitleItem then returns
 * the item that covers a playback time.
 */
using ManagedInterfaces;
using MediaManager;
using MediaManager.Model;
using MediaManager.Utils;
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Documents;
using IxroVex.VideoEditor;
using System.Xml.Serialization;

namespace GlobalPlayer
{
   public class SubtitleFile : BindableObject
   {
      [XmlIgnore]
      public MediaFile MediaFile { get; set; }

      [XmlAttribute]
      public string Name { get; set; }

      [XmlAttribute]
      public string FilePath { get; set; }
      [XmlAttribute]
      public string Language { get; set; }

      [XmlAttribute]
      [DefaultValue( -1 )]
      public int EmbeddedIndex { get; set; } = -1;

      private SubtitleTypes subtitleType;
      [XmlAttribute]
      [DefaultValue( SubtitleTypes.Unknown )]
      public SubtitleTypes SubtitleType 
      {
         get
         {
            return subtitleType;
         }
         set
         {
            SetAndNotify( ref subtitleType, value );
         }
      }

      public enum SubtitleTypes
      {
         Unknown,
         LocalFile,
         EmbeddedNotDecoded,
         EmbeddedDecoded,
         Downloaded,
      }

      private string text;
      public string Text
      {
         get
         {
            return text;
         }

         set
         {
            // Listeners are notified right after the parse is queued, not after it finishes, so
            // they may still see the items from the previous text.
            text = value.Replace( "\r\n", "\n" );
            StartParsing();
            Notify( "Text" );
         }
      }

      private bool isDefault;
      [XmlAttribute]
      [DefaultValue( false )]
      public bool IsDefault
      {
         get
         {
            return isDefault;
         }
         set
         {
            SetAndNotify( ref isDefault, value );
         }
      }

      [XmlAttribute]
      [DefaultValue( false )]
      public bool ToBeSynchronized { get; set; }

      public class Item
      {
         public int Index { get; set; }
         public double StartTime { get; set; }
         public double EndTime { get; set; }
         public string Text { get; set; }

         internal bool Contains( double time )
         {
            // Both ends are inclusive: an item from 1.0 to 2.5 contains 2.5. Zero-length or
            // reversed items never match.
            return StartTime <= time && time <= EndTime && EndTime > StartTime;
         }

         public string FullText
         {
            get
            {
               // Rebuilds one SRT block. For example, Index 3 from 61.5 to 63.25 gives "3", then
               // "00:01:01,500 --> 00:01:03,250", then the text.
               return $"{Index}\n{GetTimeText(StartTime)} --> {GetTimeText(EndTime)}\n{Text}\n";
            }
         }

         private static string GetTimeText( double seconds )
         {
            var t = TimeSpan.FromSeconds( seconds );
            return $"{t.Hours:00}:{t.Minutes:00}:{t.Seconds:00},{t.Milliseconds:000}";
         }
      }

      /// <summary>
      /// Stays null until the first parse is queued; each new parse is chained onto the previous
      /// one.
      /// </summary>
      private Task parsingTask;
      [XmlIgnore]
      public List<Item> Items { get; } = new List<Item>();

      private void StartParsing()
      {
         // Parses run one after another, so waiting for the last one waits for all; readers wait for a whole list.
         parsingTask = ( parsingTask ?? Task.CompletedTask ).ContinueWith( _ => { lock( Items ) Parse(); }, TaskScheduler.Default );
      }

      private void Parse()
      {
         // Clearing and refilling happen under the lock taken in StartParsing, so GetSubtitleItem
         // never sees a half-built list.
         Items.Clear();
         if( string.IsNullOrEmpty( text ) )
            return;

         var lines = text.Replace( "\r\n", "\n" ).Split( '\n' );

         // This placeholder is never added to the list, so any text or timing before the first
         // index line is discarded.
         Item item = new Item();
         string previous = "";
         var regex = new Regex( @"(\d+):(\d+):(\d+),(\d+) --> (\d+):(\d+):(\d+),(\d+)", RegexOptions.Compiled );
         var itemList = new List<Item>();
         foreach( var line in lines )
         {
            int value;
            // previous starts as "", so a number opens a new item only at the start or after a
            // blank line; a numeric line inside a cue, such as "42" after a text line, is appended
            // as text.
            if( previous == "" && int.TryParse( line, out value ) )
            {
               itemList.Add( item = new Item() { Index = value } );
            }
            else if( regex.IsMatch( line ) )
            {
               var match = regex.Match( line );
               // The fields map to hours, minutes, seconds and milliseconds, so "00:01:02,345"
               // becomes 62.345. The millisecond field is read as an integer, so ",5" means 5 ms.
               item.StartTime = new TimeSpan( 0, int.Parse( match.Groups[ 1 ].Value ), int.Parse( match.Groups[ 2 ].Value ), int.Parse( match.Groups[ 3 ].Value ), int.Parse( match.Groups[ 4 ].Value ) ).TotalSeconds;
               item.EndTime = new TimeSpan( 0, int.Parse( match.Groups[ 5 ].Value ), int.Parse( match.Groups[ 6 ].Value ), int.Parse( match.Groups[ 7 ].Value ), int.Parse( match.Groups[ 8 ].Value ) ).TotalSeconds;
            }
            else if( line.Length > 0 )
            {
               if( item.Text == null )
                  item.Text = line;
               else
                  item.Text = item.Text + Environment.NewLine + line;
            }

            previous = line;
         }

         // OrderBy is stable, so items with equal start times keep their order from the file.
         Items.AddRange( itemList.OrderBy( i => i.StartTime ) );
      }

      /// <summary>
      /// Parse does not reset this value, so it is bounds-checked before each use.
      /// </summary>
      private int lastValidIndex = -1;

      public void WaitForParsing()
      {
         // If nothing was ever parsed, a parse of the current text is queued so there is a task to
         // wait on; with no text it yields an empty list.
         if( parsingTask == null )
            StartParsing();

         parsingTask.Wait();
      }

      public Item GetSubtitleItem( double time )
      {
         lock( Items )
         {
            // The cached item is tried first, then the next one, then a scan from the start. On a
            // miss the cache is kept and null is returned.
            if( lastValidIndex >= 0 && lastValidIndex < Items.Count && Items[ lastValidIndex ].Contains( time ) )
               return Items[ lastValidIndex ];

            var start = lastValidIndex + 1;
            if( 0 <= start && start < Items.Count && Items[ start ].Contains( time ) )
            {
               lastValidIndex = start;
               return Items[ start ];
            }

            var index = Items.FindIndex( i => i.Contains( time ) );
            if( index >= 0 )
            {
               lastValidIndex = index;
               return Items[ index ];
            }

            return null;
         }
      }

      public async Task<bool> LoadAsync( CancellationToken cancellationToken, bool decodeWholeFile, bool force = false )
      {
         // && binds tighter than ||, so loading is skipped when there is no MediaFile, or when
         // text already exists and force is false.
         if( MediaFile == null || !force && !string.IsNullOrEmpty( this.text ) )
            return false;

         try
         {
            // Cancellation before or during the work, as well as any other exception, ends up in
            // the catch below and returns false.
            return await Task.Run( () => OnLoad( cancellationToken, decodeWholeFile ), cancellationToken );
         }
         catch( Exception e )
         {
            log4net.LogManager.GetLogger( "SubtitleFile" ).Error( "Load", e );
            return false;
         }
      }

      private bool OnLoad( CancellationToken cancellationToken, bool decodeWholeFile )
      {
         var mediaFile = MediaFile;

         bool result = false;
         switch( subtitleType )
         {
            case SubtitleTypes.EmbeddedNotDecoded:
               // Media longer than 1200 s is first decoded with argument 300. If that leaves no
               // text, it is retried with 600 after FilePath is deleted. A whole decode runs only
               // on request, and only that path returns true.
               if( mediaFile.Duration.TotalSeconds > 1200 )
               {
                  // decode start
                  FFMpegHelper.DecodeSubtitle( mediaFile.Path, this, cancellationToken, 300 );
                  if( string.IsNullOrEmpty( this.text ) )
                  {
                     if( File.Exists( this.FilePath ) )
                     {
                        File.Delete( this.FilePath );
                     }

                     FFMpegHelper.DecodeSubtitle( mediaFile.Path, this, cancellationToken, 600.0 );
                  }

                  if( decodeWholeFile )
                  {
                     // try to decode all file
                     FFMpegHelper.DecodeSubtitle( mediaFile.Path, this, cancellationToken, 0 );
                     result = true;
                  }
               }
               else
               {
                  // short media are decoded whole at once
                  FFMpegHelper.DecodeSubtitle( mediaFile.Path, this, cancellationToken, 0 );
                  // For short media, the result reports whether the decode produced any text.
                  result = !string.IsNullOrEmpty( this.text );
               }

               break;
            case SubtitleTypes.LocalFile:
            case SubtitleTypes.Downloaded:
            // Unknown and every other kind read FilePath through the player's encoding-aware
            // reader; setting Text queues the parse.
            default:
               if( File.Exists( FilePath ) )
               {
                  Text = MediaPlayerNET.Instance.GetFileTextWithEncoding( FilePath );
                  result = true;
               }

               break;
         }

         // This check runs after the work, so a canceled load throws even when text was set.
         cancellationToken.ThrowIfCancellationRequested();
         return result;
      }

      public string GetSubtitlePath( string moviePath, bool preview )
      {
         // For a movie path ending in film.mkv, Language "en", EmbeddedIndex 2 and preview, the
         // name is film_en_2_preview.srt in the Subtitles app-data folder.
         var indexString = EmbeddedIndex >= 0 ? $"_{EmbeddedIndex}" : "";
         var previewString = preview ? "_preview" : "";
         return Path.Combine( GenUtils.GetLocalAppDataFolder( "Subtitles" ), Path.GetFileNameWithoutExtension( moviePath ) + "_" + Language + indexString + previewString + ".srt" ).GetFinalPath();
      }
   }
}
