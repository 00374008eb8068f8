using jData.media;
using BelsaTra.Utils;
using MediaManager.ViewModel;
using MediaManager.Model;

namespace IxroVex
{
    /// <summary>
    /// normal is 0 and therefore the default navigation type.
    /// </summary>
    public enum eRadioViewNavigationType
    {
        normal,
        favoritelist_manager,
        favorite,
        search,
        recording,
        wishhunting,
        main,
        banned
    }

    public enum ePinButtonState
    {
        pin,                    
        unpin
    }

    /// <summary>
    /// none is 0 and therefore the default.
    /// </summary>
    public enum eRecordRipType
    {
        none,
        manual,
        automatic,
        whislist        
    }

    /// <summary>
    /// idle is 0 and therefore the default status.
    /// </summary>
    public enum eServerStatus
    {
        idle,
        running,                    
        connecting,                 
        disconecting,               
        reconecting                 
    }

    /// <summary>
    /// uninitialized is -1, so a default value of 0 reads as mem_error. Mark unset fields with
    /// uninitialized explicitly. The rest run implicitly from 0 to session_changed = 17, so
    /// inserting a member shifts every later value.
    /// </summary>
    public enum ServerStopCode
    {
        uninitialized = -1,
        mem_error = 0,
        track_end,
        new_limit,
        span_timer,
        start_new_server,
        server_restart,
        user_request,
        soft_stop,
        far_east_station,
        stream_toolong,
        connection_error,
        wish_ended,
        internal_error,
        wish_ended_incomplete,
        accore_error,
        no_track_begin_wishhunting,
        stop_event_from_server,
        session_changed
    }

    /// <summary>
    /// There is no 0 member, so default(eRadioStreamType) matches no named type.
    /// </summary>
    public enum eRadioStreamType
    {
        UNKOWN = 0
       ,ICY_MP3 = 1     // For ShoutCaste and Icecast Mp3 streams
       ,ICY_AAC = 2     // For ShoutCaste and Icecast Aac and Aac+ streams
       ,MP3 = 3         // MP3 stream 
    }

    public enum EnumRippingButtonState
    {
        Start = 0,
        Stop = 1,
        Finish = 2,
    }

    /// <summary>
    /// Implicit values are manual 1, manual_countinous 2, wishunting 3, automatic 4 and
    /// recording_job 5. These differ from the server "mode" numbers noted (1, 2, 4), so a value
    /// cannot be sent as the mode unchanged.
    /// </summary>
    public enum RippingMode
    {
        none = 0,
        manual,             // Manual one-time click (rip/stop) - no server param "mode"
        manual_countinous,  // Manual one-time click with prp post settings for Song Wish(see Track Presetting) - no server param "mode"
        wishunting,         // Hunting server param "mode" = 1
        automatic,          // Recording server param "mode" = 2
        recording_job,      // one-time record server param "mode" = 4
    };

    /// <summary>
    /// NO_RIPPING is 0 and the default; the other statuses run from 1 to 5.
    /// </summary>
    public enum RippingStatus
    {
        NO_RIPPING = 0,                 // used for: any ripping server, any station, any index in ripping server vector, not used in view selectable?
        RIPPING_STATUS_BUFFERING,       // used for: ripping server
        RIPPING_STATUS_RIPPING,         // used for: ripping server 
        RIPPING_STATUS_RECONNECTING,    // used for: ripping server
        RIPPING_STATUS_CONNECTING,      // used for: ripping server
        RIPPING_STATUS_DISCONNECTING    // used for: ripping server
    }
}
