/*
 * Pushes the current app language into every label, button and accessibility name on the settings
 * pages, and renders the account and update state the window holds in _account and _update.
 * Localize reassigns the texts directly from Strings and hands each section to its own helper
 * (about, account, screens, friends and others), so a language switch is applied in place without
 * rebuilding the window. ShowAccount and ShowUpdate store the state they are given and then
 * re-render from those fields. Each one compares a coarse step number taken before and after the
 * change, so an entry animation plays only when the visible card or step really changes. The
 * button handlers here forward the user's action to _commands, and the update button reads the
 * last stored result to decide what it does.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App.Views;

internal sealed partial class MainWindow
{
    /// <summary>Texts follow the app language.</summary>
    private void Localize()
    {
        // Every assignment here overwrites the previous text, so calling Localize again after a
        // language change leaves no stale wording, provided each new control is added to this list
        // or to one of the helpers it calls.
        NavTools.Content = Strings.Tools_Title;
        NavSettingsLabel.Text = Strings.Tools_Settings;
        // Right after the navigation is relabelled, the hosted tools page is asked to relocalize
        // itself. The as-cast skips any content that does not implement IToolsHost, and null
        // content as well.
        LocalizeToolsNavigation();
        (ToolsContent.Content as MeldeRio.Windows.App.Office.IToolsHost)?.Relocalize();
        Title = Strings.AppTitle;
        UnpairedTitle.Text = Strings.Unpaired_Title;
        UnpairedBody.Text = Strings.Unpaired_Body;
        ShowQrButton.Content = Strings.Unpaired_ShowQr;
        PairingTitle.Text = Strings.Pairing_Title;
        PairingInstructions.Text = Strings.Pairing_Instructions;
        CancelPairingButton.Content = Strings.Pairing_Cancel;
        PairedBody.Text = Strings.Paired_Body;
        RepairButton.Content = Strings.Paired_Repair;
        UnpairButton.Content = Strings.Paired_Unpair;
        AutostartText.Text = Strings.Desc_Autostart;
        NotificationsText.Text = Strings.Desc_Notifications;
        CrashReportingText.Text = Strings.Desc_Crash;
        UsageTrackingText.Text = Strings.Desc_Usage;
        MusicText.Text = Strings.Desc_Music;
        LocalizeMusicThemes();
        LocalizeIslandSkins();
        IslandText.Text = Strings.Desc_Claude;
        CodexText.Text = Strings.Desc_Codex;
        CodexTrustButton.Content = Strings.Agents_OpenHooks;
        CodexTrustText.Text = Strings.Agents_TrustOnce;
        StartupGroup.Text = Strings.Settings_Group_Startup;
        ReportsGroup.Text = Strings.Settings_Group_Reports;
        PetText.Text = Strings.Desc_Pet;
        PetRoamText.Text = Strings.Desc_PetRoam;
        PetMusicText.Text = Strings.Desc_PetMusic;
        ClipboardText.Text = Strings.Desc_Clipboard;
        QuickPasteText.Text = Strings.Desc_QuickPaste;
        LanReceiveText.Text = Strings.Desc_Lan;
        ThemeLabel.Text = Strings.Settings_Theme;
        ThemeSystem.Content = Strings.Settings_Theme_System;
        ThemeLight.Content = Strings.Settings_Theme_Light;
        // The chained assignment gives the island's Dark option and the app theme's Dark option
        // the same string.
        IslandThemeDark.Content = ThemeDark.Content = Strings.Settings_Theme_Dark;
        IslandThemeLight.Content = Strings.Settings_Theme_Light;
        IslandThemeLabel.Text = Strings.Settings_IslandTheme;
        IslandShapeLabel.Text = Strings.Settings_IslandShape;
        IslandShapePill.Content = Strings.Settings_IslandShape_Pill;
        IslandShapeNotch.Content = Strings.Settings_IslandShape_Notch;
        IslandSizeTitle.Text = Strings.Settings_IslandSize;
        // Re-applies the row lock for the current shape, because LockIslandRows may set texts that
        // would otherwise stay in the old language. IsChecked is nullable, so comparing with true
        // treats an unset state as Pill.
        LockIslandRows(IslandShapeNotch.IsChecked == true);
        IslandSizeReset.Content = Strings.Settings_IslandSize_Reset;
        IslandSizeDefault.Text = Strings.Settings_IslandSize_Default;
        AutomationProperties.SetName(IslandSizeSlider, Strings.Settings_IslandSize);
        LanguageLabel.Text = Strings.Settings_Language;
        // Each chained line from here on gives a navigation entry and its page heading the same
        // string.
        NavPairing.Content = PairingHeading.Text = Strings.Nav_Pairing;
        NavGeneral.Content = GeneralHeading.Text = Strings.Nav_General;
        NavIsland.Content = IslandHeading.Text = Strings.Nav_Island;
        IncenseTitle.Text = Strings.Incense_Rooms;
        IncenseText.Text = Strings.Incense_Setting_Text;
        // The period is appended here, so it is not part of the resource text.
        IncenseNeedsText.Text = Strings.Incense_Setting_NeedsGoogle + ".";
        IncenseSignInLink.Text = Strings.Incense_Setting_SignIn;
        IncenseOnNote.Text = Strings.Incense_Setting_On;
        NavPets.Content = PetsHeading.Text = Strings.Nav_Pets;
        NavAgents.Content = AgentsHeading.Text = Strings.Nav_Agents;
        NavFolders.Content = FoldersHeading.Text = Strings.Nav_Folders;
        NavScreenshot.Content = ScreenshotHeading.Text = Strings.Nav_Screenshot;
        ScreenshotText.Text = Strings.Desc_Screenshot;
        HotkeyLabel.Text = Strings.Row_ScreenshotHotkey;
        HotkeyHint.Text = Strings.Desc_Hotkey;
        ResetShortcutButton.Content = Strings.Screenshot_Reset;
        // The screenshot and recording change buttons share one label.
        ChangeRecShortcutButton.Content = ChangeShortcutButton.Content = Strings.Screenshot_Change;
        // The shortcut text is rebuilt after the labels change because its display wording can
        // depend on the language.
        ShowShortcut();
        NavRecording.Content = RecordingHeading.Text = Strings.Nav_Recording;
        RecordingText.Text = Strings.Desc_Recording;
        RecShortcutLabel.Text = Strings.Row_ScreenshotHotkey;
        // The recording reset button reuses the screenshot reset wording and swaps the literal
        // "F9" for the recording default's label. If a translation does not contain "F9", the text
        // is shown as it is.
        ResetRecShortcutButton.Content = Strings.Screenshot_Reset.Replace("F9", Screenshot.HotkeySpec.RecordingDefault.Label);
        RecShortcutButton.Refresh();
        RecAreaLabel.Text = Strings.Rec_Area;
        RecAreaScreen.Content = Strings.Rec_Area_Screen;
        RecAreaRegion.Content = Strings.Rec_Area_Region;
        RecFpsLabel.Text = Strings.Rec_Fps;
        RecFps24.Content = Strings.Rec_Fps24;
        RecFps30.Content = Strings.Rec_Fps30;
        RecFps60.Content = Strings.Rec_Fps60;
        RecFolderLabel.Text = Strings.Rec_Folder;
        RecChooseFolderButton.Content = Strings.Rec_ChooseFolder;
        RecOpenFolderButton.Content = Strings.Rec_OpenFolder;
        StartRecordingText.Text = Strings.Rec_StartNow;
        TakeScreenshotButton.Content = Strings.Screenshot_TakeNow;
        FoldersIntro.Text = Strings.Page_Folders;
        FoldersEmpty.Text = Strings.Folders_Empty;
        AddFolderButton.Content = Strings.Folders_Add;
        AutomationProperties.SetName(NewFolderBox, Strings.Folders_NewName);
        NewFolderPlaceholder.Text = Strings.Folders_NewName;
        // Folders are re-rendered only after a first render has stored _renderedFolders. Before
        // that, there is nothing on screen to relabel.
        if (_renderedFolders != null)
            RenderFolders(_renderedFolders, true);
        LocalizeAbout();
        LocalizeAccount();
        LocalizeScreens();
        // Toggle rows go through LabelRow with the check box, its title block and the row string,
        // so that the visible title and the box are relabelled together.
        LabelRow(AutostartCheck, AutostartTitle, Strings.Row_Autostart);
        LabelRow(NotificationsCheck, NotificationsTitle, Strings.Row_Notifications);
        LabelRow(CrashReportingCheck, CrashReportingTitle, Strings.Row_CrashReporting);
        LabelRow(UsageTrackingCheck, UsageTrackingTitle, Strings.Row_UsageTracking);
        LabelRow(MusicCheck, MusicTitle, Strings.Row_Music);
        LabelRow(IslandYieldCheck, IslandYieldTitle, Strings.Row_IslandYield);
        LabelRow(IslandTopBarCheck, IslandTopBarTitle, Strings.Row_IslandTopBar);
        LabelRow(PetCheck, PetTitle, Strings.Row_Pet);
        PetSkinLabel.Text = Strings.Row_PetSkin;
        ShowPetLocks();
        LabelRow(PetRoamCheck, PetRoamTitle, Strings.Row_PetRoam);
        LabelRow(PetMusicCheck, PetMusicTitle, Strings.Row_PetMusic);
        LabelRow(ClipboardCheck, ClipboardTitle, Strings.Row_Clipboard);
        LabelRow(QuickPasteCheck, QuickPasteTitle, Strings.Row_QuickPaste);
        LabelRow(LanReceiveCheck, LanReceiveTitle, Strings.Row_LanReceive);
        LabelRow(ScreenshotCheck, ScreenshotTitle, Strings.Row_Screenshot);
        LabelRow(RecordingCheck, RecordingTitle, Strings.Row_Recording);
        LabelRow(RecCursorCheck, RecCursorTitle, Strings.Rec_Cursor);
        RecCursorText.Text = Strings.Desc_Cursor;
        LabelRow(RecHighlightCheck, RecHighlightTitle, Strings.Rec_HighlightCursor);
        RecHighlightText.Text = Strings.Rec_HighlightCursorHint;
        LabelRow(IslandCaptureCheck, IslandCaptureTitle, Strings.Row_IslandInCapture);
        IslandCaptureText.Text = Strings.Desc_IslandInCapture;
        RecAudioTitle.Text = Strings.Rec_Audio;
        RecAudioText.Text = Strings.Rec_AudioHint;
        LabelRow(RecSystemCheck, RecSystemTitle, Strings.RecSetup_System);
        RecSystemText.Text = Strings.Rec_SystemDesc;
        LabelRow(RecMicCheck, RecMicTitle, Strings.RecSetup_Mic);
        RecMicText.Text = Strings.Rec_MicDesc;
        GeneralSubtitle.Text = Strings.Page_General;
        FillMePhone();
        IslandSubtitle.Text = Strings.Page_Island;
        PetsSubtitle.Text = Strings.Page_Pets;
        ScreenshotSubtitle.Text = Strings.Page_Screenshot;
        RecordingSubtitle.Text = Strings.Page_Recording;
        AgentsSubtitle.Text = Strings.Page_Agents;
        AccountSubtitle.Text = Strings.Page_Account;
        LabelRow(IslandCheck, ClaudeTitle, Strings.Row_Claude);
        LabelRow(CodexCheck, CodexTitle, Strings.Row_Codex);
        LanguageSystem.Content = Strings.Settings_Language_System;
        LanguageEnglish.Content = Strings.Settings_Language_English;
        LanguageVietnamese.Content = Strings.Settings_Language_Vietnamese;
        CloseHint.Text = Strings.Footer_CloseHint;
        ExitButton.Content = Strings.Footer_Exit;
        AutomationProperties.SetName(MinimizeButton, Strings.Window_Minimize);
        AutomationProperties.SetName(MaximizeButton, Strings.Window_Maximize);
        AutomationProperties.SetName(CloseButton, Strings.Window_Close);
        LocalizeFriends();
        LocalizeWater();
        LocalizeBatteries();
        LocalizeFeatures();
        LocalizePdfNavigation();
        // ShowPlan runs last, after LocalizeAccount has refreshed NavAccount. Its visibility test
        // and texts then see the final state.
        ShowPlan();
    }

    /// <summary>User-facing wording only — intros, buttons, states.</summary>
    private void LocalizeAccount()
    {
        NavAccount.Content = AccountHeading.Text = Strings.Nav_Account;
        SignedOutTitle.Text = Strings.Account_SignedOutTitle;
        SignedOutBody.Text = Strings.Account_SignedOutBody;
        CancelSignInButton.Content = Strings.Account_Cancel;
        FreeSignOutButton.Content = PremiumSignOutButton.Content = Strings.Account_SignOut;
        PremiumOfferTitle.Text = Strings.Account_PremiumTitle;
        PremiumOfferBody.Text = Strings.Account_PremiumBlurb;
        GetPremiumButton.Content = Strings.Account_GetPremium;
        ManageButton.Content = Strings.Account_Manage;
        // Upper-casing uses the app's chosen culture when one is set, so casing rules follow the
        // selected language rather than the machine's.
        PremiumLabel.Text = Strings.Account_Premium.ToUpper(Strings.Culture ?? System.Globalization.CultureInfo.CurrentCulture);
        AccountIphoneNote.Text = Strings.Account_IphoneNote;
        // Texts that depend on the sign-in state, such as the spinner caption and the refresh
        // label, are chosen in ShowAccountState, so they are refreshed here as well.
        ShowAccountState();
    }

    public void SetAccountAvailable(bool available)
    {
        // Hiding the account navigation also changes what ShowPlan shows, because it reads
        // NavAccount.Visibility. That is why ShowPlan must run after this assignment.
        NavAccount.Visibility = Visible(available);
        ShowFriends();
        ShowPlan();
    }

    /// <summary>Renders account state the app has already resolved.</summary>
    public void ShowAccount(AccountState state)
    {
        // The old card is taken from _account before it is overwritten. Reversed, both sides of
        // the comparison below would come from the new state and the slide would never play.
        var card = AccountCard(_account);
        _account = state;
        FillMePhone();
        ShowAccountState();
        ShowPlan();
        // Only slide for a genuine change of card (signed in, signed out)
        // while the page is on screen. Refreshes, focus and every other
        // quiet re-render must not restart it.
        if (AccountCard(state) != card && PageAccount.IsVisible)
            SlideIn(AccountCards, 12, 350, Motion.EaseOut);
    }

    /// <summary>
    /// The card is 0 while signed out, whatever Premium says. A signed-in free account gives 1 and
    /// a premium one gives 2. For example, an upgrade from free to premium goes from 1 to 2 and
    /// slides, while a refresh that keeps premium stays at 2 and does not.
    /// </summary>
    private static int AccountCard(AccountState state) =>
        state.Email is null ? 0 : state.Premium ? 2 : 1;

    private void ShowPlan()
    {
        // The plan line follows the account navigation's visibility, so it disappears whenever
        // account features are unavailable.
        PlanText.Visibility = Visible(NavAccount.Visibility == Visibility.Visible);
        PlanText.Text = _account.Email is null ? Strings.Account_NotSignedIn
            : _account.Premium ? Strings.Account_Premium : Strings.Account_Free;
    }

    /// <summary>Shows the panel that matches the signed-in state.</summary>
    private void ShowAccountState()
    {
        // Deconstructs the first six fields of AccountState positionally. The last three are
        // discarded, and Name is read from _account directly below.
        var (email, premium, renewsAt, busy, signingIn, signInError, _, _, _) = _account;
        // The three panel conditions cannot overlap and together cover every case, so exactly one
        // of the signed-out, free and premium panels is visible.
        SignedOutPanel.Visibility = Visible(email is null);
        FreePanel.Visibility = Visible(email is not null && !premium);
        PremiumPanel.Visibility = Visible(email is not null && premium);
        SignInButton.IsEnabled = !signingIn;
        SignInSpinner.Visibility = Visible(signingIn);
        SignInText.Text = signingIn ? Strings.Account_Waiting : Strings.Account_SignIn;
        CancelSignInButton.Visibility = Visible(signingIn);
        ShowAvatar();
        // A blank or whitespace-only name counts as no name. The header then falls back to the
        // email, and to an empty string when signed out.
        var displayName = string.IsNullOrWhiteSpace(_account.Name) ? null : _account.Name;
        PremiumEmail.Text = FreeEmail.Text = displayName ?? email ?? string.Empty;
        // The free plan line repeats the email only when a display name has taken its place in the
        // header. With a name it shows the email-bearing format, and without one just the plan
        // name, since the header already shows the email.
        FreePlan.Text = displayName is not null && email is not null
            ? Strings.Format(Strings.Account_FreeWithEmail, email) : Strings.Account_Free;
        PremiumEmailLine.Text = displayName is not null && email is not null
            ? Strings.Format(Strings.Account_EmailPrivate, email) : string.Empty;
        PremiumEmailLine.Visibility = Visible(displayName is not null && email is not null);
        // The renewal date is converted to local time and printed as a short date ("d") in the app
        // culture. A missing date leaves the text empty and the line hidden.
        PremiumRenews.Text = renewsAt is { } end
            ? Strings.Format(Strings.Account_RenewsOn, end.ToLocalTime()
                .ToString("d", Strings.Culture ?? System.Globalization.CultureInfo.CurrentCulture)) : string.Empty;
        PremiumRenews.Visibility = Visible(renewsAt is not null);
        // While a refresh or other account call is busy, both sign-out buttons and both refresh
        // buttons are disabled, which prevents a second overlapping request from either panel.
        var idle = !busy;
        PremiumSignOutButton.IsEnabled = FreeSignOutButton.IsEnabled =
            PremiumRefreshButton.IsEnabled = FreeRefreshButton.IsEnabled = idle;
        FreeRefreshSpinner.Visibility = PremiumRefreshSpinner.Visibility = Visible(busy);
        FreeRefreshText.Text = PremiumRefreshText.Text = busy ? Strings.Account_Refreshing : Strings.Account_Refresh;
        // The phone note needs both the phone feature and a signed-in account.
        AccountIphoneNote.Visibility = Visible(AppInfo.PhoneEnabled && email is not null);
        SignedOutError.Visibility = Visible(email is null && signInError is not null);
        // Only the generic sign-in failure is swapped for its short form on the signed-out panel.
        // Any other message is shown verbatim. Signed out, the error appears only on
        // SignedOutError, and signed in, only on AccountError.
        SignedOutError.Text = signInError == Strings.Account_SignInFailed
            ? Strings.Account_SignInFailedShort : signInError ?? string.Empty;
        AccountError.Visibility = Visible(email is not null && signInError is not null);
        AccountError.Text = signInError ?? string.Empty;
    }

    private async void OnSignIn(object sender, System.Windows.RoutedEventArgs e) => await _commands.SignInAsync();

    private void OnCancelSignIn(object sender, System.Windows.RoutedEventArgs e) => _commands.CancelSignIn();

    private void OnPremium(object sender, System.Windows.RoutedEventArgs e) =>
        OpenLink(AppInfo.PremiumUrl, Strings.About_OpenFailed);

    private async void OnRefreshAccount(object sender, System.Windows.RoutedEventArgs e) => await _commands.RefreshAccountAsync();

    private async void OnSignOut(object sender, System.Windows.RoutedEventArgs e)
    {
        // The confirmation names the signed-in email, or formats with an empty string if there is
        // none.
        var message = Strings.Format(Strings.Account_SignOutConfirm, _account.Email ?? string.Empty);
        // Sign-out runs only after the user confirms the destructive dialog. Cancelling leaves the
        // account untouched.
        if (ConfirmDialog.Ask(this, Strings.Account_SignOut, message, Strings.Account_SignOut, destructive: true))
            await _commands.SignOutAsync();
    }

    private void LocalizeAbout()
    {
        NavPrivacy.Content = PrivacyHeading.Text = Strings.Nav_Privacy;
        NavAbout.Content = AboutHeading.Text = Strings.Nav_About;
        PrivacyIntro.Text = Strings.Privacy_Intro;
        PrivacyClipboardTitle.Text = Strings.Privacy_Clipboard_Title;
        PrivacyClipboardBody.Text = Strings.Privacy_Clipboard_Body;
        PrivacyLocalTitle.Text = Strings.Privacy_Local_Title;
        PrivacyLocalBody.Text = Strings.Privacy_Local_Body;
        PrivacyAgentsTitle.Text = Strings.Privacy_Agents_Title;
        PrivacyAgentsBody.Text = Strings.Privacy_Agents_Body;
        PrivacyNetworkTitle.Text = Strings.Privacy_Network_Title;
        PrivacyNetworkBody.Text = Strings.Privacy_Network_Body;
        PrivacyFeedbackTitle.Text = Strings.Privacy_Feedback_Title;
        PrivacyFeedbackBody.Text = Strings.Privacy_Feedback_Body;
        OpenDataButton.Content = Strings.Privacy_OpenData;
        AboutTagline.Text = Strings.Format(Strings.About_Version, AppInfo.VersionText)
            + " - " + Strings.About_Tagline;
        AboutCopyright.Text = Strings.Format(Strings.About_Copyright, DateTime.Now.Year);
        WebsiteLink.Text = Strings.About_Website;
        ReleasesLink.Text = Strings.About_Releases;
        ReplayIntroLink.Text = Strings.About_ReplayIntro;
        UpdateLaterButton.Content = Strings.Island_Update_Later;
        FeedbackHeading.Text = Strings.Feedback_Title;
        FeedbackHint.Text = Strings.Desc_Feedback;
        FeedbackLabel.Content = Strings.Feedback_Message;
        AutomationProperties.SetHelpText(FeedbackBox, Strings.Feedback_Hint);
        FeedbackPlaceholder.Text = Strings.Feedback_Placeholder;
        FeedbackAddText.Text = Strings.Feedback_AddPicture;
        AutomationProperties.SetName(FeedbackAddButton, Strings.Feedback_AddPicture);
        // Both status texts are re-rendered here, because their wording is picked when they are
        // shown and not stored.
        ShowFeedbackStatus();
        ShowUpdateResult();
    }

    private async void OnUpdateAction(object sender, System.Windows.RoutedEventArgs e)
    {
        // The same control asks about an update and installs one: it reads
        // whatever the last check produced.
        var found = _update.Result;
        // Installs only when the last check found an update and the user has not chosen Later. A
        // null result fails the property pattern, so it falls through to a new check.
        if (found is { Outcome: Infrastructure.UpdateOutcome.Available } && !_updateLater)
            await _commands.InstallUpdateAsync();
        else
        {
            // A new check cancels any earlier Later, so a fresh Available result can be offered
            // for install again.
            _updateLater = false;
            await _commands.CheckForUpdatesAsync();
        }
    }

    private void OnUpdateLater(object sender, System.Windows.RoutedEventArgs e)
    {
        // Setting the flag and re-rendering changes what the action button will do on its next
        // click. The stored result stays untouched.
        _updateLater = true;
        ShowUpdateResult();
    }

    /// <summary>Brings the window forward on the About page.</summary>
    public void ShowAbout()
    {
        BringToFront();
        // The About navigation item is checked only after the window has been raised.
        NavAbout.IsChecked = true;
    }

    /// <summary>Renders the update check the app already holds.</summary>
    public void ShowUpdate(UpdateState state)
    {
        // As in ShowAccount, the previous step is read from _update before it is replaced, so the
        // comparison below sees old against new.
        var step = UpdateStep(_update);
        _update = state;
        // A check that has started clears Later, so its result is not hidden behind the earlier
        // choice.
        if (state.Busy) _updateLater = false;
        ShowUpdateResult();
        // No fade when the step is unchanged or the About page is off screen. Otherwise the texts
        // and the bar fade in together from 0 to 1 opacity with the same duration argument.
        if (UpdateStep(state) == step || !PageAbout.IsVisible) return;
        UpdateTexts.BeginAnimation(OpacityProperty, Motion.FromTo(0, 1, 350));
        UpdateBar.BeginAnimation(OpacityProperty, Motion.FromTo(0, 1, 350));
    }
}
