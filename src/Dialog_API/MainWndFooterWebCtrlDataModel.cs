/*
 * A web control model that is shown only when a config is set and its common config enables the
 * marketing footer, in addition to the base conditions.
 */
using ManagedInterfaces;

namespace Dialog_API
{
    public class MainWndFooterWebCtrlDataModel : WebCtrlDataModel
    {
        protected ITormeraConfig config = null;
        public bool IsAllowed => config != null && config.getCommonConfig().getMarketingTormeraFooter();

        protected override bool CanShow => IsAllowed && base.CanShow;

        /// <summary>
        /// Setting the config re-raises IsVisible and Height so the view re-evaluates them; until
        /// this is called, the model stays hidden.
        /// </summary>
        internal void setConfig(ITormeraConfig config)
        {
            this.config = config;
            onCfgChanged();
        }

        public void onCfgChanged()
        {
            notifyStateChanged();
        }
    }
}
