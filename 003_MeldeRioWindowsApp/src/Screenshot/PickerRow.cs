using System.ComponentModel;

namespace MeldeRio.Windows.App.Screenshot;

/// <summary>One recipient in the picker's list, with its tick two-way bound to the row's check box.</summary>
internal sealed class PickerRow(CaptureRecipient to, Action<PickerRow> toggled) : INotifyPropertyChanged
{
    private bool _checked;

    public event PropertyChangedEventHandler? PropertyChanged;

    public CaptureRecipient To { get; } = to;

    /// <summary>Unique across the phone, PC and friend lists, which can share an id.</summary>
    public string Key { get; } = (to.Pc ? "pc:" : to.Phone ? "phone:" : "friend:") + to.Id;

    /// <summary>The name as the search matches it.</summary>
    public string Folded { get; } = RecipientPicker.Fold(to.Name);

    public bool Checked
    {
        get => _checked;
        set
        {
            if (value == _checked) return;
            Restore(value);
            toggled(this);
        }
    }

    /// <summary>The name split around the part the last query matched: before, match, after.</summary>
    public (string Before, string Match, string After) Parts { get; private set; } = (to.Name, "", "");

    /// <summary>Sets the tick without calling back, for a row rebuilt with a state it already had.</summary>
    public void Restore(bool on)
    {
        _checked = on;
        PropertyChanged?.Invoke(this, new(nameof(Checked)));
    }

    /// <summary>Marks where the folded query sits in the name. Folding keeps one character per character, so the
    /// index found in <see cref="Folded"/> is the index in the name.</summary>
    public void Highlight(string foldedQuery)
    {
        var at = foldedQuery.Length == 0 ? -1 : Folded.IndexOf(foldedQuery, StringComparison.Ordinal);
        var name = To.Name;
        Parts = at < 0 ? (name, "", "") : (name[..at], name.Substring(at, foldedQuery.Length), name[(at + foldedQuery.Length)..]);
        PropertyChanged?.Invoke(this, new(nameof(Parts)));
    }
}
