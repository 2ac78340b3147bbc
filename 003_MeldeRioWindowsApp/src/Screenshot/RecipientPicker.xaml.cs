using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;

using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App.Screenshot;

/// <summary>
/// Everything that may receive a capture: the operator's phones first, their devices second and
/// friends below, so a lone match is already where the eye falls. One query spans all three, and the
/// same definition of "match" measures the list and draws it, so they cannot drift apart.
/// </summary>
internal sealed partial class RecipientPicker : UserControl
{
    private static readonly TimeSpan LookFor = TimeSpan.FromSeconds(5);
    private readonly HashSet<string> _chosen = new(StringComparer.Ordinal);
    private readonly DispatcherTimer _look = new()
    {
        // Once a second, only while the standing searches are running; after five seconds this
        // stops for good.
        Interval = TimeSpan.FromSeconds(1),
    };

    /// <summary>The roster, re-read on every refresh, so it is never stale.</summary>
    private Func<IReadOnlyList<CaptureRecipient>>? _source;
    /// <summary>Every recipient found; the search only filters this, never re-reads it.</summary>
    private IReadOnlyList<PickerRow> _all = [];
    private bool _signedOut;
    /// <summary>When the actual standing searches are no longer worth running.</summary>
    private DateTime _lookUntil;

    /// <summary>What is on screen, in the order it is laid out; arrow keys move along this, not along <see cref="_all"/>.</summary>
    private List<object> _items = [];

    public RecipientPicker()
    {
        InitializeComponent();
        Placeholder.Text = Strings.Shot_Search;
        NoMatchHint.Text = Strings.Shot_NoMatchHint;
        AutomationProperties.SetName(Search, Strings.Shot_Search);
        _look.Tick += (_, _) => Refresh();
        Unloaded += (_, _) => _look.Stop();
    }

    /// <summary>Send the capture to everyone checked. The argument wins over whatever nobody scrolled to.</summary>
    public event Action<IReadOnlyList<CaptureRecipient>>? SendRequested;

    /// <summary>The footer's sign-in row, for an operator who is not signed in at all.</summary>
    public event Action? SignInRequested;

    public bool IsOpen => Visibility == Visibility.Visible;

    public void Open(Func<IReadOnlyList<CaptureRecipient>> source, bool signedOut = false)
    {
        _source = source;
        _signedOut = signedOut;
        _lookUntil = DateTime.UtcNow + LookFor;
        Load();
        // The search is only started when no computer is known yet; one that is already in the
        // list makes it unnecessary.
        if (!_all.Any(r => r.To.Pc))
        {
            _look.Start();
        }
        // Visibility is set before Fill, and Fill runs before the fade, so the first frame drawn
        // already holds the rows.
        Visibility = Visibility.Visible;

        Fill();
        Opacity = 0;
        TranslateTransform nudge = new();
        // Anchored to the title line, its disclosure arrow, so the panel grows out of the thing that opened it
        // rather than from the middle of itself.
        ScaleTransform grow = new(1, 1, Width / 2, 0);
        RenderTransform = new TransformGroup { Children = { grow, nudge } };
        // The fade still runs when motion is off, only shorter; just the slide and scale are left
        // out.
        BeginAnimation(OpacityProperty, Motion.FromTo(0, 1, Motion.Enabled ? 160 : 120, Motion.EaseOut));
        if (Motion.Enabled)
        {
            nudge.BeginAnimation(TranslateTransform.YProperty, Motion.FromTo(-4, 0, 160, Motion.EaseOut));
            grow.BeginAnimation(ScaleTransform.ScaleXProperty, Motion.FromTo(0.98, 1, 160, Motion.EaseOut));
            grow.BeginAnimation(ScaleTransform.ScaleYProperty, Motion.FromTo(0.98, 1, 160, Motion.EaseOut));
        }
        // Focus is queued at Input priority because the control has only just been made visible
        // and cannot take focus until layout has run.
        Dispatcher.BeginInvoke(DispatcherPriority.Input, () => Search.Focus());
    }

    public void Close()
    {
        _look.Stop();
        Visibility = Visibility.Collapsed;
    }

    /// <summary>Esc clears the search before it closes the panel, the way every searchable list does.</summary>
    public bool Escape()
    {
        if (!IsOpen)
        {
            return false;
        }
        if (Search.Text.Length > 0)
        {
            Search.Clear();
        }
        else
        {
            Close();
        }
        return true;
    }

    public void Submit()
    {
        IReadOnlyList<CaptureRecipient> chosen = Chosen();
        // With nobody ticked nothing is raised, so handlers never receive an empty list.
        if (chosen.Count == 0)
        {
            return;
        }
        SendRequested?.Invoke(chosen);
    }

    /// <summary>What one name matches on: no case, no accent and no stacked mark, so typing "nam" finds "Nam" and "nguyen" finds "Nguyễn".</summary>
    internal static string Fold(string text)
    {
        StringBuilder folded = new(text.Length);
        foreach (char ch in text)
        {
            // Đ and đ are mapped by hand because they have no canonical decomposition, so FormD
            // alone would leave them as they are.
            char basis = ch == 'Đ' || ch == 'đ'
                ? 'd'
                : char.IsSurrogate(ch) ? ch : ch.ToString().Normalize(NormalizationForm.FormD)[0];
            // The invariant culture keeps lower-casing the same on every machine, so a Turkish
            // locale does not change how "I" matches.
            folded.Append(char.ToLower(basis, CultureInfo.InvariantCulture));
        }
        return folded.ToString();
    }

    private IReadOnlyList<CaptureRecipient> Chosen() =>
        _all.Where(r => r.Checked).Select(r => r.To).ToList();

    private void Load()
    {
        _all = (_source?.Invoke() ?? [])
            .Select(r =>
            {
                PickerRow row = new(r, Toggled);
                // Checked state lives in _chosen by key, not on the row, because every load builds
                // new rows; Restore puts the state back on the new row.
                row.Restore(_chosen.Contains(row.Key));
                return row;
            })
            .ToList();
    }

    private void Toggled(PickerRow row)
    {
        if (row.Checked)
        {
            _chosen.Add(row.Key);
        }
        else
        {
            _chosen.Remove(row.Key);
        }
        PaintFooter();
    }

    /// <summary>Runs on the tick.</summary>
    private void Refresh()
    {
        // Refresh still reloads and fills on the tick that stops the timer, so the last pass drops
        // the "looking" note.
        if (DateTime.UtcNow >= _lookUntil)
        {
            _look.Stop();
        }
        Load();
        // As soon as a computer appears the search stops, even before the five seconds are up.
        if (_all.Any(r => r.To.Pc))
        {
            _look.Stop();
        }
        Fill();
    }

    private void Fill()
    {
        string query = Fold(Search.Text.Trim());
        ClearSearch.Visibility = Search.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

        // The curb-cut: the field names its own search, so the hint has to retire while there is something to read.
        Placeholder.Visibility = Search.Text.Length > 0 ? Visibility.Collapsed : Visibility.Visible;

        // An empty query is contained in every folded name, so with nothing typed all three groups
        // list everyone.
        List<PickerRow> phones = _all.Where(r => r.To.Phone && r.Folded.Contains(query, StringComparison.Ordinal)).ToList();
        List<PickerRow> pcs = _all.Where(r => r.To.Pc && r.Folded.Contains(query, StringComparison.Ordinal)).ToList();
        // OrderByDescending is a stable sort, so friends with equal Active keep their roster order
        // and only active ones move up.
        List<PickerRow> peers = _all.Where(r => !r.To.Pc && !r.To.Phone && r.Folded.Contains(query, StringComparison.Ordinal))
            .OrderByDescending(r => r.To.Active).ToList();

        // The computers header stands with only a "looking" note while the timer runs and nothing
        // is typed; once a query is typed, an empty group is dropped.
        bool looking = _look.IsEnabled && query.Length == 0;
        List<object> items = [];
        if (phones.Count > 0)
        {
            items.Add(new PickerHeader(Strings.Capture_GroupYou, string.Empty));
            items.AddRange(phones);
        }
        if (pcs.Count > 0 || looking)
        {
            items.Add(new PickerHeader(Strings.Shot_GroupLan, pcs.Count.ToString(CultureInfo.CurrentCulture)));
            items.AddRange(pcs);
            if (pcs.Count == 0)
            {
                items.Add(new PickerNote(Strings.Shot_LookingForPcs));
            }
        }
        if (peers.Count > 0)
        {
            items.Add(new PickerHeader(Strings.Shot_GroupFriends, peers.Count.ToString(CultureInfo.CurrentCulture)));
            items.AddRange(peers);
        }
        if (_signedOut && query.Length == 0)
        {
            items.Add(new PickerSignIn(Strings.Shot_SignInText, Strings.Shot_SignIn));
        }

        // Only rows that matched get Highlight called, so a hidden row keeps the highlight from
        // the last query that showed it.
        foreach (PickerRow row in phones.Concat(pcs).Concat(peers))
        {
            row.Highlight(query);
        }
        _items = items;
        List.ItemsSource = items;
        // The empty state is its own element, not a row, so there is no way to traverse or activate it.
        NoMatch.Visibility = items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        // This title is set on every fill, whether or not NoMatch is showing, so it always carries
        // the current text.
        NoMatchTitle.Text = Strings.Format(Strings.Shot_NoMatch, Search.Text.Trim());
        PaintFooter();
    }

    /// <remarks>
    /// Names everyone ticked, including the ones the search has hidden, and says so; a name whose
    /// person has left drops out of the count rather than inflating it.
    /// </remarks>
    private void PaintFooter()
    {
        // Keys are kept in _chosen after their person leaves the roster, so the count only
        // includes keys that are still in _all; a returning person comes back ticked.
        int all = _chosen.Count(k => _all.Any(r => r.Key == k));
        // Only rows in _items are counted as shown, so "all - shown" is how many ticked people the
        // search hides.
        int shown = _items.OfType<PickerRow>().Count(r => r.Checked);
        CountText.Text = all == 0
            ? Strings.Shot_PickHint
            : all > shown
                ? Strings.Format(Strings.Shot_SelectedHidden, all, all - shown)
                : Strings.Format(Strings.Shot_Selected, all);
        SendButton.Content = all > 0 ? Strings.Format(Strings.Shot_SendCount, all) : Strings.Shot_SendButton;
        SendButton.IsEnabled = all > 0;
        // The visible label changes with the count, so the accessible name has to say what the button does.
        AutomationProperties.SetName(SendButton, all == 1
            ? Strings.Shot_SendToRecipientsOne
            : Strings.Format(Strings.Shot_SendToRecipients, all));
    }

    /// <remarks>
    /// Up and down run over the visible order and wrap, so the ends meet. Not Ctrl+Tab: a keyboard
    /// user navigating by screen reader would be trapped typing junk into Search, while tab navigation
    /// from a row would exit the panel entirely.
    /// </remarks>
    private void OnListKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key is not (Key.Up or Key.Down or Key.Home or Key.End))
        {
            return;
        }
        if (e.OriginalSource is not FrameworkElement { DataContext: PickerRow current })
        {
            return;
        }
        // Headers, notes and the sign-in row are skipped, so arrows only land on recipients; "at"
        // cannot be -1 because the focused row's data is taken from _items.
        List<PickerRow> rows = _items.OfType<PickerRow>().ToList();
        int at = rows.IndexOf(current);
        int next = e.Key switch
        {
            Key.Down => (at + 1) % rows.Count,
            Key.Up => (at - 1 + rows.Count) % rows.Count,
            Key.Home => 0,
            _ => rows.Count - 1,
        };
        e.Handled = true;
        // The row's position in _items is used, not in rows, because containers are produced for
        // every item, including headers.
        FocusRow(_items.IndexOf(rows[next]));
    }

    /// <summary>Moves keyboard focus to a row, building it first if the virtualised list has not.</summary>
    private void FocusRow(int index)
    {
        DependencyObject? container = List.ItemContainerGenerator.ContainerFromIndex(index);
        // With virtualisation a row off screen has no container yet, so it is scrolled into view
        // and layout is forced before looking again.
        if (container is null)
        {
            Descendant<VirtualizingStackPanel>(List)?.BringIndexIntoViewPublic(index);
            List.UpdateLayout();
            container = List.ItemContainerGenerator.ContainerFromIndex(index);
        }
        if (container is not null && Descendant<CheckBox>(container) is { } box)
        {
            box.Focus();
            box.BringIntoView();
        }
    }

    private static T? Descendant<T>(DependencyObject parent) where T : DependencyObject
    {
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(parent, i);
            if (child is T found)
            {
                return found;
            }
            if (Descendant<T>(child) is { } nested)
            {
                return nested;
            }
        }
        return null;
    }

    private void OnSearchChanged(object sender, TextChangedEventArgs e) => Fill();

    private void OnClearSearch(object sender, RoutedEventArgs e)
    {
        Search.Clear();
        Search.Focus();
    }

    /// <remarks>
    /// So someone who has been looking at the list pressing a letter searches for it. A key that is not
    /// text (an arrow, space, Enter) is left to the list, which moves and toggles as it always did.
    /// </remarks>
    private void OnRowsTextInput(object sender, TextCompositionEventArgs e)
    {
        // Control characters and DEL are let through to the list, so only printable text moves to
        // the search field.
        if (e.Text.Length == 0 || char.IsControl(e.Text[0]) || e.Text == "\x7f")
        {
            return;
        }
        e.Handled = true;
        Search.Focus();
        // Appending and then placing the caret at the end makes the typed letter continue the
        // query instead of replacing it.
        Search.Text += e.Text;
        Search.CaretIndex = Search.Text.Length;
    }

    private void OnSend(object sender, RoutedEventArgs e) => Submit();
    private void OnSignIn(object sender, RoutedEventArgs e) => SignInRequested?.Invoke();
}
