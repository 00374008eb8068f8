/*
 * Tabs of a single radio station view; ShowsAndPodcasts shares the value of Shows, zero, so both
 * names compare equal.
 */
using IxroVex.TormeraEvents;
using IxroVex.TormeraServerAPI;
using IxroVex.Utils;
using SolneTor;
using jData.events;
using jData.media;
using log4net;
using IxroVex.MM;
using BelsaTra.Utils;
using RSControls;
using SearchMusic;
using System.Timers;

namespace IxroVex
{
    public enum RadioSingleStationTab
    {
        Shows,
        Playlists,
        Suggestions,
        News,
        ShowsAndPodcasts = Shows
    }
}
