/*
 * Carries one folder row's display texts for a WPF list, collapsing LineVisibility when First is
 * true.
 */
using System.Windows;

namespace MeldeRio.Windows.App.Views;

internal sealed record FolderEditRow(string Id, string Name, string DeleteTip, string CountText, bool First)
{
    public Visibility LineVisibility => First ? Visibility.Collapsed : Visibility.Visible;
}
