using BelsaTra.Utils;
using IxroVex;
using IxroVex.TaskDialogs;
using ManagedConfig;

namespace SearchMusic
{
    /// <summary>
    /// Confirmation dialogs the user answers before the search records anything.
    /// </summary>
    public static class UserConfirmationDialogsManager
    {
        /// <summary>
        /// Shows the legal notice about recording from the search and returns whether the user
        /// agreed. Once the user ticked "don't show again" (IsDownloadConfDlgEnabled false), the
        /// notice is skipped and counts as agreed.
        /// </summary>
        public static bool showLegalWarning4SearchMusicRecord()
        {
            if (CSearchMusicConfig.Instance != null && !CSearchMusicConfig.Instance.IsDownloadConfDlgEnabled)
                return true;

            var options = TaskDialogOptions.Default;
            options.Title = TormeraInfo.Instance.AppName4GUI;
            options.MainInstruction = GUIUtils.GetStringResource("SearchMusic_LegalWarning_Title");
            options.Content = GUIUtils.GetStringResource("SearchMusic_LegalWarning_Text");
            options.VerificationText = GUIUtils.GetStringResource("DontShowThisMessageAgain");
            options.CommonButtons = TaskDialogCommonButtons.YesNo;
            options.MainIcon = TaskDialogIcon.Warning;

            TaskDialogResult result = TaskDialog.Show(options);
            bool agreed = result != null && result.Result == TaskDialogSimpleResult.Yes;
            if (agreed && result.VerificationChecked == true && CSearchMusicConfig.Instance != null)
                CSearchMusicConfig.Instance.IsDownloadConfDlgEnabled = false;
            return agreed;
        }
    }
}
