/*
 * Checks that RadioConfig reads registered defaults, that a snapshot's changes reach the store
 * only through SaveToConfig, that saved values survive re-reading the file, and that
 * ResetToDefaults restores the defaults. The assembly attribute turns off parallel runs for every
 * test class, since Config.FilePath and other singletons are shared.
 */
using System.IO;
using BelsaTra.BaseServicesNet;
using ManagedConfig;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxroVex.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void RadioSettingsKeepTheirDefaultsAndWhatIsSavedAcrossARestart()
        {
            // A random temp file name gives this run an empty store.
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Config.FilePath = file;
            var registering = new RadioConfig(true);
            // The instance built with true registers the radio keys and their defaults; 120 is
            // read before anything is saved.
            registering.RegisterConfigValues();
            Assert.Equal(120, new RadioConfig().StopStationsSongLengthMinutes);

            var snapshot = new RadioConfig();
            snapshot.StopStationsSongLengthMinutes = 55;
            snapshot.SuppressFarEastStations = true;
            Assert.Equal(120, new RadioConfig(true).StopStationsSongLengthMinutes); // a snapshot keeps changes until saved
            snapshot.SaveToConfig();

            Config.FilePath = file; // the store reads its file again, as at the next start
            var reloaded = new RadioConfig();
            Assert.Equal(55, reloaded.StopStationsSongLengthMinutes);
            Assert.True(reloaded.SuppressFarEastStations);
            // IsKeyMine accepts a radio key and refuses a key from another settings group.
            Assert.True(registering.IsKeyMine(RadioConfig.key_SuppressFarEastStations));
            Assert.False(registering.IsKeyMine("USER.MVR_Settings.IsBestOnly"));

            new RadioConfig(true).ResetToDefaults();
            Assert.Equal(120, new RadioConfig().StopStationsSongLengthMinutes);
            File.Delete(file);
        }
    }
}
