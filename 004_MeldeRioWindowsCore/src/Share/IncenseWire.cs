/*
 * Immutable records describing incense rooms: room-list rows with a shared time and burn span, lit
 * sticks, participants, and two room messages built on a common RoomMessage base.
 */
using System;
using System.Collections.Generic;

namespace MeldeRio.Windows.Core.Share;

public sealed record IncenseRoomRow(string Code, string Name, bool Admin, int People, int Burning, DateTimeOffset? MineLitAt);

public sealed record IncenseRoomList(IReadOnlyList<IncenseRoomRow> Rooms, DateTimeOffset Now, TimeSpan Burn);

public sealed record IncenseStick(long Id, string Uid, DateTimeOffset LitAt, string? Wish);

public sealed record IncensePerson(string Uid, string? Name, string? Avatar, int Sticks, DateTimeOffset LastAt);

/// <summary>
/// RoomMessage has no members of its own, so receivers tell messages apart by switching on the
/// concrete record type.
/// </summary>
public abstract record RoomMessage;

public sealed record RoomHello(
    DateTimeOffset Now, TimeSpan Burn, string Name, string Admin, string Me,
    IReadOnlyList<IncensePerson> People, IReadOnlyList<IncenseStick> Sticks) : RoomMessage;

public sealed record RoomLit(IncenseStick Stick, IncensePerson Person) : RoomMessage;
