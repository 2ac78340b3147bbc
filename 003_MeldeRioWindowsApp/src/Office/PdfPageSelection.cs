/*
 * Tracks which zero-based pages are selected, plus an anchor used for shift-click ranges. It also
 * remaps and shifts page indices when pages are moved, and produces move targets as insertion
 * indices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using pelbera;

namespace MeldeRio.Windows.App.Office;

internal sealed class PdfPageSelection
{
    private readonly SortedSet<int> _pages = [];
    /// <summary>
    /// -1 means there is no anchor.
    /// </summary>
    private int _anchor = -1;
    internal int[] Pages => _pages.ToArray();
    internal bool Contains(int page) => _pages.Contains(page);
    internal void Clear() { _pages.Clear(); _anchor = -1; }

    internal void Click(int page, bool control = false, bool shift = false)
    {
        if (shift && _anchor >= 0)
        {
            if (!control) _pages.Clear();
            // Adds the whole range from the anchor, both ends included, and keeps the anchor. With
            // anchor 2, clicking 5 adds 2, 3, 4 and 5.
            _pages.UnionWith(Enumerable.Range(Math.Min(_anchor, page), Math.Abs(page - _anchor) + 1));
            return;
        }
        // Without a usable shift, the click toggles the page and sets the anchor; control has no
        // effect here.
        if (!_pages.Remove(page)) _pages.Add(page);
        _anchor = page;
    }

    internal static int[] Remap(IEnumerable<int> pages, int moved, int target, int count)
    {
        List<int> order = [.. Enumerable.Range(0, count).Where(i => i != moved)];
        // Target is an insertion index in the old order. For count 5, moved 1 and target 4, the
        // order becomes [0,2,3,1,4], so page 1 maps to 3. A page not in the order maps to -1.
        order.Insert(target - (moved < target ? 1 : 0), moved);
        return pages.Select(p => order.IndexOf(p)).ToArray();
    }

    internal void Box(IEnumerable<int> pages, IEnumerable<int> retained = null)
    {
        _pages.Clear(); _pages.UnionWith(retained ?? []); _pages.UnionWith(pages);
        // The anchor becomes the lowest selected page.
        _anchor = _pages.Count == 0 ? -1 : _pages.Min;
    }

    internal void Box(Rect box, IReadOnlyList<Rect> pages, IEnumerable<int> retained = null)
        => Box(Enumerable.Range(0, pages.Count).Where(i => pages[i].IntersectsWith(box)), retained);

    internal void All(int count) => Box(Enumerable.Range(0, count));

    internal void Trim(int count)
    {
        _pages.RemoveWhere(p => p >= count);
        if (_anchor >= count) _anchor = -1;
    }

    /// <summary>
    /// Up inserts before the page above the block, and down inserts after the page below it (Max +
    /// 2). The result is -1 when the block already touches that edge.
    /// </summary>
    internal int MoveTarget(int direction, int count)
        => _pages.Count == 0 ? -1 : direction < 0 ? (_pages.Min == 0 ? -1 : _pages.Min - 1) : (_pages.Max == count - 1 ? -1 : _pages.Max + 2);

    internal void Moved(int target)
    {
        // The selection becomes a contiguous run at its new position. Pages {1,2} moved to target
        // 4 give offset 2 and the selection {2,3}.
        int offset = target - _pages.Count(p => p < target);
        Box(Enumerable.Range(offset, _pages.Count));
    }
}
