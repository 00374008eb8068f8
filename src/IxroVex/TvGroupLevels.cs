using IxroVex.TormeraServerAPI;
using jData.media;
using jData.tv;
using IxroVex.Persistence;
using BelsaTra.Utils;
using RSControls;
using BelsaTra.DbLayer;
using System.Windows;
using BelsaTra.Localization;
using IxroVex.TormeraServerAPI.Login;
using IxroVex.Utils;

namespace IxroVex
{
    /// <summary>
    /// Explicit values keep each level's number fixed even if members are reordered.
    /// </summary>
    public enum TvGroupLevels
    {
        none = 0,
        free = 1,
        login = 2,
        subscription = 3,
        singlepay = 4
    }
}
