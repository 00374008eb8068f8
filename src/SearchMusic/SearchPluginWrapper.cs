/*
 * Presents one search source as a bindable object for the UI: either a plugin described by
 * SearchPluginInfo or the shared local-library entry. Instances come from New or the static
 * MyMusicInstance. Managed plugin objects are attached later through setters that also notify the
 * properties derived from them. IsEnabled reads and writes different backing state for each Type.
 */
using ManagedInterfaces;
using BelsaTra.Utils;
using System;
using System.Windows;
using System.Windows.Input;

using IxroVex;

namespace SearchMusic
{
    public class SearchPluginWrapper : BindableObject
    {
        /// <summary>
        /// Builds the local-library entry; Type is never assigned here, so it keeps its default,
        /// Types.MyMusic, which IsEnabled relies on.
        /// </summary>
        private SearchPluginWrapper()
        {
            Id = "MYMUSIC";
            Name = GUIUtils.GetStringResource("SearchMusic_PluginsChoice_MyMusic_Caption");
            Icon = GUIUtils.GetResource("ic_pathGeometry_status_localFile", null);
            IsEnabled = true;
        }

        private SearchPluginWrapper(SearchPluginInfo pluginInfo)
        {
            PluginInfo = pluginInfo;
            Name = pluginInfo.Name;
            // Example: "Sound Hub.com" becomes "SOUND HUB.COM", then "SOUNDHUB.COM", then
            // "SOUNDHUB"; upper-casing first lets ".com" in any case match.
            Id = pluginInfo.Name.ToUpperInvariant().Replace(" ", "").Replace(".COM", "");
            Icon = ImageUtils.GetImageFromFile(pluginInfo.ImagePath);
            UrlForFavicon = pluginInfo.UrlForFavIconsCache;
            // Plugins with local player functionality become Software; all others become Website.
            Type = pluginInfo.HasLocalPlayerFunctionality ? Types.Software : Types.Website;
        }

        #region Properties

        public SearchPluginInfo PluginInfo { get; }

        public IPluginManaged PluginManaged
        {
            get => pluginManaged;
            set => SetAndNotify(ref pluginManaged, value, nameof(PluginManaged), nameof(IsOptionButtonVisible));
        }

        public ILocalPlayerPluginManaged LocalPlayerPluginManaged
        {
            get => localPlayerPluginManaged;
            set
            {
                // Software entries take IsEnabled from this object's connection state, so a real
                // change must refresh it too.
                if (SetAndNotify(ref localPlayerPluginManaged, value, nameof(LocalPlayerPluginManaged), nameof(IsOptionButtonVisible)))
                    Notify(nameof(IsEnabled));
            }
        }

        public Types Type { get; }

        public bool IsOptionButtonVisible
        {
            get
            {
                // With a local player attached the options button always shows; otherwise it needs
                // a plugin that supports several retrieval modes, and it stays hidden when no
                // plugin is attached.
                if (LocalPlayerPluginManaged == null)
                    return PluginManaged?.SupportsDifferentContentRetrievingModes ?? false;
                return true;
            }
        }

        #endregion

        #region Where it is used

        public bool IsLocalSoftware => Type == Types.Software;
        public static SearchPluginWrapper MyMusicInstance { get; } = new SearchPluginWrapper();
        public string Id { get; }
        public string Name { get; }
        public string Description { get; }
        public object Icon { get; }
        public string UrlForFavicon { get; }
        public bool IsAudio => PluginInfo?.IsAudio ?? false;
        /// <summary>
        /// Without PluginInfo, as for the local library entry, visibility is the opposite of
        /// IsTormeraUniverse.
        /// </summary>
        public bool IsVisible => PluginInfo?.IsSelectedForSearch ?? !TormeraInfo.Instance.IsTormeraUniverse;

        public bool IsEnabled
        {
            get
            {
                switch (Type)
                {
                    case Types.MyMusic: return isEnabled;
                    case Types.Software: return LocalPlayerPluginManaged?.IsConnected ?? false;
                    default: return PluginInfo?.IsShowingResults ?? false;
                }
            }
            set
            {
                // Skipping equal values matters for Software, where setting runs a
                // connect/disconnect command instead of storing the value.
                if (IsEnabled == value)
                    return;

                switch (Type)
                {
                    case Types.MyMusic:
                        isEnabled = value;
                        break;
                    case Types.Software:
                        // The value itself is not stored: the getter keeps reporting IsConnected,
                        // and if the command is unset only the notification below happens.
                        ConnectDisconnectLocalPluginCommand?.Execute(LocalPlayerPluginManaged);
                        break;
                    default:
                        if (PluginInfo != null)
                            PluginInfo.IsShowingResults = value;
                        break;
                }

                Notify(nameof(IsEnabled));
            }
        }

        public enum Types
        {
            MyMusic,
            Software,
            Website,
            Plugin
        }

        #endregion

        #region Static members

        public static SearchPluginWrapper New(SearchPluginInfo pluginInfo)
        {
            return new SearchPluginWrapper(pluginInfo);
        }

        public void Reload()
        {
            // Re-raises notifications so bindings re-read computed values like IsVisible and
            // IsEnabled, which read PluginInfo and TormeraInfo without notifications of their own.
            NotifyAll();
        }

        /// <summary>
        /// Shared by every instance; it must be set before IsEnabled is toggled on Software
        /// entries.
        /// </summary>
        public static ICommand ConnectDisconnectLocalPluginCommand { get; set; }

        #endregion

        #region Fields

        private IPluginManaged pluginManaged;
        private ILocalPlayerPluginManaged localPlayerPluginManaged;
        private bool isEnabled;

        #endregion
    }
}
