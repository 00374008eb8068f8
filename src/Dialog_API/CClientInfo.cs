/*
 * Fills in the client details when it is built: the reason both as a number and as its enum name,
 * the active and preferred views, the assembly version, the UI culture name and the OS version
 * string. Machine details come from DialogAPIData when one is given.
 */
using System;
using System.Globalization;
using ManagedConfig;

namespace Dialog_API
{
    /// <summary>
    /// The client information sent with every dialog server call (clientinfo, getaction,
    /// restrictedfeature): why the client reports and what it runs on.
    /// </summary>
    public class CClientInfo
    {
        public int reason;
        public string reasonText;
        public int tormeraView;
        public int preferredTormeraView;
        public string clientVersion;
        public string language;
        public string osVersion;
        public bool is64BitOS;
        public string screenResolution;
        public string tormeraHash;
        public bool traySeesClient;
        public string affiliateId;

        /// <summary>
        /// Leaves every field at its default value.
        /// </summary>
        public CClientInfo()
        {
        }

        public CClientInfo(ciReason mainReason, DialogAPIData data)
        {
            reason = (int)mainReason;
            reasonText = mainReason.ToString();
            tormeraView = (int)DialogAPIStatics.ActiveTormeraView;
            preferredTormeraView = (int)DialogAPIStatics.PreferredTormeraView;
            clientVersion = typeof(CClientInfo).Assembly.GetName().Version.ToString();
            language = CultureInfo.CurrentUICulture.Name;
            osVersion = Environment.OSVersion.VersionString;
            // Without data, the 64-bit flag, resolution, hash and tray flag keep their defaults
            // (false or null).
            if (data != null)
            {
                is64BitOS = data.is64BitOS;
                screenResolution = data.screenResolution;
                tormeraHash = data.tormeraHash;
                traySeesClient = data.traySeesClient;
            }
            // A failure while reading the affiliate id must not stop the info from being built, so
            // any exception leaves it null.
            try
            {
                affiliateId = ConfigUpdate.Instance != null ? ConfigUpdate.Instance.AffiliateId : null;
            }
            catch (Exception)
            {
                affiliateId = null;
            }
        }
    }
}
