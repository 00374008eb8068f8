/*
 * Applies one-shot setup settings and keeps a one-way text channel to a local named pipe.
 * checkAndApplyTormeraSetupSettings spreads a comma-separated key=value string from CommonConfig
 * over several config singletons and then clears it. checkForEllemexLicense_2022 fills the
 * installer license from the registry only when none is set yet, so it should run after the
 * settings are applied. The pipe methods share static state: initCommunicator opens the pipe and
 * writer, writeToInstaller sends lines, and signalExitInstaller sends READY once and closes both.
 */
using ManagedConfig;
using ManagedInterfaces;
using BelsaTra.Utils;
using System.IO.Pipes;
using System.IO;
using System;
using System.Threading;

namespace IxroVex
{
    public class Installer
    {
        private static NamedPipeClientStream pipeClient = null;
        private static StreamWriter pipeWriter = null;
        /// <summary>
        /// True only after both the connect and the writer creation succeeded; signalExitInstaller
        /// clears it before writing, so READY is tried at most once per connection.
        /// </summary>
        private static bool isCommunicating = false;
        /// <summary>
        /// Text of the last successful write; writeToInstaller uses it to skip sending the same
        /// line twice in a row.
        /// </summary>
        private static string lastWrittenText = string.Empty;

        /// <summary>
        /// Returns false when there is no settings string and true otherwise, even if no entry
        /// matched a known key.
        /// </summary>
        public static bool checkAndApplyTormeraSetupSettings()
        {
            if (string.IsNullOrEmpty(CommonConfig.Instance.TormeraSetupSettings))
                return false;

            // Keys match exactly, case-sensitively and untrimmed: "Language=de,PartnerID=7" gives
            // two pairs, while " Language=de" matches nothing.
            string[] settings = CommonConfig.Instance.TormeraSetupSettings.Split(',');
            foreach (string setting in settings)
            {
                string[] keyValuePair = setting.Split('=');
                // Entries without exactly one '=' are skipped, so "a=b=c" and a bare
                // "FreeForAccount" are ignored; flag keys need some value, as in FreeForAccount=1,
                // whose text is never read.
                if (keyValuePair.Length != 2)
                    continue;

                string key = keyValuePair[0];
                string value = keyValuePair[1];
                if (key == "Language")
                {
                    CommonConfig.Instance.Language = value;
                }
                else if (key == "InstalledTormeraView")
                {
                    int viewID = -1;
                    if (int.TryParse(value, out viewID))
                        TormeraView.Instance.InstalledTormeraView = TormeraProducts.getViewType(viewID);
                }
                else if (key == "AffiliateID")
                {
                    ConfigUpdate.Instance.AffiliateId = value;
                }
                else if (key == "PartnerID")
                {
                    ConfigUpdate.Instance.PartnerId = value;
                }
                else if (key == "InstallerLicense")
                {
                    TormeraSetupData.Instance.InstallerLicense = value;
                }
                else if (key == "FreeForAccount")
                {
                    ConfigUpdate.Instance.IsFreeForAccount = true;
                }
                else if (key == "ProductActivationDialogNeeded")
                {
                    ConfigUpdate.Instance.IsProductActivationDialogNeeded = true;
                }
                else if (key == "AskNameAtProductActivation")
                {
                    ConfigUpdate.Instance.AskNameAtProductActivation = true;
                }
                else if (key == "NeedsRetailKeyExchange")
                {
                    ConfigUpdate.Instance.NeedsRetailKeyExchange = true;
                }
                else if (key == "LoginAtActivationIsOptional")
                {
                    ConfigUpdate.Instance.LoginAtActivationIsOptional = true;
                }
            }

            // Cleared so a later call returns false instead of applying the same settings again.
            CommonConfig.Instance.TormeraSetupSettings = string.Empty;
            return true;
        }

        /* 
          Reads the ellemex license from registry.
         */
        public static void checkForEllemexLicense_2022()
        {
            // In Tormera 2022 executables (32-bit and 64-bit) writes the license only in the 32-bit portion of registry under LocalMachine.
            bool tormera2022 = GenUtils.TormeraAppGeneration == "2022";
            // A license already set, for instance by an InstallerLicense setting, is kept; the
            // registry is read only when it is null or empty.
            if (tormera2022 && string.IsNullOrEmpty(TormeraSetupData.Instance.InstallerLicense))
            {
                try
                {
                    // Opening the Registry32 view explicitly lets a 64-bit process read the same
                    // location as a 32-bit one.
                    using (Microsoft.Win32.RegistryKey base32 = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32))
                    using (Microsoft.Win32.RegistryKey ellemex_key = base32.OpenSubKey("SOFTWARE\\Ellemex\\Shared\\ProductType", false))
                    {
                        // A missing subkey gives a null key, and a missing or non-string value
                        // gives null through 'as', so the license becomes null in both cases;
                        // registry exceptions are swallowed and leave it as it was.
                        TormeraSetupData.Instance.InstallerLicense = ellemex_key?.GetValue("Tormera2022_80009") as string;
                    }
                }
                catch (Exception) { }
            }
        }

        public static void initCommunicator()
        {
            try
            {
                pipeClient = new NamedPipeClientStream(
                    ".",
                    "TormeraSetupNamedPipe",
                    PipeDirection.InOut,
                    PipeOptions.WriteThrough,
                    System.Security.Principal.TokenImpersonationLevel.None);

                // Waits at most 100 ms for the pipe server; on timeout or any other failure the
                // error is only logged and isCommunicating stays false, so signalExitInstaller
                // then does nothing.
                pipeClient.Connect(100);
                // The writer buffers lines; the Flush in closeCommunicator pushes whatever is
                // still pending into the pipe.
                pipeWriter = new StreamWriter(pipeClient);
                isCommunicating = true;
            }
            catch (Exception e)
            {
                Logger.Instance().WriteLog(LogLevels.LOG_ERROR, "Installer communicator: error connecting to pipe = " + e.Message);
            }
        }

        /// <summary>
        /// Closing the StreamWriter also closes the pipe stream beneath it; both fields are nulled
        /// even when flushing fails, so later writes return false.
        /// </summary>
        private static void closeCommunicator()
        {
            if (pipeWriter != null)
            {
                try
                {
                    pipeWriter.Flush();
                    pipeWriter.Close();
                    pipeWriter.Dispose();
                }
                catch (Exception e)
                {
                    Logger.Instance().WriteLog(LogLevels.LOG_ERROR, "Installer communicator: error closing the pipe = " + e.Message);
                }
            }
            pipeWriter = null;
            pipeClient = null;
        }

        /// <summary>
        /// True when the text was written or equals the last written text; false with no writer,
        /// empty text, or a throwing write. Writing "50" twice sends one line and returns true both
        /// times.
        /// </summary>
        public static bool writeToInstaller(string text)
        {
            if (lastWrittenText == text)
                 return true;

            if (pipeWriter != null && !string.IsNullOrEmpty(text))
            {
                try
                {
                    pipeWriter.WriteLine(text);
                    lastWrittenText = text;
                    return true;
                }
                catch (Exception e)
                {
                    Logger.Instance().WriteLog(LogLevels.LOG_ERROR, "Installer communicator: error writing to pipe = " + e.Message);
                }
            }
            return false;
        }

        public static void signalExitInstaller()
        {
            if (isCommunicating)
            {
                isCommunicating = false;
                // The channel is closed only when READY was accepted; a failed write leaves the
                // writer open while isCommunicating is already false.
                if (writeToInstaller("READY"))
                {
                    closeCommunicator();
                    Thread.Sleep(500);
                }
            }
        }
    }
}
