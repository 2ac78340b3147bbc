/*
 * One checklist row for binding: setting Done stores the value and raises PropertyChanged naming
 * Done on every assignment, even when the value is unchanged.
 */
using System.ComponentModel;

namespace MeldeRio.Windows.App.Notes;

/// <summary>チェックリストの 1 行。</summary>
internal sealed class ChecklistDraft : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;
    public string Text { get; set; } = string.Empty;

    private bool _done;
    public bool Done
    {
        get => _done;
        set
        {
            _done = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Done)));
        }
    }
}
