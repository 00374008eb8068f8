/*
 * CommandHandler adapts a parameterless Action to ICommand, with a CanExecute answer that is fixed
 * when the handler is built. MUDebugDataModel is a bindable model of debug switches, counters and
 * a text log. Each property setter stores the new value and raises Notify with the property name.
 * Some switches also act on the shared MusicUniverseDataModel: the track, artist and genre-split
 * switches reload the data with LoadDataFile(null, false) and then call ViewPort.ViewLoaded, while
 * the station switch only calls ViewPort.FilterChanged. ViewPort is a public field that the owner
 * must assign; until it is set, those switches only store and notify.
 */
using ManagedInterfaces;
using Microsoft.Win32;
using System;
using System.Windows.Input;

namespace IxroVex
{
    /// <summary>
    /// The parameter passed to CanExecute and Execute is ignored. The CanExecuteChanged event is
    /// declared but never raised here, so a bound control keeps the CanExecute answer it first
    /// read.
    /// </summary>
    public class CommandHandler : ICommand
    {

        /// <summary>
        /// Returns the flag given to the constructor, independent of the parameter.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return _canExecute;
        }

        private Action _action;
        private bool _canExecute;

        public event EventHandler CanExecuteChanged;

        public CommandHandler(Action action, bool canExecute)
        {
            _action = action;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Invokes the wrapped action directly, so a null action throws NullReferenceException
        /// here.
        /// </summary>
        public void Execute(object parameter)
        {
            _action();
        }
    }

    /// <summary>
    /// Holds the debug settings and counters shown to the user and forwards reset, file-open and
    /// reload requests to the MusicUniverseDataModel passed in.
    /// </summary>
    public class MUDebugDataModel : BindableObject
    {
        private MusicUniverseDataModel _muDataModel ;

        private int _artistCnt;
        private int _trackCnt;
        private int _stationCnt;
        private int _genreCnt;

        private bool _isDebugActive = true;
        private ICommand _cmdReset;
        private ICommand _cmdOpenDataFile;
        private ICommand _cmdClearLog;

        private string _dataFilePath;
        /// <summary>
        /// Must be assigned before OpenFileDataAction runs, because that method calls ViewLoaded
        /// without a null check. The reload switches check it and skip the reload while it is null.
        /// </summary>
        public IMusicUniverseViewPort ViewPort;

        private int _visiblElements;

        private bool _isShowTracks;
        private bool _isShowStations;
        private bool _isShowArtists = true;
        private bool _filterArtist;
        private bool _useDropShadow;

        private string _logText = string.Empty;

        private bool _isLogActive;

        private bool _isAcceleratedZooming;
        private bool _isSplitGenreToBackgroundAndText = true;

        /// <summary>
        /// Sets the defaults for Lum, SatLabel and SatPoints. These three are plain
        /// auto-properties, so later changes to them raise no Notify.
        /// </summary>
        public MUDebugDataModel(MusicUniverseDataModel muDataModel)
        {
            _muDataModel = muDataModel;


            Lum = 0.60;
            SatLabel = 0.85;
            SatPoints = 0.35;
        }

        public double Lum { get; set; }
        public double SatPoints { get; set; }
        public double SatLabel { get; set; }

        /// <summary>
        /// Like the other guarded setters, this one notifies only when the value actually changes,
        /// so assigning the same count again causes no binding update.
        /// </summary>
        public int ArtistCnt
        {
            get { return _artistCnt; }
            set
            {
                if ( value != _artistCnt)
                {
                    _artistCnt = value;
                    Notify("ArtistCnt");
                }
            }
        }

        public int TrackCnt
        {
            get { return _trackCnt; }
            set
            {
                if (value != _trackCnt)
                {
                    _trackCnt = value;
                    Notify("TrackCnt");
                }
            }
        }

        public int StationCnt
        {
            get { return _stationCnt; }
            set
            {
                if (value != _stationCnt)
                {
                    _stationCnt = value;
                    Notify("StationCnt");
                }
            }
        }

        public int GenreCnt
        {
            get { return _genreCnt; }
            set
            {
                if (value != _genreCnt)
                {
                    _genreCnt = value;
                    Notify("GenreCnt");
                }
            }
        }

        /// <summary>
        /// Created on first access and cached, so every binding gets the same CommandHandler
        /// instance. The same lazy pattern is used by CmdOpenDataFile and CmdClearLog.
        /// </summary>
        public ICommand CmdReset
        {
            get
            {
                return _cmdReset ?? (_cmdReset = new CommandHandler(() =>
                {
                    ResetAction();
                }, true));
            }
        }

        public ICommand CmdOpenDataFile
        {
            get
            {
                return _cmdOpenDataFile ?? (_cmdOpenDataFile = new CommandHandler(() =>
                {
                    OpenFileDataAction();
                }, true));
            }
        }

        public ICommand CmdClearLog
        {
            get
            {
                return _cmdClearLog ?? (_cmdClearLog = new CommandHandler(() =>
                {
                    ClearLogAction();
                }, true));
            }
        }

        public void ClearLogAction()
        {
            LogText = string.Empty;
        }

        public void ResetAction()
        {
            _muDataModel.Reset();
        }

        /// <summary>
        /// Does nothing if the dialog is cancelled, because ShowDialog returns a nullable bool and
        /// only true counts as a choice.
        /// </summary>
        public void OpenFileDataAction()
        {
            OpenFileDialog openDialog = new OpenFileDialog();
            bool? result = openDialog.ShowDialog();
            if (result == true)
            {
                // Loads the chosen file first and then tells the view port, so the view refreshes
                // from the newly loaded data.
                _muDataModel.LoadDataFile(openDialog.FileName, true);
                ViewPort.ViewLoaded();
            }
        }

        public string DataFilePath
        {
            get { return _dataFilePath; }
            set
            {
                if (value != _dataFilePath)
                {
                    _dataFilePath = value;
                    Notify("DataFilePath");
                }
            }
        }

        public bool IsDebugActive
        {
            get { return _isDebugActive; }
            set
            {
                if (value != _isDebugActive)
                {
                    _isDebugActive = value;
                    Notify("IsDebugActive");
                }
            }
        }

        public int VisiblElements
        {
            get { return _visiblElements; }
            set
            {
                if (value != _visiblElements)
                {
                    _visiblElements = value;
                    Notify("VisiblElements");
                }
            }
        }

        public bool IsShowTracks
        {
            get { return _isShowTracks; }
            set
            {
                if (value != _isShowTracks)
                {
                    _isShowTracks = value;
                    Notify("IsShowTracks");
                    // The null check keeps changes made before ViewPort is assigned from
                    // reloading. LoadDataFile is called with a null path, which reloads the
                    // existing data rather than opening a new file.
                    if (ViewPort != null)
                    {
                        _muDataModel.LoadDataFile(null, false); 
                        ViewPort.ViewLoaded();
                    }
                }
            }
        }

        public bool IsShowStations
        {
            get { return _isShowStations; }
            set
            {
                if (value != _isShowStations)
                {
                    _isShowStations = value;
                    Notify("IsShowStations");
                    if (ViewPort != null)
                    {
                        // Unlike the track and artist switches, this one does not reload data. It
                        // only asks the view port to reapply its filter.
                        ViewPort.FilterChanged();
                    }
                }
            }
        }

        public bool IsShowArtists
        {
            get { return _isShowArtists; }
            set
            {
                if (value != _isShowArtists)
                {
                    _isShowArtists = value;
                    Notify("IsShowArtists");
                    if (ViewPort != null)
                    {
                        _muDataModel.LoadDataFile(null, false);
                        ViewPort.ViewLoaded();
                    }
                }
            }
        }

        public bool FilterArtist
        {
            get { return _filterArtist; }
            set
            {
                if (value != _filterArtist)
                {
                    _filterArtist = value;
                    Notify("FilterArtist");
                }
            }
        }

        public bool UseDropShadow
        {
            get { return _useDropShadow; }
            set
            {
                if (value != _useDropShadow)
                {
                    _useDropShadow = value;
                    Notify("UseDropShadow");
                }
            }
        }

        public string LogText
        {
            get { return _logText; }
            set
            {
                if (value != _logText)
                {
                    _logText = value;
                    Notify("LogText");
                }
            }
        }

        public bool IsLogActive
        {
            get { return _isLogActive; }
            set
            {
                if (value != _isLogActive)
                {
                    _isLogActive = value;
                    Notify("IsLogActive");
                }
            }
        }


        /// <summary>
        /// Lines are dropped while IsLogActive is false.
        /// </summary>
        public void UpdateLog(string line)
        {
            if (IsLogActive)
            {
                // Each call rebuilds the whole string and raises a LogText notification, so the
                // cost of logging grows with the size of the log until ClearLogAction empties it.
                LogText = LogText + line + "\r\n";
            }
        }

        public bool IsAcceleratedZooming
        {
            get
            {
                return _isAcceleratedZooming;
            }
            // This setter has no equality check, so it raises Notify even when the value does not
            // change.
            set
            {
                _isAcceleratedZooming = value;
                Notify("IsAcceleratedZooming");
            }
        }

        public bool IsSplitGenreToBackgroundAndText
        {
            get { return _isSplitGenreToBackgroundAndText; }
            set
            {
                if (value != _isSplitGenreToBackgroundAndText)
                {
                    _isSplitGenreToBackgroundAndText = value;
                    Notify("IsSplitGenreToBackgroundAndText");
                    // This switch reloads and refreshes the view in the same way as IsShowTracks
                    // and IsShowArtists.
                    if (ViewPort != null)
                    {
                        _muDataModel.LoadDataFile(null,false);
                        ViewPort.ViewLoaded();
                    }
                }
            }
        }

    }


}
