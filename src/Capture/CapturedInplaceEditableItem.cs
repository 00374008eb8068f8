/*
 * Holds an editable working copy of four tag values (artist, title, album and track number), each
 * paired with an original value, an editable flag and a modified flag. Setting an original value
 * also assigns it to the working value, so the two start out equal. Setting a working value, when
 * SetAndNotify returns true, recomputes that field's modified flag by comparing it with the
 * original and then calls an overridable hook with the new value. IsModified combines the four
 * flags, and Clear returns everything to empty, unmodified and non-editable.
 */
using ManagedInterfaces;



namespace Capture
{
  public class CapturedInplaceEditableItem : BindableObject
  {
    /// <summary>
    /// The captured item whose tags are being edited; CapturedItem.InitEditableItem sets it to that
    /// item and Clear sets it back to null.
    /// </summary>
    protected CapturedItem item;

    protected bool enableNotifications;


    protected bool isArtistEditable;

    /// <summary>
    /// Value the working artist is compared against; title, album and track number below repeat
    /// this trio of original, working value and modified flag.
    /// </summary>
    protected string origArtist = string.Empty;
    protected string artist = string.Empty;

    protected bool isArtistModified;


    protected bool isTitleEditable;

    protected string origTitle = string.Empty;
    protected string title = string.Empty;

    protected bool isTitleModified;


    protected bool isAlbumEditable;

    protected string origAlbum = string.Empty;
    protected string album = string.Empty;

    protected bool isAlbumModified;


    protected bool isTrackNumberEditable;

    protected string origTrackNumber = string.Empty;
    protected string trackNumber = string.Empty;

    protected bool isTrackNumberModified;



    public CapturedInplaceEditableItem()
    {
      Clear();
    }

    /// <summary>
    /// Each modified flag is reset explicitly after its values because the intermediate assignments
    /// recompute the flag against whatever original is present at that moment, e.g. setting Title
    /// to empty while origTitle is still "x" makes IsTitleModified true until the reset line.
    /// </summary>
    public void Clear()
    {
      EnableNotifications = false;
      IsArtistEditable = false;
      IsTitleEditable = false;
      IsAlbumEditable = false;
      IsTrackNumberEditable = false;
      Item = null;

      OrigArtist = string.Empty; //this also sets artist = origartist
      Artist = string.Empty;
      IsArtistModified = false;

      Title = string.Empty;
      OrigTitle = string.Empty;
      IsTitleModified = false;

      Album = string.Empty;
      OrigAlbum = string.Empty;
      IsAlbumModified = false;

      TrackNumber = string.Empty;
      OrigTrackNumber = string.Empty;
      IsTrackNumberModified = false;

    }

    /// <summary>
    /// True as soon as any single field differs from its original, so one edited field is enough to
    /// report the whole item as modified.
    /// </summary>
    public bool IsModified()
    {
      return IsArtistModified || IsTitleModified || IsAlbumModified || IsTrackNumberModified;
    }

    public CapturedItem Item
    {
      get
      {
        return item;
      }
      set
      {
        SetAndNotify( ref item, value, "Item" );
      }
    }

    public bool EnableNotifications
    {
      get
      {
        return this.enableNotifications;
      }
      set
      {
        this.enableNotifications = value;
      }
    }


    public bool IsArtistEditable
    {
      get
      {
        return this.isArtistEditable;
      }
      set
      {
        SetAndNotify( ref this.isArtistEditable, value, "IsArtistEditable" );
      }
    }

    public string OrigArtist
    {
      get
      {
        return this.origArtist;
      }
      set
      {
        // The original is stored before the working value is assigned, so the Artist setter
        // compares against the new original and the flag comes out false when the values match.
        SetAndNotify( ref this.origArtist, value, "OrigArtist" );
        Artist = value;
      }
    }

    public string Artist
    {
      get
      {
        return this.artist;
      }
      set
      {
        // The comparison is ordinal and case-sensitive: with origArtist "Abba", setting "ABBA"
        // makes IsArtistModified true, and setting "Abba" again makes it false.
        if( SetAndNotify( ref this.artist, value, "Artist" ) )
        {
          IsArtistModified = this.origArtist != this.artist;
          // Called after the modified flag is updated; the base class does nothing, and subclasses
          // receive the new working value here.
          ArtistWasSet( this.artist );
        }
      }
    }

    public virtual void ArtistWasSet( string artist )
    {
    }


    public bool IsArtistModified
    {
      get
      {
        return this.isArtistModified;
      }
      set
      {
        SetAndNotify( ref this.isArtistModified, value, "IsArtistModified" );
      }
    }


    public bool IsTitleEditable
    {
      get
      {
        return this.isTitleEditable;
      }
      set
      {
        SetAndNotify( ref this.isTitleEditable, value, "IsTitleEditable" );
      }
    }

    public string OrigTitle
    {
      get
      {
        return this.origTitle;
      }
      set
      {
        SetAndNotify( ref this.origTitle, value, "OrigTitle" );
        Title = value;
      }
    }

    public string Title
    {
      get
      {
        return this.title;
      }
      set
      {
        if( SetAndNotify( ref this.title, value, "Title" ) )
        {
          IsTitleModified = this.origTitle != this.title;
          TitleWasSet( this.title );
        }
      }
    }

    public virtual void TitleWasSet( string title )
    {
    }

    public bool IsTitleModified
    {
      get
      {
        return this.isTitleModified;
      }
      set
      {
        SetAndNotify( ref this.isTitleModified, value, "IsTitleModified" );
      }
    }


    public bool IsAlbumEditable
    {
      get
      {
        return this.isAlbumEditable;
      }
      set
      {
        SetAndNotify( ref this.isAlbumEditable, value, "IsAlbumEditable" );
      }
    }

    public string OrigAlbum
    {
      get
      {
        return this.origAlbum;
      }
      set
      {
        SetAndNotify( ref this.origAlbum, value, "OrigAlbum" );
        Album = value;
      }
    }

    public string Album
    {
      get
      {
        return this.album;
      }
      set
      {
        if( SetAndNotify( ref this.album, value, "Album" ) )
        {
          IsAlbumModified = this.origAlbum != this.album;
          AlbumWasSet( this.album );
        }
      }
    }

    public virtual void AlbumWasSet( string album )
    {
    }

    public bool IsAlbumModified
    {
      get
      {
        return this.isAlbumModified;
      }
      set
      {
        SetAndNotify( ref this.isAlbumModified, value, "IsAlbumModified" );
      }
    }

    public bool IsTrackNumberEditable
    {
      get
      {
        return this.isTrackNumberEditable;
      }
      set
      {
        SetAndNotify( ref this.isTrackNumberEditable, value, "IsTrackNumberEditable" );
      }
    }

    public string OrigTrackNumber
    {
      get
      {
        return this.origTrackNumber;
      }
      set
      {
        SetAndNotify( ref this.origTrackNumber, value, "OrigTrackNumber" );
        TrackNumber = value;
      }
    }

    public string TrackNumber
    {
      get
      {
        return this.trackNumber;
      }
      set
      {
        if( SetAndNotify( ref this.trackNumber, value, "TrackNumber" ) )
        {
          IsTrackNumberModified = this.origTrackNumber != this.trackNumber;
          TrackNumberWasSet( this.trackNumber );
        }
      }
    }

    public virtual void TrackNumberWasSet( string trackNumber )
    {
    }

    public bool IsTrackNumberModified
    {
      get
      {
        return this.isTrackNumberModified;
      }
      set
      {
        SetAndNotify( ref this.isTrackNumberModified, value, "IsTrackNumberModified" );
      }
    }

  }
}
