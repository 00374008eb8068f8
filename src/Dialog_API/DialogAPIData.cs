using ManagedInterfaces;

namespace Dialog_API
{
    /// <summary>
    /// What the Dialog API knows about the running program (config, licence manager, system
    /// facts, the launcher) and the last update block the dialog server sent.
    /// </summary>
    public class DialogAPIData
    {
        public ITormeraConfig rsConfig;
        public ILicenseManager licenseManager;
        public bool is64BitOS;
        public string screenResolution;
        public string tormeraHash;
        public IDialogLauncher dialogLauncher;
        public bool traySeesClient;
        public UpdateBlock updateBlock;
        public ActivityDelayHandler delayHandler = new ActivityDelayHandler();

        /// <summary>The general part of the buy-now dialog of the update block, or null.</summary>
        public DialogDescriptionGeneral getBuyNowDialogDescription()
        {
            if (updateBlock == null || updateBlock.Buynow == null || updateBlock.Buynow.DialogDescription == null)
            {
                return null;
            }
            return updateBlock.Buynow.DialogDescription.General;
        }
    }
}
