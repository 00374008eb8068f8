namespace IxroVex
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    using ManagedInterfaces;
    using MOP;

    using BelsaTra.RSControls;

    /// <summary>
    /// Callback which allows to invoke dialogs comming from business logic
    /// </summary>
    public class TormeraGUICallbacks
    {
        public delegate bool CreateNewUserAndLogInDelegate(ITormeraLogin al, Window owner);

        public static Action<string> Action_ShowFeatureActivationDlg;

        public static Action<ITormeraLogin> Action_OpenLoginDialog;

        public static Action<ITormeraLogin, string, string> Action_ShowLoginDialogWithAboKey;
        
        public static CreateNewUserAndLogInDelegate Action_CreateNewUserAndLogIn;

        // for facebook login bis in neue benutzer dialog platz schaffen ist
        public delegate string GetFacebookAccessTokenDelegate(string title, bool showTokenExpiredMessage);

        public static GetFacebookAccessTokenDelegate Action_GetFacebookAccessToken;

        public delegate string AskPasswordForTormeraUser(string username, System.Windows.Window parentWindow);

        public static AskPasswordForTormeraUser Action_AskPassword;

        /// <summary>
        /// Zeigt einen Dialog zur Eingabe des Lizenzschlüssels an.
        /// </summary>
        public static Action<LicenseEditDialogParams> Action_ShowLicenseEditDialog;

        public static Action Action_ChangeEncodingProfileDialog;

        /// <summary>
        /// Zeigt einen Dialog zur Einstellung der Encoding Optionen an.
        /// </summary>
        public static Action<ICaptureAudioConfig, bool> Action_ShowCaptureAudioSettingsDialog;

        /// <summary>
        /// Zeigt einen Dialog zur Einstellung der Video Capture options
        /// </summary>
        public static Action<ICaptureVideoConfig> Action_ShowCaptureVideoSettingsDialog;

        /// <summary>
        /// Zeigt einen Dialog an, der nach Einwilligung zum Löschen von Dateien fragt.
        /// </summary>
        /// <param name="viewModel">Ref. of the dialog view model </param>
        /// <returns>User input (true = "ja", false = "nein")</returns>
        public delegate bool MoAskDeleteFilesDelegate(MoAskDeleteFilesDialogViewModel viewModel);

        public static MoAskDeleteFilesDelegate Action_MoAskDeleteFiles;

        /// <summary>
        /// Zeigt einen Dialog an, der über das Löschen des letzten Duplikates informiert.
        /// </summary>
        public delegate void MoShowWillDeleteLastDuplicateMsg();

        public static MoShowWillDeleteLastDuplicateMsg Action_MoShowWillDeleteLastDuplicateMsg;

        /// <summary>
        /// Opens the duplicate manager dialog.
        /// </summary>
        public static Action<string> Action_ManageDuplicates;


        /// <summary>
        /// AutotagMovie if a movie is in focus
        /// </summary>
        public delegate TagsViewModel AutotagMovie(MovieAutotaggingParams taggingParams);

        /// <summary>
        /// Callback for movie tagging
        /// </summary>
        public static AutotagMovie Action_AutotagMovie;

        /// <summary>
        /// Zeigt einen Dialog an, der nach CDKey fragt (Composite Key Activation).
        /// </summary>
        public static Action<LicenseEditDialogParams> Action_ShowProductActivationDialog;


        #region autotagging

        
        //delegates for autotagger
        public delegate AutoTagging.TagsSearchMethodType SelectTagSearchMethodDelegate(AutoCompleteTags_SelectTagSearchMethodDialog_DataModel dm);

        public delegate AutoTagging.ApplyTagsMethodType SelectApplyTagsMethodDelegate(AutoCompleteTags_SelectApplyTagsMethodDialog_DataModel dm);

        public delegate AutoTagging.ProgressDialogResultType LaunchAutotaggerProgressDialogDelegate(AutoCompleteTags_ProgressDialog_DataModel dm, IMoAutotagger autotagger);

        public delegate AutoTagging.UseSingleFileResultType ShowNewTagsFromInternetDialogDelegate(AutoCompleteTags_NewTagsDialog_DataModel dm);

        public delegate bool ShowManualTagsSearchDialogDelegate(AutoCompleteTags_ManualTagsSearchDialog_DataModel dm);


        public static SelectTagSearchMethodDelegate Action_SelectTagSearchMethod;

        public static SelectApplyTagsMethodDelegate Action_SelectApplyTagsMethod;

        public static LaunchAutotaggerProgressDialogDelegate Action_LaunchAutotaggerProgressDialog;

        public static ShowNewTagsFromInternetDialogDelegate Action_ShowNewTagsFromInternetDialog;

        public static ShowManualTagsSearchDialogDelegate Action_ShowManualTagsSearchDialog;

        #endregion  //autotagging.


        public static Action Action_ShowAbout;

        /// <summary>
        /// Opens the WishList dialog form the options dialog.
        /// </summary>
        public static Action<ITormeraInterfaces> Action_ShowWishlistSettingsDialogFromOptions;



        /// <summary>
        /// Actions that calls a method of MainWndManager
        /// </summary>
        /// <param name="duplicatesInfo"> List of information about available duplicates</param>
        /// <returns>Dialog result</returns>
        public delegate WPFDialogResult ShowSearchResultsDuplicatesInfo_Delegate(IEnumerable<DuplicateFilesPathsInfo> duplicatesInfo);

        /// <summary>
        /// Action for showing duplicates status After Download
        /// </summary>
        public static ShowSearchResultsDuplicatesInfo_Delegate Action_ShowSearchResultsDuplicatesInfo;

        public static Action<bool> Action_RefreshCurrentSearch;

        /// <summary>
        /// Asks whether to start recording while the computer runs on battery (true = start).
        /// </summary>
        public static Func<bool> Func_ShowComputerRunningOnBatteryDialog;

        /// <summary>
        /// Warns that the computer has less RAM than recording needs (true = start anyway).
        /// </summary>
        public static Func<ICaptureVideoConfig, bool> Func_ShowRAMLimitsWarningDialog;

        /// <summary>
        /// Lists running applications that may disturb recording (true = start anyway).
        /// </summary>
        public static Func<ICaptureConfig, List<Capture.IIncompatibleApplication>, bool> Func_ShowIncompatibleApplicationsDialog;
    }
}
