using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>The Free plan's server-counted uses of the six premium tools — shared across
/// every device on the account, not counted on this one.</summary>
/// <remarks>
/// The server decides against the subscription on record; this class shows the balance and
/// remembers what this device has just spent until the next answer arrives.
/// </remarks>
internal static class FreeToolUses
{
    /// <summary>The six premium tools, in the order the hubs list them.</summary>
    public static readonly string[] Tools =
    [
        Launchers.MeldeRioMeter, Launchers.MirrorHub, Launchers.MeldeRioRepair,
        Launchers.PointerTune, Launchers.EyeAssist, Launchers.StoryBuilder,
    ];

    private static readonly TimeSpan CheckTimeout = TimeSpan.FromSeconds(8);

    private static Func<CancellationToken, Task<ToolUses>>? fetch;
    private static Func<string, CancellationToken, Task>? spend;
    private static HashSet<string> usedUp = [];
    /// <summary>Tools this device has spent in the current cycle — until the next answer lands
    /// this device must remember what it just used.</summary>
    private static HashSet<string> spentHere = [];
    private static DateTimeOffset? resetsAt;
    private static bool offline;
    private static Task? checking;
    private static DateTimeOffset fetchedAt;

    /// <summary>Raised when the balance changes, so the open panel re-draws.</summary>
    public static event Action? Changed;

    public static void Configure(
        Func<CancellationToken, Task<ToolUses>> fetch, Func<string, CancellationToken, Task> spend)
    {
        FreeToolUses.fetch = fetch;
        FreeToolUses.spend = spend;
    }

    public static bool IsPremiumTool(string? id) => id is not null && Array.IndexOf(Tools, id) >= 0;

    /// <summary>Whether this build caps premium tools at all.</summary>
    public static bool Limited => !Plan.IsPremium;

    /// <summary>The last check on the Free plan could not reach the server to ask its balance.</summary>
    public static bool Offline => Limited && offline;

    /// <summary>Counted means used up: the wall lands only when the server has said so.</summary>
    /// <remarks>Before the first answer, and while offline, nothing is used up.</remarks>
    public static bool IsUsedUp(string? id) => Limited && !offline && Fresh() && usedUp.Contains(id!);

    public static int Left => Tools.Length - Tools.Count(IsUsedUp);
    public static DateTimeOffset? ResetsAt => resetsAt;

    /// <summary>Asks the server whether <paramref name="tool"/> is still free to use.</summary>
    /// <remarks>Only a premium tool on the Free plan is counted at all; anything else is
    /// cleared on the spot. Offline is its own answer rather than a refusal.</remarks>
    public static async Task<ToolAccess> CheckAsync(string? tool)
    {
        // Paid plans and tools outside the six are never counted and never wait on the network.
        if (!Limited || !IsPremiumTool(tool)) return ToolAccess.Open;
        await RefreshAsync();
        // Offline is checked first because IsUsedUp reports false while offline, which would
        // otherwise read as Open.
        return offline ? ToolAccess.Offline : IsUsedUp(tool) ? ToolAccess.UsedUp : ToolAccess.Open;
    }

    /// <summary>Asks the server its balance — once at a time, and never on a paid plan.</summary>
    public static Task RefreshAsync()
    {
        if (!Limited) return Task.CompletedTask;
        if (fetch is null)
        {
            // No account to ask it of, so there is no balance to show.
            offline = true;
            return Task.CompletedTask;
        }
        // A fetch still running is shared rather than restarted, so concurrent callers all await
        // the same answer.
        checking = checking is { IsCompleted: false } running ? running : FetchAsync();
        return checking;
    }

    /// <summary>Asks again only when the answer is missing or old.</summary>
    /// <remarks>The server counts the spend on whatever device it happens — so before a free tool
    /// starts, the gate asks again instead of trusting what it knew when the panel opened.</remarks>
    public static Task RefreshIfStaleAsync() =>
        DateTimeOffset.UtcNow - fetchedAt < TimeSpan.FromMinutes(1) && !offline
            ? Task.CompletedTask : RefreshAsync();

    private static async Task FetchAsync()
    {
        // Stamped before the call, so a failed or slow fetch still counts as recent for
        // RefreshIfStaleAsync's one-minute window; offline forces a retry regardless.
        fetchedAt = DateTimeOffset.UtcNow;
        try
        {
            using var timeout = new CancellationTokenSource(CheckTimeout);
            ToolUses answer = await fetch!(timeout.Token);
            // A new cycle has opened its own quota — this device's spend belonged to the cycle
            // that just closed, and carrying it across the boundary would lock the tool out.
            if (answer.ResetsAt != resetsAt) spentHere = [];
            // The server's list is merged with local spends so a launch made before the server has
            // counted it keeps its tool locked.
            usedUp = [.. answer.UsedUp, .. spentHere];
            resetsAt = answer.ResetsAt;
            offline = false;
        }
        catch (Exception exception) when (exception is ShareException or FriendsException
            or OperationCanceledException or HttpRequestException)
        {
            // Only network and share failures mark offline; any other exception escapes the fetch
            // and leaves the previous balance and offline flag as they were.
            offline = true;
        }
        // Raised on success and on failure alike, so the panel redraws either way.
        Changed?.Invoke();
    }

    /// <summary>Remembers a launch locally and tells the server, so the button changes on the click.</summary>
    public static void Spend(string? tool)
    {
        if (!Limited || !IsPremiumTool(tool)) return;
        // Marked locally first so the button changes at once, before the server replies.
        usedUp.Add(tool!);
        spentHere.Add(tool!);
        Changed?.Invoke();
        // The server call is not awaited; a failure is swallowed and the local mark stands until
        // the next fetch replaces it.
        if (spend is not null) _ = SpendAsync(tool!);
    }

    private static async Task SpendAsync(string tool)
    {
        try
        {
            using var timeout = new CancellationTokenSource(CheckTimeout);
            await spend!(tool, timeout.Token);
        }
        catch (Exception exception) when (exception is ShareException or FriendsException
            or OperationCanceledException or HttpRequestException)
        { }
    }

    /// <summary>False once the cycle the balance belonged to has closed — the balance is then forgotten.</summary>
    private static bool Fresh()
    {
        // Once the reset time passes, the whole balance is dropped, so every tool reads free until
        // the server answers again.
        if (resetsAt is { } cycle && DateTimeOffset.UtcNow >= cycle)
        {
            usedUp = [];
            spentHere = [];
            resetsAt = null;
            return false;
        }
        return true;
    }

    /// <summary>When a used-up tool comes back, as plain prose.</summary>
    /// <remarks>Under an hour reads as minutes; later reads as a time, today or tomorrow.</remarks>
    public static string NextUseText(DateTimeOffset now, bool brief = false)
    {
        // With no known reset, the next UTC midnight stands in: 23:30 UTC on the 4th gives 00:00
        // UTC on the 5th, shown in local time.
        DateTimeOffset free = (resetsAt ?? NextUtcMidnight(now)).ToLocalTime();
        TimeSpan away = free - now;
        if (away < TimeSpan.FromHours(1))
            return Strings.Format(Strings.Tools_FreeInMinutes, Math.Max(1, (int)Math.Ceiling(away.TotalMinutes)));

        string at = free.ToString("t", System.Globalization.CultureInfo.CurrentCulture);
        // Brief text never says tomorrow; otherwise a local date after today's gets the tomorrow
        // wording.
        return brief || free.Date <= now.ToLocalTime().Date
            ? Strings.Format(Strings.Tools_FreeAt, at)
            : Strings.Format(Strings.Tools_FreeAtTomorrow, at);
    }

    /// <summary>The balance's own reset, which lands on the UTC calendar's midnight.</summary>
    private static DateTimeOffset NextUtcMidnight(DateTimeOffset now)
    {
        DateTime utc = now.UtcDateTime.Date;
        return new DateTimeOffset(utc.AddDays(1), TimeSpan.Zero);
    }
}
