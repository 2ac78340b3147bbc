using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// Places the named parts of <c>IslandWindow.NamedParts.cs</c> in the window's tree: the stage with the
/// shell and its overlays, one root per view inside the shell, and each view's parts inside it.
/// </summary>
internal sealed partial class IslandWindow
{
    private void PlaceParts()
    {
        // The window's own settings: a transparent, borderless, topmost overlay off the taskbar.
        AllowsTransparency = true;
        WindowStyle = WindowStyle.None;
        Background = Brushes.Transparent;
        ShowInTaskbar = false;
        Topmost = true;
        Focusable = false;
        ResizeMode = ResizeMode.NoResize;
        // A fixed canvas wide and tall enough for the widest and tallest view with its ears and the
        // sticker pets under it; its transparent pixels let clicks through, and placement centres it.
        Width = 960;
        Height = 840;
        WindowStartupLocation = WindowStartupLocation.Manual;

        // ── Stage and shell ──
        var stageScale = new TransformGroup();
        stageScale.Children.Add(PresenceScale);
        stageScale.Children.Add(SizeScale);
        // Both scales grow and shrink the island about its top centre, where it hangs from.
        Stage.RenderTransform = stageScale;
        Stage.RenderTransformOrigin = new Point(0.5, 0);
        HoverZone.Background = Brushes.Transparent;
        HoverZone.HorizontalAlignment = ShellShadowCaster.HorizontalAlignment = HorizontalAlignment.Center;
        HoverZone.VerticalAlignment = ShellShadowCaster.VerticalAlignment = VerticalAlignment.Top;
        ShellShadowCaster.Effect = ShellShadow;
        ShellShadowCaster.IsHitTestVisible = false;
        Shell.HorizontalAlignment = HorizontalAlignment.Center;
        Shell.VerticalAlignment = VerticalAlignment.Top;
        Shell.Background = Brushes.Black;
        Shell.ClipToBounds = true;
        Shell.RenderTransformOrigin = new Point(0.5, 0);
        Shell.RenderTransform = GulpScale;
        Shell.Child = ContentHost;
        foreach (var canvas in new[] { MusicFxOuter, EdgeFxOuter, EdgeFxTop, MusicFxTop, Confetti })
            canvas.IsHitTestVisible = false;
        EarLeft.VerticalAlignment = EarRight.VerticalAlignment = VerticalAlignment.Top;
        EarLeft.HorizontalAlignment = EarRight.HorizontalAlignment = HorizontalAlignment.Left;
        StatusBadge.HorizontalAlignment = HorizontalAlignment.Left;
        StatusBadge.VerticalAlignment = VerticalAlignment.Top;
        UpdateDot.Width = UpdateDot.Height = 8;
        UpdateDot.HorizontalAlignment = HorizontalAlignment.Left;
        UpdateDot.VerticalAlignment = VerticalAlignment.Top;
        Kids(Stage, HoverZone, EarLeft, EarRight, ShellShadowCaster, MusicFxOuter, EdgeFxOuter, Shell,
            EdgeFxTop, MusicFxTop, Confetti, StatusBadge, StickerPets, UpdateDot);
        Content = Stage;

        Kids(ContentHost, BarView, RestView, WorkingView, NeedsView, DoneView, MusicView, ToastView,
            StickerView, WaterView, CountdownView, RecordingView, SendingView, SentView, EditHeifView,
            DropView, FriendPickView, PickView, PermissionView, QuestionView, NoteView, HubView,
            RecordSetupView, PhoneView, ExpandedView);

        // ── Collapsed views ──
        Kids(RestView, DockLeft(RestPet), DockLeft(SleepZs), DockRight(RestPot), RestClock);
        Kids(WorkingView, DockLeft(WorkingMono), DockRight(WorkingPot), DockRight(CompactPet), DockRight(WorkingCount), WorkingText);
        Kids(NeedsBadge, NeedsHalo, NeedsCount);
        Kids(NeedsView, DockLeft(NeedsMono), DockRight(NeedsBadge), NeedsText);
        Kids(DoneTick, DoneTickPath);
        Kids(DoneView, DockLeft(DoneTick), DockRight(DonePet), DockRight(DoneDetail), DoneText);
        MiniProgress.Child = MiniProgressFill;
        MiniProgressFill.HorizontalAlignment = HorizontalAlignment.Left;
        MiniProgress.VerticalAlignment = VerticalAlignment.Bottom;
        MiniProgress.Height = 2;
        MusicFxInnerHost.IsHitTestVisible = false;
        Kids(MusicView, MusicFxInnerHost,
            Kids(new DockPanel { LastChildFill = true }, DockLeft(MiniArt), DockRight(MusicPot), DockRight(Equalizer),
                DockRight(MiniPaused), DockRight(MusicAgent), Col(MiniTitle, MiniArtist)),
            MiniProgress);
        Kids(ToastIcon, ToastDisc, ToastGlyph, ToastGauge);
        Kids(ToastView, DockLeft(ToastIcon), Col(ToastTitle, ToastDetail));
        StickerCount.Child = StickerCountText;
        Kids(StickerView, DockLeft(StickerAvatar), DockRight(StickerWaiting), DockRight(StickerCount), Col(StickerName, StickerLine));
        WaterUndoButton.Content = WaterUndoText;
        Kids(WaterView, DockLeft(WaterPot), DockLeft(WaterAgent), DockRight(WaterLaterButton), DockRight(WaterDrankButton),
            DockRight(WaterUndoButton), WaterText);
        Kids(CountdownView, CountdownArc, CountdownNumber);
        RecPauseButton.Content = RecPauseGlyph;
        RecSysButton.Content = RecSysGlyph;
        RecMicButton.Content = RecMicGlyph;
        Kids(RecordingView, DockLeft(RecDot), DockRight(RecStopButton), DockRight(RecPauseButton), DockRight(RecMicButton),
            DockRight(RecSysButton), RecTime);
        Kids(SendingView, DockLeft(Kids(new Grid(), SendThumb, SendRing)), DockRight(SendPercent), SendTitle);
        Kids(SentTick, ToolsNoticeArt, SentDot, SentThumb, SentThumbTick, SentUndoGlyph, SentBang, SentTickPath);
        SentUndo.Content = Row(Kids(new Grid(), SentUndoRing, SentUndoCount), SentUndoText);
        Kids(SentView, DockLeft(SentTick), DockRight(SentRetry), DockRight(SentUndo), DockRight(SentSize), SentTitle);
        HeifStore.Content = HeifStoreText;
        Kids(EditHeifView, DockLeft(HeifIcon), DockRight(HeifClose), DockRight(HeifStore), Col(HeifTitle, HeifDetail));

        // ── Drop zones ──
        foreach (var column in new[] { CloudColumn, LanColumn, FriendColumn, PersonalColumn, ToolsColumn, EditColumn, BookmarkColumn })
            Zones.ColumnDefinitions.Add(column);
        CloudUpgrade.Child = CloudUpgradeText;
        LanUpgrade.Child = LanUpgradeText;
        PersonalSignIn.Child = Row(PersonalSignInGlyph, PersonalSignInText);
        Zone(CloudZone, 0, CloudFill, CloudFrame, CloudLockedFill, Kids(new Grid(), Col(CloudIcon, UploadTitle, UploadHint, CloudUpgrade), CloudPremiumLogo));
        Kids(LanIcon, LanRadar);
        Zone(LanZone, 1, LanFill, LanFrame, LanLockedFill, Kids(new Grid(), Col(LanIcon, LanTitle, LanHint, LanUpgrade), LanPremiumLogo));
        Zone(FriendZone, 2, FriendFill, FriendFrame, FriendLockedFill, Col(FriendIcon, FriendTitle, FriendHint));
        Kids(PersonalContent, PersonalIcon, PersonalTitle, PersonalHint, PersonalSignIn);
        Zone(PersonalZone, 3, PersonalFill, PersonalFrame, PersonalLockedFill, PersonalContent);
        Kids(ToolsContent, ToolsIcon, ToolsTitle, ToolsHint);
        Zone(ToolsZone, 4, ToolsFill, ToolsFrame, ToolsLockedFill, ToolsContent);
        Kids(EditPop, EditIcon);
        Zone(EditZone, 5, EditFill, EditFrame, null, Col(EditPop, EditTitle, EditHint));
        Kids(BookmarkOpenContent, BookmarkIcon, BookmarkTitle, BookmarkHint);
        Kids(BookmarkLockedContent, BookmarkFullTitle, BookmarkFullHint, BookmarkUpgrade);
        Zone(BookmarkZone, 6, BookmarkFill, BookmarkFrame, BookmarkLockedFill, Kids(new Grid(), BookmarkOpenContent, BookmarkLockedContent));
        Kids(Zones, CloudZone, LanZone, FriendZone, PersonalZone, ToolsZone, EditZone, BookmarkZone);
        ZonesScroll.Content = Zones;
        ZonesScroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        ZonesScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
        ToolsCardsScroll.Content = ToolsCards;
        ToolsCardsScroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        ToolsCardsScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
        PersonalPhoneArt.Child = PersonalPhoneGlyph;
        PersonalPhoneCard.Child = Row(PersonalPhoneArt, Col(PersonalPhoneTitle, PersonalPhoneSub));
        PersonalStoryPlay.Child = PersonalStoryDuration;
        Kids(PersonalStoryArt, PersonalStoryThumb, PersonalStoryPlay);
        PersonalStoryGold.Child = PersonalStoryGoldText;
        PersonalStoryCard.Child = Row(PersonalStoryArt, Col(PersonalStoryTitle, PersonalStorySub, PersonalStoryGold));
        PersonalCards.ColumnDefinitions.Add(new ColumnDefinition());
        PersonalCards.ColumnDefinitions.Add(new ColumnDefinition());
        Grid.SetColumn(PersonalStoryCard, 1);
        Kids(PersonalCards, PersonalPhoneCard, PersonalStoryCard);
        BookmarkStripScroll.Content = BookmarkTargets;
        BookmarkStripScroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        BookmarkStripScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
        Kids(BookmarkStrip, DockTop(BookmarkDropLabel), DockBottom(BookmarkScrollHint), Kids(new Grid(), BookmarkStripScroll, ToolsCardsScroll, PersonalCards));
        TextTooLongBanner.Child = TextTooLongText;
        Kids(DropView, DockTop(Kids(new DockPanel(), DockRight(DropSize), DockLeft(DropLinkIcon), DockLeft(DropLinkHost), DropHeader)),
            DockTop(TextTooLongBanner), DockBottom(BookmarkStrip), ZonesScroll);

        // ── Pickers and prompts ──
        Kids(FriendPickView, DockTop(Kids(new DockPanel(), DockRight(FriendPickSend), DockRight(FriendPickCancel), Col(FriendPickTitle, FriendPickFile))),
            new ScrollViewer { Content = FriendPickRows, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        LanNoteRow.Children.Add(LanNote);
        Kids(PickView, DockTop(Kids(new DockPanel(), DockRight(LanSendButton), DockRight(LanCancelButton), DockRight(PickAllButton), Col(PickTitle, PickFiles))),
            DockTop(LanNoteRow), DockBottom(LanEmpty), new ScrollViewer { Content = LanPeerList, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        PermissionBody.Child = PermissionCommand;
        PermissionCommand.TextWrapping = TextWrapping.Wrap;
        Kids(PermissionView, DockTop(Kids(new DockPanel(), DockLeft(PermissionMono), DockRight(QueueText), Col(PermissionTitle, PermissionHost))),
            DockBottom(Row(AskButton, DenyButton, AllowButton)), PermissionBody);
        Kids(QuestionView, DockTop(Kids(new DockPanel(), DockLeft(QuestionMono), DockRight(QuestionQueue), Col(QuestionTitle, QuestionHost))),
            DockBottom(Row(QuestionAskButton, QuestionSendButton)), DockBottom(OtherAnswerHost),
            new ScrollViewer { Content = QuestionPanel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });

        // ── Expanded surface ──
        // The tools button is the one toolbar part IslandWindow.NamedParts.cs leaves unwired.
        ToolsButton.Click += OnToolsMenuClick;
        ToolsMenuPopup.PlacementTarget = ToolsButton;
        ToolsMenuPopup.Placement = PlacementMode.Bottom;
        ToolsMenuPopup.AllowsTransparency = true;
        ToolsMenuPopup.StaysOpen = false;
        foreach (var tab in new[] { NowTab, ClipboardTab, NotesTab, BookmarksTab, FriendsTab, GardenTab, IncenseTab })
            tab.GroupName = nameof(TabButtons);
        Kids(TabButtons, NowTab, ClipboardTab, NotesTab, BookmarksTab, FriendsTab, Kids(new Grid(), GardenTab, GardenTabDrop), IncenseTab);
        TabButtons.Orientation = Orientation.Horizontal;
        TabChips.Child = TabButtons;
        Kids(TabBar, DockRight(SettingsButton), DockRight(QuickSeparator), DockRight(ToolsButton), DockRight(PhoneButton),
            DockRight(RecordButton), DockRight(ScreenshotButton), DockRight(ReceiveButton), DockLeft(TabChips), ToolsMenuPopup);
        Kids(UpdateActions, UpdateLaterButton, UpdateNowButton);
        UpdateActions.Orientation = Orientation.Horizontal;
        UpdateCard.Child = Kids(new DockPanel(), DockRight(UpdateActions), UpdateTitle);
        Kids(TabPanels, NowPanel, ClipboardPanel, NotesPanel, BookmarksPanel, FriendsPanel, GardenPanel, IncensePanel);
        Kids(ExpandedView, DockTop(TabBar), DockTop(UpdateCard), TabPanels);

        // ── Now tab ──
        NowPanel.ColumnDefinitions.Add(PlayerColumn);
        NowPanel.ColumnDefinitions.Add(new ColumnDefinition());
        NowFriendsScroll.Content = NowFriendsChips;
        NowFriendsChips.Orientation = Orientation.Horizontal;
        NowFriendsScroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        NowFriendsScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
        Kids(NowFriends, DockLeft(NowFriendsLabel), NowFriendsScroll);
        CardArt.Child = CardArtFallback;
        ProgressFill.HorizontalAlignment = HorizontalAlignment.Left;
        ProgressFill.Height = 3;
        MusicCard.Child = Kids(new DockPanel(),
            DockTop(Kids(new DockPanel(), DockLeft(Kids(new Grid(), CardArt, CardPet)), Col(CardTitle, CardArtist))),
            DockTop(Kids(new Grid { Height = 3 }, ProgressFill)),
            DockTop(Kids(new DockPanel(), DockRight(DurationText), ElapsedText)),
            Row(PreviousButton, PlayPauseButton, NextButton));
        Kids(SessionsSection, DockTop(SessionsHeader), DockBottom(HintText), SessionList);
        LyricsList.RenderTransform = LyricsShift;
        Kids(LyricsViewport, LyricsList, LyricsStatus);
        LyricsViewport.ClipToBounds = true;
        Kids(LyricsSection, DockTop(LyricsHeader), LyricsViewport);
        Kids(NowEmpty, ExpandedPet, PetCaption);
        var nowSide = Kids(new Grid(), SessionsSection, LyricsSection, NowEmpty);
        Grid.SetColumn(nowSide, 1);
        Kids(NowPanel, Col(MusicCard, UsageStrip), nowSide, NowFriends);
        Grid.SetColumnSpan(NowFriends, 2);
        NowFriends.VerticalAlignment = VerticalAlignment.Bottom;

        // ── Clipboard and notes tabs ──
        ClipboardPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        ClipboardPanel.ColumnDefinitions.Add(new ColumnDefinition());
        ClipScroll.Content = ClipList;
        ClipScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        var clipSide = Kids(new DockPanel(), DockTop(Kids(new DockPanel(), DockRight(ClipClearButton), DockRight(ClipPauseButton), DockRight(ClipFeedback), ClipHint)),
            Kids(new Grid(), ClipScroll, ClipEmpty));
        Grid.SetColumn(clipSide, 1);
        Kids(ClipboardPanel, ClipFolders, clipSide);
        NotesPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        NotesPanel.ColumnDefinitions.Add(new ColumnDefinition());
        var noteSide = new ScrollViewer { Content = NoteList, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        Grid.SetColumn(noteSide, 1);
        Kids(NotesPanel, NoteFolders, noteSide);

        // ── Friends tab ──
        FriendsEmptyNote.Child = FriendsEmptyNoteText;
        Kids(FriendsIslandEmpty, FriendsIslandEmptyPet, FriendsIslandEmptyTitle, FriendsIslandEmptyBody, FriendsIslandEmptyAction, FriendsEmptyNote);
        FriendsMeOpeners.Child = FriendsMeOpenersText;
        FriendsMePhoto.Content = Kids(new Grid(), FriendsMeAvatar, FriendsMePlay, FriendsMeOpeners);
        FriendsPostHint.Content = FriendsPostHintText;
        FriendsPostPill.Content = Row(FriendsPostSpinner, FriendsPostIcon, FriendsPostText);
        FriendsStatusField.Child = Kids(new DockPanel(), DockLeft(FriendsMePhoto), DockRight(FriendsPostPill), DockRight(FriendsPostHint),
            DockRight(FriendsClearStatus), DockRight(FriendsPhotoButton), FriendsStatusBox);
        FriendsIslandBanner.Child = FriendsIslandBannerText;
        FriendsSentNote.Child = FriendsSentText;
        var friendsList = Kids(new DockPanel(), DockTop(FriendsStatusField), DockTop(Kids(new DockPanel(), DockRight(FriendsIslandInvite), FriendsIslandCap)),
            DockTop(FriendsIslandBanner), DockBottom(FriendsSentNote),
            new ScrollViewer { Content = FriendsIslandRows, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        FriendsIslandList.ColumnDefinitions.Add(new ColumnDefinition());
        FriendsIslandList.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        PhotoBanner.Child = Kids(new DockPanel(), DockRight(PhotoBannerAction), PhotoBannerText);
        PhotoChoosePc.Content = PhotoChooseText;
        PhotoVideoPill.Child = PhotoVideoPillText;
        PhotoQrOverlay.Child = PhotoQrOverlayText;
        PhotoNoCode.Child = PhotoNoCodeText;
        PhotoQrBox.Child = Kids(new Grid(), PhotoQrImage, PhotoQrOverlay, PhotoNoCode);
        PhotoTimer.Child = Row(PhotoTimerIcon, PhotoTimerText);
        PhotoQrBarFill.HorizontalAlignment = HorizontalAlignment.Left;
        PhotoQrBar.Child = PhotoQrBarFill;
        Kids(PhotoPick, Kids(new DockPanel(), DockLeft(Col(PhotoChoosePc, PhotoDropText, PhotoVideoPill)),
            DockRight(PhotoQrBox), Col(PhotoQrTitle, PhotoQrBody, PhotoTimer, PhotoQrBar, PhotoNewCode)));
        PhotoPreviewLength.Child = PhotoPreviewLengthText;
        PhotoPreviewImage.Child = Kids(new Grid(), PhotoPreviewPlay, PhotoPreviewLength);
        PhotoBusyFill.HorizontalAlignment = HorizontalAlignment.Left;
        Kids(PhotoBusy, PhotoBusyText, new Border { Height = 3, Child = PhotoBusyFill });
        Kids(PhotoIdle, PhotoAnother, PhotoPostButton);
        PhotoIdle.Orientation = Orientation.Horizontal;
        Kids(PhotoPreview, Kids(new DockPanel(), DockLeft(PhotoPreviewImage), Col(PhotoFileName, PhotoSizeLine, PhotoClearNote, PhotoBusy, PhotoIdle)));
        Kids(FriendsPhotoPane, DockTop(Kids(new DockPanel(), DockRight(PhotoPaneClose), Col(PhotoPaneTitle, PhotoPaneBody))),
            DockTop(PhotoBanner), Kids(new Grid(), PhotoPick, PhotoPreview));
        FriendsGardenButton.Content = FriendsGardenText;
        Kids(FriendsGardenHost, FriendsGardenButton, FriendsGardenDrop);
        FriendsViewPhotoLength.Child = FriendsViewPhotoLengthText;
        Kids(FriendsViewPhotoPlay, FriendsViewPhotoLength);
        FriendsViewPhoto.Content = Kids(new Grid(), FriendsViewPhotoImage, FriendsViewPhotoIcon, FriendsViewPhotoPlay);
        Kids(FriendsStickerSide, DockTop(Kids(new DockPanel(), DockLeft(Kids(new Grid(), FriendsSelAvatar, FriendsSelDot)), Col(FriendsSelName, FriendsSelStatus))),
            DockTop(Row(FriendsSendFileButton, FriendsGardenHost, FriendsViewPhoto)), DockTop(FriendsTrayLabel), FriendsTray);
        Grid.SetColumn(FriendsStickerSide, 1);
        Kids(FriendsIslandList, friendsList, FriendsStickerSide);
        Kids(FriendsPanel, FriendsIslandEmpty, FriendsIslandList, FriendsPhotoPane, PhotoViewer);

        // ── Bookmarks tab ──
        BookmarksPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        BookmarksPanel.ColumnDefinitions.Add(new ColumnDefinition());
        BmSearch.Child = Kids(new DockPanel(), DockLeft(BmSearchButton), BmSearchInput);
        BmScroll.Content = BmGrid;
        BmScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        var bmHead = new TextBlock();
        bmHead.Inlines.Add(BmTitle);
        bmHead.Inlines.Add(new Run(" "));
        bmHead.Inlines.Add(BmSub);
        var bmSide = Kids(new DockPanel(), DockTop(Kids(new DockPanel(), DockRight(BmSearch), bmHead)), Kids(new Grid(), BmScroll, BmEmpty));
        Grid.SetColumn(bmSide, 1);
        Kids(BookmarksPanel, BmFolders, bmSide);

        // ── Photo viewer ──
        PhotoCommentsButton.Content = PhotoCommentsStack;
        PhotoCommentsStack.Orientation = Orientation.Horizontal;
        PhotoCommentsStack.Children.Add(PhotoCommentsLabel);
        PhotoOpenersChevron.RenderTransform = PhotoOpenersChevronTurn;
        PhotoOpenersChevron.RenderTransformOrigin = new Point(0.5, 0.5);
        Kids(PhotoOpenersStack, PhotoOpenersLabel, PhotoOpenersChevron);
        PhotoOpenersStack.Orientation = Orientation.Horizontal;
        PhotoOpenersButton.Content = PhotoOpenersStack;
        Kids(PhotoOpenersLoading, PhotoOpenersLoadingText);
        PhotoOpenersRetry.Content = PhotoOpenersRetryText;
        Kids(PhotoOpenersOffline, PhotoOpenersOfflineText, PhotoOpenersRetry);
        PhotoOpenersOffline.Orientation = PhotoOpenersLoading.Orientation = Orientation.Horizontal;
        Kids(PhotoOpeners, PhotoOpenersButton, PhotoOpenersNone, PhotoOpenersLoading, PhotoOpenersOffline);
        Kids(PhotoViewerLockLine, PhotoViewerCaption);
        Kids(PhotoViewerLeft, PhotoOpeners, PhotoViewerLockLine);
        Kids(PhotoViewerFoot, PhotoViewerLeft);
        Kids(PhotoOpenersMessage, PhotoOpenersMessageTitle, PhotoOpenersMessageBody, PhotoOpenersTryAgain);
        PhotoOpenersNew.Content = PhotoOpenersNewText;
        PhotoOpenersNew.VerticalAlignment = VerticalAlignment.Top;
        PhotoOpenersPanel.RenderTransform = PhotoOpenersSlide;
        PhotoOpenersPanel.Child = Kids(new DockPanel(), DockTop(Kids(new DockPanel(), DockRight(PhotoOpenersClose), DockRight(PhotoOpenersCount), PhotoOpenersTitle)),
            Kids(new Grid(), PhotoOpenersList, PhotoOpenersRowsLoading, PhotoOpenersMessage, PhotoOpenersNew));
        CommentLimit.Child = Col(CommentLimitTitle, CommentLimitBody);
        CommentBox.Child = Kids(new DockPanel(), DockRight(CommentSend), Kids(new Grid(), CommentInput, CommentHint));
        CommentHint.IsHitTestVisible = false;
        Kids(CommentFootRow, DockRight(CommentCount), CommentNotice);
        Kids(CommentComposer, CommentBox, CommentFootRow);
        Kids(CommentsLoading, CommentsLoadingText);
        Kids(CommentsMessage, CommentsMessageTitle, CommentsMessageBody, CommentsRetry);
        CommentUndo.Child = Kids(new DockPanel(), DockRight(CommentUndoButton), CommentUndoText);
        CommentsNew.Content = CommentsNewText;
        CommentsNew.VerticalAlignment = VerticalAlignment.Bottom;
        PhotoCommentsPanel.RenderTransform = PhotoCommentsSlide;
        PhotoCommentsPanel.Child = Kids(new DockPanel(), DockTop(CommentLimit), DockBottom(CommentUndo), DockBottom(CommentComposer),
            Kids(new Grid(), CommentsList, CommentsLoading, CommentsMessage, CommentsNew));
        PhotoVideoBig.Child = PhotoVideoBigIcon;
        PhotoVideoPlay.Content = PhotoVideoPlayIcon;
        PhotoVideoMute.Content = PhotoVideoMuteIcon;
        PhotoVideoTrackFill.HorizontalAlignment = HorizontalAlignment.Left;
        PhotoVideoTrack.Child = PhotoVideoTrackFill;
        PhotoVideoBar.Child = Kids(new DockPanel(), DockLeft(PhotoVideoPlay), DockRight(PhotoVideoMute), DockRight(PhotoVideoTime), PhotoVideoTrack);
        PhotoVideoBar.VerticalAlignment = VerticalAlignment.Bottom;
        Kids(PhotoViewerVideoBox, PhotoViewerVideo, PhotoVideoBig, PhotoVideoBar);
        PhotoViewerZoom.Content = PhotoViewerImage;
        Kids(PhotoViewerGone, PhotoGoneIcon, PhotoGoneTitle, PhotoGoneBody, CommentLost, CommentLostCopy, PhotoGoneClose);
        var viewerMedia = Kids(new Grid(), PhotoViewerLoading, PhotoViewerZoom, PhotoViewerVideoBox, PhotoViewerGone, PhotoOpenersPanel, PhotoCommentsPanel);
        Kids(PhotoViewer, DockTop(Kids(new DockPanel(), DockLeft(PhotoViewerAvatar), DockRight(PhotoViewerClose), DockRight(PhotoViewerRemove),
                DockRight(PhotoCommentsButton), Col(PhotoViewerTitle, PhotoViewerMeta))),
            DockBottom(PhotoViewerFoot), viewerMedia);

        // ── Garden tab ──
        GardenFieldBox.Child = GardenFieldHost;
        GardenPager.Child = Row(GardenPrev, GardenPageText, GardenNext);
        GardenPager.HorizontalAlignment = HorizontalAlignment.Center;
        GardenPager.VerticalAlignment = VerticalAlignment.Bottom;
        Kids(VisitSign, Row(VisitSignAvatar, VisitSignText));
        VisitSign.VerticalAlignment = VerticalAlignment.Top;
        VisitMessage.Child = Row(VisitMessageIcon, VisitMessageText);
        GardenSnapshotFlash.IsHitTestVisible = false;
        GardenSnapshotTip.Child = GardenSnapshotTipText;
        GardenSnapshotIcon.RenderTransform = GardenSnapshotScale;
        GardenSnapshotButton.Content = GardenSnapshotIcon;
        GardenGroundButton.Content = GardenGroundIcon;
        GardenGroundPop.Child = Col(GardenGroundTitle, GardenGroundSub, GardenGroundCards);
        GardenSnapshotPill.Child = Row(GardenSnapshotPillIcon, GardenSnapshotPillText, GardenSnapshotSave);
        Kids(GardenPicker, Kids(new DockPanel(), DockTop(Kids(new DockPanel(), DockRight(GardenPickClose), Col(GardenPickTitle, GardenPickSub))), GardenTiles));
        var tools = Col(GardenSnapshotButton, GardenGroundButton);
        tools.HorizontalAlignment = HorizontalAlignment.Right;
        tools.VerticalAlignment = VerticalAlignment.Top;
        var fieldSide = Kids(new Grid(), GardenFieldBox, GardenPager, VisitSign, VisitMessage, GardenSnapshotFlash, tools,
            GardenSnapshotTip, GardenGroundPop, GardenSnapshotPill, GardenPicker);
        VisitBackButton.Content = VisitBackText;
        VisitChip.Child = Row(VisitChipIcon, VisitChipText);
        VisitRemindButton.Content = VisitRemindText;
        VisitSentNote.Child = Row(VisitSentIcon, VisitSentText);
        VisitRemindedButton.Content = VisitRemindedText;
        Kids(VisitReminded, VisitRemindedButton, VisitAgainText);
        VisitCard.Child = Col(VisitChip, VisitSentence, VisitGrowing, VisitSub, VisitRemindButton, VisitSentNote, VisitReminded, VisitRetryButton);
        Kids(GardenVisitSide, DockTop(Kids(new DockPanel(), DockLeft(VisitAvatar), DockRight(VisitBackButton), Col(VisitTitle, VisitLine))),
            Kids(new Grid(), VisitSkeleton, VisitCard));
        GardenSetup.Child = Col(GardenSetupStep, GardenSetupTitle, GardenSetupBody, GardenGoalLabel,
            Row(GardenWeightBox, GardenGoalBox), GardenHint, GardenCupLabel, GardenCupOptions, GardenCustomCupBox, GardenStartButton);
        GardenPace.HorizontalAlignment = HorizontalAlignment.Left;
        GardenBar.Child = GardenPace;
        GardenChip.Child = Row(GardenChipIcon, GardenChipText);
        GardenDrinkButton.Content = Row(GardenDrinkIcon, GardenDrinkText, GardenDrinkCup);
        GardenCupsButton.Content = GardenCupsText;
        GardenUndoStrip.Child = Kids(new DockPanel(), DockRight(GardenUndoButton), DockRight(GardenUndoCup), DockRight(GardenUndoLeft), GardenUndoText);
        Kids(GardenToday, Row(GardenMl, GardenGoalText), GardenBar, GardenChip, GardenTreeLine,
            Row(GardenDrinkButton, GardenCupsButton), GardenUndoStrip);
        GardenPlantButton.Content = GardenPlantText;
        GardenPickCancel.Content = GardenPickCancelText;
        Kids(GardenPick, GardenPickStep, GardenPickName, GardenPickLine, GardenPickKeys, Row(GardenPlantButton, GardenPickCancel));
        GardenCups.Child = Kids(new DockPanel(), DockTop(Kids(new DockPanel(), DockLeft(GardenCupsBack), DockRight(GardenDayEnds), GardenCupsTitle)),
            new ScrollViewer { Content = GardenCupList, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        var gardenSide = Kids(new Grid { Width = 240 }, GardenVisitSide, GardenSetup, GardenToday, GardenPick, GardenCups);
        GardenPanel.ColumnDefinitions.Add(new ColumnDefinition());
        GardenPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(gardenSide, 1);
        Kids(GardenPanel, fieldSide, gardenSide);

        BuildTemplates();
    }

    /// <summary>Adds the children to the panel, in order, and hands the panel back.</summary>
    private static T Kids<T>(T panel, params UIElement[] children) where T : Panel
    {
        foreach (var child in children)
            panel.Children.Add(child);
        return panel;
    }

    private static StackPanel Col(params UIElement[] children) => Kids(new StackPanel { VerticalAlignment = VerticalAlignment.Center }, children);

    private static StackPanel Row(params UIElement[] children) =>
        Kids(new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center }, children);

    private static T DockLeft<T>(T element) where T : UIElement { DockPanel.SetDock(element, Dock.Left); return element; }

    private static T DockRight<T>(T element) where T : UIElement { DockPanel.SetDock(element, Dock.Right); return element; }

    private static T DockTop<T>(T element) where T : UIElement { DockPanel.SetDock(element, Dock.Top); return element; }

    private static T DockBottom<T>(T element) where T : UIElement { DockPanel.SetDock(element, Dock.Bottom); return element; }

    /// <summary>One drop zone in its column: fill, dashed frame, locked fill and its content, stacked.</summary>
    private static void Zone(Grid zone, int column, Border fill, UIElement frame, Border? locked, UIElement content)
    {
        Grid.SetColumn(zone, column);
        Kids(zone, fill, frame);
        if (locked is not null) zone.Children.Add(locked);
        if (content is FrameworkElement element)
        {
            element.HorizontalAlignment = HorizontalAlignment.Center;
            element.VerticalAlignment = VerticalAlignment.Center;
        }
        zone.Children.Add(content);
    }
}
