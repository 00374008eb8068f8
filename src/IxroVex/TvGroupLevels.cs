/*
 * TV access levels from none through free, login and subscription to singlepay, numbered 0 to 4.
 */
using IxroVex.TormeraServerAPI;
using jData.media;
using BelsaTra.Utils;
using RSControls;
using System.Windows;
using IxroVex.Utils;

namespace IxroVex
{
    public enum TvGroupLevels
    {
        none = 0,
        free = 1,
        login = 2,
        subscription = 3,
        singlepay = 4
    }
}
