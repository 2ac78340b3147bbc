using System.ComponentModel;
using MeldeRio.Windows.App.Notes;

namespace MeldeRio.Windows.Tests.App;

public class ChecklistDraftTests
{
    [Fact]
    public void Ticking_an_item_is_announced_so_the_done_count_updates()
    {
        var item = new ChecklistDraft { Text = "milk" };
        var changed = new List<string?>();
        item.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        // Only Done raises PropertyChanged; the Text edit below raises nothing.
        item.Done = true;
        item.Text = "oat milk";

        Assert.True(item.Done);
        Assert.Equal([nameof(ChecklistDraft.Done)], changed);
    }
}
