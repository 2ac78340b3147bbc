/*
 * Makes a PNG card of the garden being shown, either the user's own page or a visited garden,
 * copies it to the clipboard, and shows a pill that offers to save it. OnGardenSnapshot builds the
 * card through SnapshotCard, draws it, keeps the PNG bytes and a file name in _gardenShot, and
 * starts a timer that ends the pill. OnSnapshotSave takes _gardenShot, ends the pill, then opens
 * the save dialog through SavePicture. Because EndSnapshotPill clears _gardenShot, saving works
 * only while the pill is up.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Garden;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;
using WpfColor = System.Windows.Media.Color;

namespace MeldeRio.Windows.App.Island;

// Garden snapshot: a PNG card of the shown garden goes to the clipboard, and a
// pill offers to save it.
sealed partial class IslandWindow
{
    void OnSnapshotHover(object sender, System.Windows.Input.MouseEventArgs e)
    {
        // The same handler serves both enter and leave: the button grows to 1.06 while the mouse
        // is over it and returns to 1.0 afterwards.
        double target = GardenSnapshotButton.IsMouseOver ? 1.06 : 1.0;
        GardenSnapshotScale.BeginAnimation(ScaleTransform.ScaleXProperty,
            Motion.To(target, 250, Motion.Bounce));
        GardenSnapshotScale.BeginAnimation(ScaleTransform.ScaleYProperty,
            Motion.To(target, 250, Motion.Bounce));
        PaintSnapshotButton();
    }
    void OnGardenSnapshot(object sender, RoutedEventArgs e)
    {
        if (!CanSnapshot) return;
        var preview = GardenPicture.Draw(SnapshotCard());
        // The PNG bytes are kept for both the clipboard and a later save.
        byte[] png = GardenPicture.Png(preview);
        // One clipboard set: the PNG stream with white-backed bitmap fallback.
        var data = new System.Windows.DataObject();
        data.SetImage(GardenPicture.OnWhite(preview));
        data.SetData("PNG", new MemoryStream(png));
        // Records whether the clipboard accepted the data, which picks the pill's icon and text
        // below.
        _gardenShotCopied = ClipboardRetry.TrySet(data);
        // A visited garden passes its owner's first name into the file name; the user's own garden
        // passes null.
        _gardenShot = (png, GardenPicture.FileName(
            Visiting ? VisitFirstName : null,
            DateTime.Now));
        // Flicker first radiates, then the info appears. Motion-sensitive users
        // see the final state at once.
        if (Motion.Enabled)
            GardenSnapshotFlash.BeginAnimation(System.Windows.UIElement.OpacityProperty,
                Motion.FromTo(0.55, 0, 120));
        GardenSnapshotPill.Visibility = Visibility.Visible;
        GardenSnapshotPillIcon.Visibility = Visible(_gardenShotCopied);
        GardenSnapshotPillText.Text = _gardenShotCopied ? Strings.Snap_Copied : Strings.Snap_CopyFailed;
        FillSnapshot();
        // The timer is created once and reused. Stop then Start restarts the full SnapshotPillFor
        // interval on every new shot.
        _gardenShotTimer ??= new DispatcherTimer(SnapshotPillFor, DispatcherPriority.Normal,
            (_, _) => EndSnapshotPill(), Dispatcher);
        _gardenShotTimer.Stop();
        _gardenShotTimer.Start();
    }
    void EndSnapshotPill()
    {
        _gardenShotTimer?.Stop();
        _gardenShot = null;
        GardenSnapshotPill.Visibility = Visibility.Collapsed;
        FillSnapshot();
    }
    void OnSnapshotSave(object sender, RoutedEventArgs e)
    {
        if (_gardenShot is not { } shot) return;
        var (png, file) = shot;
        // The pill is ended before the modal dialog opens, so the stored shot is already gone
        // while the user picks a file.
        EndSnapshotPill();
        SavePicture(png, file, Strings.Snap_SaveTitle);
    }
    // To Pictures/MeldeRio, user keeps the pick.
    void SavePicture(byte[] png, string file, string title)
    {
        string dir = Path.Combine(System.Environment.GetFolderPath(
            System.Environment.SpecialFolder.MyPictures), "MeldeRio");
        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = title, FileName = file, DefaultExt = ".png",
            Filter = Strings.Snap_Filter + " (*.png)|*.png",
        };
        // If the folder cannot be created, the dialog simply opens without an initial directory.
        try { Directory.CreateDirectory(dir); dialog.InitialDirectory = dir; }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
        // Cancelling writes nothing; write failures are reported through ShowFeedback.
        if (dialog.ShowDialog() != true) return;
        try { File.WriteAllBytes(dialog.FileName, png); }
        catch (IOException) { ShowFeedback(Strings.Detail_SaveFailed, true); }
        catch (UnauthorizedAccessException) { ShowFeedback(Strings.Detail_SaveFailed, true); }
    }
    // The shot card: what you see, for the shown page. On a visit: the visited
    // garden, titled with its owner's first name.
    GardenPicture.Card SnapshotCard()
    {
        var culture = System.Globalization.CultureInfo.CurrentUICulture;
        string today = DateTime.Now.ToString("d", culture);
        // On a visit, a missing garden still yields a card: no plots, no current plot (-1) and
        // NoLand ground.
        if (_visitTarget is { } target)
        {
            var (uid, name, avatar) = target;
            return new GardenPicture.Card(
                Strings.Format(Strings.Visit_Title, VisitFirstName),
                Strings.Format(Strings.Snap_Visited, today), avatar, name, uid,
                Strings.Format(Strings.Visit_Title, VisitFirstName),
                [.. _visit?.Garden?.Plots.Select(VisitPlot) ?? []], today,
                _visit?.Garden?.Current ?? -1, _visit?.Garden?.Ground ?? GardenData.NoLand, true);
        }
        var data = _garden.Data;
        // Uses the browsed page if any, else the current page, clamped to the valid range. For
        // example, with 3 pages and _gardenPage 5 it shows page 2.
        int page = Math.Clamp(_gardenPage ?? data.CurrentPage, 0, Math.Max(0, data.Pages.Count - 1));
        // Zero good days shows the date, one uses the singular text, and any other count is
        // formatted in.
        string meta = data.GoodDays switch
        {
            0 => today,
            1 => Strings.Snap_OneGoodDay,
            _ => Strings.Format(Strings.Snap_GoodDays, data.GoodDays),
        };
        return new GardenPicture.Card(
            Strings.Snap_MyGarden, meta,
            _friends?.MyAvatar, _friends?.MyName ?? Strings.Snap_MyGarden, _friends?.MyUid,
            null, data.Pages[page], today,
            page == data.CurrentPage ? data.CurrentPlot : -1,
            GardenPolicy.ShownGround(data.Settings.Ground, Plan.IsPremium), Plan.IsPremium);
    }
    /// <summary>
    /// Splits 0xAARRGGBB into bytes: 0x80FF0000 gives alpha 0x80, red 0xFF, green 0 and blue 0.
    /// Freezing makes the brush read-only.
    /// </summary>
    static SolidColorBrush Solid(uint argb)
    {
        var brush = new SolidColorBrush(
            WpfColor.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
        brush.Freeze();
        return brush;
    }
}
