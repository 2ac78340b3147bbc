/*
 * Immutable records carrying main-window display data: a feature entry's icon, text and change
 * list, and the account's status.
 */
namespace MeldeRio.Windows.App.Views;

internal sealed record FeatureRow(
    System.Windows.Media.Geometry Icon,
    bool StrokeIcon,
    string Title,
    string Description,
    string Badge,
    bool IsNew,
    IReadOnlyList<string> Changes,
    string SpokenName);

/// <summary>
/// Every parameter has a default, so new AccountState() yields empty, non-premium, idle values.
/// </summary>
internal sealed record AccountState(
    string? Email = null,
    bool Premium = false,
    DateTimeOffset? PeriodEnd = null,
    bool Busy = false,
    bool SigningIn = false,
    string? Error = null,
    string? Avatar = null,
    string? Name = null,
    string? Uid = null);
