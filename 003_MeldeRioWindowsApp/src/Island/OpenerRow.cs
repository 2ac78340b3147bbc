namespace MeldeRio.Windows.App.Island;

/// <summary>One entry in the meeting opener's list. Every string is already translated and ready for display.</summary>
/// <remarks><para><see cref="When"/> is the times of the meeting, joined for display.</para>
/// <para><see cref="Spoken"/> is what a screen reader says for the row.</para></remarks>
public sealed record OpenerRow( string Uid, string Name, string Initial, string Avatar, string When, string Spoken );
