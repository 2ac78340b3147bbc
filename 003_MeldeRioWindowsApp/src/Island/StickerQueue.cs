using System;
using System.Collections.Generic;
using System.Linq;

namespace MeldeRio.Windows.App.Island;

/// <summary>One sender's place in the queue, ready to impact. The pet and face
/// are the names the phone drew it as, so the wall paints exactly what the
/// phone's click on accept (RemoteClient.swift:272) sends, and Count is the
/// taps the sender made while this card still waited its turn, so a second
/// stake folds into the same slot. A first stake arrives pet None and paws at
/// you until its own accept names one.</summary>
internal sealed record StickerShow(
	StickerSender From,
	string? Pet,
	string? Face,
	int Count);

/// <summary>A moment on the desk: the pets that landed over one impact. One
/// roster renders it whether one stake is down or a burst, which is the
/// cmux-commands uniformity principle, and `More` is the pile that caught
/// more than the desk shows, "+N more cards".
///
/// <see cref="Version"/> is the invariant that let the overlay chain a burst
/// off the session's sticker signal instead of a clock: it moves -- exactly by
/// one, since the queue owns its numbering -- every time this moment stops
/// being what the wall should be showing, and never otherwise. Equatable
/// records compare by value, so two turns that land the identical roster in
/// the identical second would count as one turn and the wall would stop being
/// where the signal says it is.</summary>
internal sealed record StickerTurn(
	IReadOnlyList<StickerShow> Pets,
	int More,
	DateTimeOffset Started,
	int Version)
{
	/// <summary>True when the pile took the desk rather than one card, so the
	/// roster paints as the row and carries the +N.</summary>
	public bool Burst => Pets.Count > 1;
}

/// <summary>The sender queue behind PRD 9.2.3, shown rather than hidden.
///
/// The wall impacts the pet of one stake at a time, so a second card addressed
/// to the same null session arriving during the first one's impact never
/// reaches it and disappears. The Mac holds state==null to reassure the next
/// pet while one is already looking up (RemoteClient.swift:271), but never
/// checks whether one is looking, so on the Mac it is the same race narrowed
/// rather than closed. Phone sends pace themselves and still lose a second
/// card within the same 3.3s (TreatSenderTests.cs:185), so both were wrong,
/// differently.
///
/// Here they are one joint: while a stake is impacting, later senders wait in
/// line instead of being dropped, and a pile large enough to hold the desk
/// clears it in one moment, the "N pets in 3.7 seconds" burst. This class is
/// the decision only, no rendering, so it can be driven without a window: the
/// overlay feeds it the sessions whose signal moved and impacts whatever
/// <see cref="Current"/> says.</summary>
internal sealed class StickerQueue
{
	/// <summary>How long one pet claims the desk, matching its own sticker clip
	/// for the first occurrence before the loop takes over.</summary>
	public static readonly TimeSpan Single = TimeSpan.FromSeconds(3.3);
	public static readonly TimeSpan Short = TimeSpan.FromSeconds(2.4);

	public static readonly TimeSpan BurstLength = TimeSpan.FromSeconds(3.8);

	private const int BurstAt = 3;
	private const int BurstPets = 3;

	private readonly List<StickerShow> _waiting = new();
	private int _version;

	/// <summary>The moment being shown, or null between moments.</summary>
	public StickerTurn? Current { get; private set; }

	/// <summary>Who is waiting for the desk, in the order they tapped.</summary>
	public IReadOnlyList<StickerShow> Waiting => _waiting;

	/// <summary>True while something else has the desk, so a moment ending does
	/// not immediately pull the next one off it.</summary>
	public bool Held { get; private set; }

	/// <summary>When the current moment is over, clip or loop decided already
	/// (StickerRenderer.BurstHeld), so the wall can schedule its own retirement
	/// instead of polling -- and stands down between moments rather than
	/// chasing a signal that has nothing to say. Null between moments.</summary>
	public DateTimeOffset? Ends
	{
		get
		{
			var turn = Current;
			// Ends is re-read on every call, so a sender joining the line shortens a single card
			// from 3.3s to 2.4s counted from the same Started.
			return turn is null
				? null
				: turn.Started + (turn.Burst ? BurstLength : _waiting.Count > 0 ? Short : Single);
		}
	}

	/// <summary>A sender's sticker count, from its newest scan. If the current
	/// moment is that sender's single card still on the desk, it grows in place
	/// rather than paying a second impact; otherwise the sender joins the line,
	/// folding into its own slot if it is already there. Either way the
	/// queue-level max dedup (TreatSenderTests.cs:218) never sees whether a
	/// first arrival was the whole signal or the back half of one batch.</summary>
	///
	/// <summary>One tap arrives with the pet any accept already named; `count`
	/// is how many landed in this scan, so a burst of several taps folded into
	/// one observation still counts as the burst it was.</summary>
	public void Arrive(StickerSender from, string? pet, string? face, DateTimeOffset now, int count = 1)
	{
		// Growing in place needs the desk free and a single card from the same uid; restarting
		// Started gives that card a full new run.
		if (!Held && Current is { Burst: false } only && only.Pets[0].From.Uid == from.Uid)
		{
			var first = only.Pets[0];
			Current = only with
			{
				Pets = new[] { first with { From = from, Pet = pet, Face = face, Count = first.Count + count } },
				Started = now,
				Version = ++_version,
			};
			return;
		}

		int waiting = _waiting.FindIndex(w => w.From.Uid == from.Uid);
		if (waiting >= 0)
		{
			_waiting[waiting] = _waiting[waiting] with
			{
				From = from,
				Pet = pet,
				Face = face,
				Count = _waiting[waiting].Count + count,
			};
		}
		else
		{
			_waiting.Add(new StickerShow(from, pet, face, count));
		}

		Advance(now);
	}

	/// <summary>Something else is on the desk (a restage carries a star, and
	/// the thread routes stay with the restage until the view is back).</summary>
	public void Hold(bool held, DateTimeOffset now)
	{
		Held = held;
		Advance(now);
	}

	/// <summary>Whether the current moment has played out, moving to the next
	/// one or to the idle paw. Driven by the overlay's sticker signal rather
	/// than its own timer, so a moment can't end while another is still asking
	/// for the desk.</summary>
	public bool Advance(DateTimeOffset now)
	{
		var was = Current;
		if (Ends is { } ends && now >= ends)
		{
			Current = null;
		}

		if (Current is null && !Held && _waiting.Count > 0)
		{
			// A burst needs three or more waiting and a turn that just ended in this call; from
			// idle the first waiter always plays alone, even with a long line.
			if (_waiting.Count >= BurstAt && was is not null)
			{
				var pets = _waiting.Take(BurstPets).ToList();
				// With five waiting, three show and More is 2; all five leave the line together,
				// so the two in More are never shown one by one.
				var more = _waiting.Count - BurstPets;
				Current = new StickerTurn(pets, more < 0 ? 0 : more, now, ++_version);
				_waiting.Clear();
			}
			else
			{
				// Single cards leave in tap order, so a sender who folded into an existing slot
				// keeps its original place.
				Current = new StickerTurn(new[] { _waiting[0] }, 0, now, ++_version);
				_waiting.RemoveAt(0);
			}
		}

		// The caller repaints on any change, including ripens of an unchanged
		// moment, so reference equality is the right "the roster moved".
		return !ReferenceEquals(was, Current);
	}

	/// <summary>Forget everything (the Treat window closed, or a new app
	/// generation took over the sender channel).</summary>
	public void Clear()
	{
		// The version counter is not reset, so numbering keeps rising across a Clear and a later
		// turn never reuses an earlier number.
		Current = null;
		_waiting.Clear();
	}

	/// <summary>Drop one sender, e.g. its session no longer exists. The current
	/// moment is left to finish: they already earned the desk.</summary>
	public void Drop(string uid)
	{
		// Only waiting slots are removed; a current turn from this uid keeps its desk time and can
		// still grow through Arrive.
		_waiting.RemoveAll(w => w.From.Uid == uid);
	}
}
