/*
 * Describes one search plugin for the search view: its name, version, display text or image,
 * capability flags and selection state, with bindable setters. Because the constructor is private,
 * instances come only from the two factories. BuildNormalPluginInfo parses a version from the
 * plugin's info string. BuildFakePluginInfo makes an entry with no version and no image, marked so
 * that its results-shown callback stays silent. UpdatePluginInfoString can be called again later
 * to re-read the version.
 */
using ManagedInterfaces;
using System;

using BelsaTra.Utils;

namespace SearchMusic
{
    public class SearchPluginInfo : BindableObject
    {
        public string Name { get; private set; }
        private string pluginInfoString;

        public string Version { get; private set; }
        public string DisplayText { get; private set; }
        public string ImagePath { get; private set; }

        private const string VERSION_START = "Version=";

        /// <summary>
        /// Set only by BuildFakePluginInfo; a fake entry still stores IsShowingResults but does not
        /// fire isShowingResultsChanged.
        /// </summary>
        public readonly bool isFakePlugin;

        public bool IsAddedToGUI { get; set; }
        public bool IsAudio { get; private set; }

        public bool HasFunctionality_DownloadEx { get; private set; }

        /// <summary>
        /// Address the plugin's favicon is cached from; null when the plugin names none.
        /// </summary>
        public string UrlForFavIconsCache { get; set; }

        /// <summary>
        /// True for plugins of installed software with a player of its own (rather than a web site).
        /// </summary>
        public bool HasLocalPlayerFunctionality { get; set; }

        /// <summary>
        /// Version is empty until one is parsed, so a fake plugin named X yields "X:".
        /// </summary>
        public string NameAndVersion
        {
            get { return Name + ":" + Version; }
        }


        private bool isSelectedForSearch;
        public bool IsSelectedForSearch
        {
            get { return isSelectedForSearch; }
            set
            {
                SetAndNotify( ref isSelectedForSearch, value );
            }
        }

        private bool isShowingResults = true;
        public bool IsShowingResults
        {
            get { return isShowingResults; }
            set
            {
                // The callback is queued on the UI dispatcher instead of running inline, and only
                // when the value changed, the plugin is not fake and a handler is set.
                if( SetAndNotify( ref isShowingResults, value ) && !isFakePlugin && isShowingResultsChanged != null )
                {
                    UIDispatcher.BeginInvoke( isShowingResultsChanged );
                }
            }
        }

        public Action isShowingResultsChanged;

        // may throw    !
        private SearchPluginInfo( string name, string displayText, string imagePath, bool hasFunctionalityDownloadEx, bool isFakePlugin, bool hasVideo )
        {
            // Trim throws on a null name, so callers must pass a non-null name. The version starts
            // empty and stays that way until UpdatePluginInfoString succeeds.
            Name = name.Trim();
            pluginInfoString = string.Empty;
            Version = string.Empty;
            DisplayText = displayText;
            ImagePath = imagePath;
            this.isFakePlugin = isFakePlugin;
            IsAddedToGUI = false;
            HasFunctionality_DownloadEx = hasFunctionalityDownloadEx;
            IsAudio = !hasVideo;
        }


        //  set Version    ... name is own sfm  + external version is 2017.1.7370 eg
        //   After the plugins are loaded we call plugin.getPluginInfo  bool CmediaServices.UpdateMusicPlugins()

        //plugin.getPluginInfo = Manual:1.00;Version=2.2.0.3;SearchVitaminic:1.2.1;AlbumSearchVitaminic:1.1.2;        
        //plugin.getPluginInfo = Manual:1.00;Version=7350;SearchCDigita:1.6.1;AlbumSearchCdigita:1.3.0;   

        public bool UpdatePluginInfoString( string newInfoString )
        {
            // An unchanged string returns false without parsing it again. On any failure the error
            // is logged and both Version and the stored string keep their previous values, so a
            // later call with the same bad string is parsed and logged again.
            if( string.Equals( pluginInfoString, newInfoString ) ) return false;
            if( string.IsNullOrEmpty( newInfoString ) )
            {
                Logger.Instance().WriteLog( LogLevels.Error, "Plugin version not found - missing info string: " + Name );
                return false;
            }

            int versionStart = newInfoString.IndexOf( VERSION_START );
            if( versionStart < 0 )
            {
                Logger.Instance().WriteLog( LogLevels.Error, "Plugin version not found in info string: " + newInfoString );
                return false;
            }
            versionStart += VERSION_START.Length;

            int versionEnd = newInfoString.IndexOf( ";", versionStart );
            if( versionEnd < 0 )
            {
                Logger.Instance().WriteLog( LogLevels.Error, "Plugin version not found in info string: " + newInfoString );
                return false;
            }

            Version = newInfoString.Substring( versionStart, versionEnd - versionStart ).Trim();
            pluginInfoString = newInfoString;
            return true;
        }

        public static SearchPluginInfo BuildNormalPluginInfo( string name, string pluginInfoStr, string imagePath,
                                                              bool hasFunctionalityDownloadEx, bool hasVideo )
        {
            // The name is used as the text label only when no image path is given; with an image,
            // the label is empty.
            string displayText = ( string.IsNullOrEmpty( imagePath ) ) ? name : "";
            SearchPluginInfo result = new SearchPluginInfo( name, displayText, imagePath, hasFunctionalityDownloadEx, false, hasVideo );
            result.UpdatePluginInfoString( pluginInfoStr );
            return result;
        }

        public static SearchPluginInfo BuildFakePluginInfo( string name, string displayText )
        {
            // Fake entries pass hasVideo as false, so IsAudio is true. They get no info string, so
            // Version stays empty.
            return new SearchPluginInfo( name, displayText, string.Empty, false, true, false );
        }
    }
}
