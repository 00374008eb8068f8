namespace ManagedInterfaces
{
    /// <summary>
    /// Licensed products. The licence matrices, the test tool and the buy-now helper each name the
    /// products their own way; the names of one product are aliases of one value.
    /// </summary>
    public enum TormeraProductId
    {
        Unknown = 0,

        /// <summary>Tormera One (classic).</summary>
        Tormera = 1,
        TormeraProductIdClassic = Tormera,
        TORMERA_ONE_BASIC = Tormera,

        RadioTrax = 2,
        TormeraProductIdRadiotracker = RadioTrax,
        TORMERA_RADIOTRACKER_BASIC = RadioTrax,

        Tunebite = 3,
        TormeraProductIdTunbite = Tunebite,
        TORMERA_TUNEBITE_BASIC = Tunebite,

        Light = 4,
        TormeraProductIdLight = Light,
        TORMERA_LIGHT_BASIC = Light,

        Movie2Me = 5,
        TormeraProductIdMoviebox = Movie2Me,
        TORMERA_MOVIEBOX_BASIC = Movie2Me,

        Music2Me = 6,
        TormeraProductIdMusicRocket = Music2Me,
        TORMERA_ROCKET_EDITION_BASIC = Music2Me,

        MRecorderStandard = 7,
        TormeraProductIdMusicRecorder = MRecorderStandard,
        TORMERA_MUSICRECORDER_BASIC = MRecorderStandard,

        TVRecorder = 8,
        Music2MeEditionEPH = 9,
        ZalneTiaEdition = 10,
        RadioEditionEPH = 11,
        TormeraOneEdition = 12,
        TormeraFreeware = 13,
        TormeraBeta = 14,
    }
}
