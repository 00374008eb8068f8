/*
 * Carries user settings and data files over from an older installation into the current one.
 * importRegistryValues copies a fixed set of registry subkeys from the old root key to the new
 * one. importFiles copies chosen files and folders from the old local data folder to the new one.
 * importFiles also stores two source paths in the static properties so that other code can later
 * read covers and ripping buffers from the old location. Both methods are static, keep no other
 * state, and catch their exceptions and log them at ASSERT level rather than pass them on.
 */
using BelsaTra.Utils;
using System;
using System.IO;

namespace IxroVex
{
    public class ImportFromOlderVersion
    {
        /// <summary>
        /// Source path of the old covers folder. It stays null until importFiles has run through
        /// its MusicOrganizer step, and it stays null if that step throws before the assignment.
        /// Only the path is stored: nothing is copied here and the folder's existence is not
        /// checked.
        /// </summary>
        public static string OldCoversFolder
        {
            get;
            private set;
        }
        /// <summary>
        /// Path of the old AudioCutterCore folder. It is set in the same step as OldCoversFolder,
        /// right after it and under the same conditions.
        /// </summary>
        public static string PreviousVersionRippingBuffersFolder
        {
            get;
            private set;
        }

        /// <summary>
        /// All copies share one try block, so an exception from any key skips every key listed
        /// after it, while the keys before it stay copied. Each path is a registry key path with a
        /// backslash and the subkey name appended; for example, a root R gives R\Common. Some calls
        /// pass a comma-separated list of value names to CopyKey as a third argument.
        /// </summary>
        public static void importRegistryValues(string oldRegPath, string newRegPath)
        {
            try
            {
                Utils.RegistryUtils.CopyKey(oldRegPath + @"\Capture_general", newRegPath + @"\Capture_general");
                Utils.RegistryUtils.CopyKey(oldRegPath + @"\CaptureBackend", newRegPath + @"\CaptureBackend");
                Utils.RegistryUtils.CopyKey(oldRegPath + @"\Common", newRegPath + @"\Common", "TormeraLocalAppDataPath, TormeraCommonAppDataPath, CurrentSkinName, IsRestartInProgress, AppGuiState, AppGuiTabView, TormeraConcept_Type, TormeraConcept_Value");
                Utils.RegistryUtils.CopyKey(oldRegPath + @"\DVDRipper", newRegPath + @"\DVDRipper");
                Utils.RegistryUtils.CopyKey(oldRegPath + @"\EB_Profiles", newRegPath + @"\EB_Profiles", "DesiredLicensedAudioProfile, DesiredLicensedAudioHqProfile, DesiredLicensedVideoProfile");
                Utils.RegistryUtils.CopyKey(oldRegPath + @"\EB_Settings", newRegPath + @"\EB_Settings");
                Utils.RegistryUtils.CopyKey(oldRegPath + @"\MediaManager", newRegPath + @"\MediaManager", "ViewDisplayType");
                Utils.RegistryUtils.CopyKey(oldRegPath + @"\MediaPlayer", newRegPath + @"\MediaPlayer");
                Utils.RegistryUtils.CopyKey(oldRegPath + @"\MetaWeb", newRegPath + @"\MetaWeb");
                Utils.RegistryUtils.CopyKey(oldRegPath + @"\MVR_Settings", newRegPath + @"\MVR_Settings", "SelectedTabType");
                Utils.RegistryUtils.CopyKey(oldRegPath + @"\NewsTab", newRegPath + @"\NewsTab");
                Utils.RegistryUtils.CopyKey(oldRegPath + @"\Player", newRegPath + @"\Player");
                Utils.RegistryUtils.CopyKey(oldRegPath + @"\Playlist", newRegPath + @"\Playlist");
                Utils.RegistryUtils.CopyKey(oldRegPath + @"\PM_Settings", newRegPath + @"\PM_Settings");
                Utils.RegistryUtils.CopyKey(oldRegPath + @"\PodcastSettings", newRegPath + @"\PodcastSettings");
                Utils.RegistryUtils.CopyKey(oldRegPath + @"\PostProcessing_Settings", newRegPath + @"\PostProcessing_Settings");
                Utils.RegistryUtils.CopyKey(oldRegPath + @"\RTUserSettings", newRegPath + @"\RTUserSettings", "WmaMinBrowseBitrate, WmaMinMassRippingBitrate, EnableWmaBrowse, EnableWmaMassRipping");
                Utils.RegistryUtils.CopyKey(oldRegPath + @"\TB_Capture", newRegPath + @"\TB_Capture");
                Utils.RegistryUtils.CopyKey(oldRegPath + @"\TB_Finalize", newRegPath + @"\TB_Finalize");
                Utils.RegistryUtils.CopyKey(oldRegPath + @"\TVPrograms", newRegPath + @"\TVPrograms");
                Utils.RegistryUtils.CopyKey(oldRegPath + @"\WishlistJobSettings", newRegPath + @"\WishlistJobSettings", "UseWMARadioStations, MinimumBitrateWMA");
            }
            catch (Exception exc)
            {
                Logger.Instance().WriteLog(LogLevels.ASSERT, "importRegistryValues from " + oldRegPath + " to " + newRegPath + " failed: " + exc.Message);
            }
        }

        /// <summary>
        /// Each area (credentials, Wishlists, the sync folder, MusicOrganizer data) has its own try
        /// block. A failure in one area is logged and the next area still runs.
        /// </summary>
        public static void importFiles(string oldVersionLocalData, string newVersionLocalData)
        {
            try
            {
                string src = Path.Combine(oldVersionLocalData,@"PluginsManager\credentials.enc");
                string dest = Path.Combine(newVersionLocalData,@"PluginsManager\credentials.enc");
                // File.Copy without the overwrite flag throws if the target file already exists or
                // its folder is missing. The exception is caught below and logged, and any
                // existing target file is left as it was.
                if (File.Exists(src)) File.Copy(src, dest);
            }
            catch (Exception exc)
            {
                Logger.Instance().WriteLog(LogLevels.ASSERT, "ImportFromOlderVersion credentials.enc folder failed: " + exc.Message);
            }

            try
            {
                // Whole folders are copied with GenUtils.XCopy; any exception from it is logged
                // under the folder's name.
                GenUtils.XCopy(Path.Combine(oldVersionLocalData, "Wishlists"), Path.Combine(newVersionLocalData, "Wishlists"));
            }
            catch (Exception exc)
            {
                Logger.Instance().WriteLog(LogLevels.ASSERT, "ImportFromOlderVersion Wishlists folder failed: " + exc.Message);
            }

            try
            {
                GenUtils.XCopy(Path.Combine(oldVersionLocalData, "TormeraSync"), Path.Combine(newVersionLocalData, "TormeraSync"));
            }
            catch (Exception exc)
            {
                Logger.Instance().WriteLog(LogLevels.ASSERT, "ImportFromOlderVersion TormeraSync folder failed: " + exc.Message);
            }

            try
            {
                string srcMODir = Path.Combine(oldVersionLocalData, @"MusicOrganizer");
                string destMODir = Path.Combine(newVersionLocalData, @"MusicOrganizer");
                string previousVersionDataDir = Path.Combine(destMODir, "PreviousVersionData");
                // The target folder is created before anything is copied into it; CreateDirectory
                // does nothing when the folder already exists.
                Directory.CreateDirectory(destMODir);

                //copy devices.xml from old Roaming folder or new PreviousVersionData 
                string src = Path.Combine(srcMODir,@"devices.xml");
                // A devices.xml at the root of the old folder is copied to the new root with
                // overwrite. Otherwise the file is looked for under Devices and, if present,
                // copied into PreviousVersionData instead of the live location.
                if (File.Exists(src)) File.Copy(src, System.IO.Path.Combine(destMODir ,"devices.xml"), true);
                else //this is migration from newer version
                {
                    src = System.IO.Path.Combine(srcMODir, @"Devices\devices.xml");
                    if (File.Exists(src))
                    {
                        Directory.CreateDirectory(previousVersionDataDir);
                        File.Copy(src, System.IO.Path.Combine(previousVersionDataDir, "devices.xml"), true);
                    }
                }

                //copy modb.sqlite from old Roaming folder or new PreviousVersionData - deprecated
                src = Path.Combine(srcMODir, @"modb.sqlite");
                // The same choice as for devices.xml: a root modb.sqlite goes to the new root, or
                // else a file named modb is put in PreviousVersionData.
                if (File.Exists(src)) File.Copy(src, Path.Combine(destMODir, "modb.sqlite"), true);
                else
                {
                    src = Path.Combine(srcMODir, @"modb");
                    if (File.Exists(src))
                    {
                        Directory.CreateDirectory(Path.Combine(previousVersionDataDir));
                        File.Copy(src, Path.Combine(previousVersionDataDir, "modb"), true);
                    }
                }
                //copy ProgressStatistics.xml if file exists
                src = Path.Combine(srcMODir, @"ProgressStatistics.xml");
                // Optional files are copied with overwrite only when they exist in the old folder;
                // a missing file is skipped silently.
                if (File.Exists(src)) File.Copy(src, Path.Combine(destMODir, "ProgressStatistics.xml"), true);

                //copy Rules.xml
                src = Path.Combine(srcMODir, @"Rules.xml");
                if (File.Exists(src)) File.Copy(src, Path.Combine(destMODir, "Rules.xml"), true);

                //raw covers folder
                OldCoversFolder = Path.Combine(srcMODir, @"Covers");

                // This is reached only if no copy above threw, because both path assignments come
                // after all the copies in this try block.
                PreviousVersionRippingBuffersFolder = Path.Combine(oldVersionLocalData, @"AudioCutterCore");
            }
            catch (Exception exc)
            {
                Logger.Instance().WriteLog(LogLevels.ASSERT, "ImportFromOlderVersion (MediaManager) from " + oldVersionLocalData + " to " + newVersionLocalData + " failed: " + exc.Message);
            }
        }
    }
}
