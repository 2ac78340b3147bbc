using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Views;
using MeldeRio.Windows.Core.Share;
using Path = System.Windows.Shapes.Path;

namespace MeldeRio.Windows.App.Island;

/// <summary>The small building blocks the incense screens are made of: texts, buttons, icons,
/// avatars, fields, code and link boxes, filled cards and scroll areas.</summary>
internal sealed partial class IslandWindow
{
    /// <summary>A fill is a brush, or the key of a theme brush (empty: the element's default).</summary>
    private static void Paint(FrameworkElement element, DependencyProperty property, object? fill)
    {
        switch (fill)
        {
            case Brush brush:
                element.SetValue(property, brush);
                break;
            case string key when key.Length > 0:
                element.SetResourceReference(property, key);
                break;
        }
    }

    /// <summary>The theme key of the island's main text colour.</summary>
    private static object PrimaryText() => "IslandTextBrush";

    private Style? IncScrollStyle => TryFindResource("IncScroll") as Style;

    private static TextBlock IncText(string text, double size, FontWeight? weight = null, object? fill = null, bool trim = false)
    {
        var block = new TextBlock
        {
            Text = text,
            FontSize = size,
            FontWeight = weight ?? FontWeights.Normal,
            TextWrapping = trim ? TextWrapping.NoWrap : TextWrapping.Wrap,
            TextTrimming = trim ? TextTrimming.CharacterEllipsis : TextTrimming.None,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Paint(block, TextBlock.ForegroundProperty, fill ?? PrimaryText());
        return block;
    }

    private static Button IncButton(string text, Func<Task> click, object? fill = null, object? ink = null,
        bool enabled = true, bool padded = true, bool small = false) =>
        IncButton(text, () => { _ = click(); }, fill, ink, enabled, padded, small);

    /// <summary>A capsule button: a theme fill behind, a text ink; a padded one is wider.</summary>
    private static Button IncButton(string text, Action click, object? fill = null, object? ink = null,
        bool enabled = true, bool padded = true, bool small = false)
    {
        var label = new TextBlock { Text = text, FontSize = small ? 11.5 : 12.5, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center };
        Paint(label, TextBlock.ForegroundProperty, ink ?? PrimaryText());
        var button = new Button
        {
            Content = label,
            IsEnabled = enabled,
            Cursor = Cursors.Hand,
            Padding = padded ? new Thickness(small ? 10 : 14, small ? 4 : 7, small ? 10 : 14, small ? 4 : 7) : new Thickness(8, 4, 8, 4),
        };
        button.SetResourceReference(FrameworkElement.StyleProperty, "IncCapsule");
        Paint(button, Control.BackgroundProperty, fill);
        AutomationProperties.SetName(button, text);
        button.Click += (_, e) =>
        {
            e.Handled = true;
            click();
        };
        return button;
    }

    private static Button IncIconButton(string glyph, string name, Action click, double size, double iconSize)
    {
        var button = new Button
        {
            Width = size,
            Height = size,
            Padding = new Thickness(0),
            Cursor = Cursors.Hand,
            ToolTip = name,
            Content = IncIcon(glyph, iconSize, 2, PrimaryText()),
        };
        button.SetResourceReference(FrameworkElement.StyleProperty, "IslandRowHoverBtn");
        AutomationProperties.SetName(button, name);
        button.Click += (_, e) =>
        {
            e.Handled = true;
            click();
        };
        return button;
    }

    /// <summary>A stroked icon of the given size; an empty name draws nothing.</summary>
    private static Path IncIcon(string glyph, double size, double stroke, object? brush)
    {
        var path = new Path
        {
            Data = string.IsNullOrEmpty(glyph) ? Geometry.Empty : Icons.Get(glyph),
            Width = size,
            Height = size,
            Stretch = Stretch.Uniform,
            StrokeThickness = stroke,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round,
            StrokeLineJoin = PenLineJoin.Round,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Paint(path, System.Windows.Shapes.Shape.StrokeProperty, brush ?? PrimaryText());
        return path;
    }

    /// <summary>A room member's face: their picture when the room or the friends list has one, else
    /// initials coloured from their id.</summary>
    private FrameworkElement IncAvatar(string uid, int size)
    {
        _rmPeople.TryGetValue(uid, out var person);
        var friend = _friends?.List.FirstOrDefault(f => f.Uid == uid);
        return new AvatarView
        {
            Avatar = person?.Avatar ?? friend?.Avatar,
            NameText = IncPersonName(uid, true),
            Seed = uid,
            Size = size,
            Width = size,
            Height = size,
        };
    }

    /// <summary>A room member's name as the user knows them: "you", the friend's name, the name they
    /// gave the room, or (for a nickname) the first word of it.</summary>
    private string IncPersonName(string uid, bool nickname = false)
    {
        if (uid == _rmMe) return Strings.Incense_You;
        var name = _friends?.List.FirstOrDefault(f => f.Uid == uid)?.Name
            ?? (_rmPeople.TryGetValue(uid, out var person) ? person.Name : null)
            ?? string.Empty;
        return nickname ? name.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? name : name;
    }

    private static string IncFormat(string format, params object[] args) => Strings.Format(format, args);

    private static string IncAgo(TimeSpan age) =>
        age < TimeSpan.FromMinutes(1) ? Strings.Incense_JustNow
        : age < TimeSpan.FromHours(1) ? Strings.Format(Strings.Incense_AgoMinutes, (int)age.TotalMinutes)
        : age < TimeSpan.FromDays(1) ? Strings.Format(Strings.Incense_AgoHours, (int)age.TotalHours)
        : Strings.Format(Strings.Incense_AgoDays, (int)age.TotalDays);

    private static Border IncTag(string text)
    {
        var tag = new Border
        {
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(6, 1, 6, 1),
            Margin = new Thickness(6, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Child = IncText(text, 10.5, FontWeights.SemiBold, "IncAccentBrush"),
        };
        tag.SetResourceReference(Border.BackgroundProperty, "IncCardBrush");
        return tag;
    }

    /// <summary>A message card: a title, an optional second line, tinted when it is an alert.</summary>
    private static Border IncMessage(string title, string? sub, bool alert = false)
    {
        var stack = new StackPanel();
        stack.Children.Add(IncText(title, 12.5, FontWeights.SemiBold, alert ? "AmberInk" : PrimaryText()));
        if (!string.IsNullOrEmpty(sub))
            stack.Children.Add(IncText(sub, 11.5, null, "IncTextTertiaryBrush"));
        var card = new Border { CornerRadius = new CornerRadius(12), Padding = new Thickness(12, 8, 12, 8), Child = stack };
        card.SetResourceReference(Border.BackgroundProperty, "IncCardBrush");
        return card;
    }

    /// <summary>A one-line text field with a placeholder; typing reports the text, Enter submits.</summary>
    private static (Border Field, TextBox Box) IncField(string placeholder, int maxLength, double height,
        Action<string> changed, Action enter, string? text, TextBlock? counter = null)
    {
        var box = new TextBox
        {
            MaxLength = maxLength,
            Text = text ?? string.Empty,
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent,
            VerticalContentAlignment = VerticalAlignment.Center,
            FontSize = 13,
        };
        Paint(box, Control.ForegroundProperty, PrimaryText());
        var hint = IncText(placeholder, 13, null, "IncTextTertiaryBrush", true);
        hint.IsHitTestVisible = false;
        hint.Margin = new Thickness(3, 0, 0, 0);
        hint.Visibility = Visible(box.Text.Length == 0);
        box.TextChanged += (_, _) =>
        {
            hint.Visibility = Visible(box.Text.Length == 0);
            if (counter is not null) counter.Text = $"{box.Text.Length}/{maxLength}";
            changed(box.Text);
        };
        box.KeyDown += (_, e) =>
        {
            if (e.Key != System.Windows.Input.Key.Enter) return;
            e.Handled = true;
            enter();
        };
        var grid = new Grid();
        grid.Children.Add(hint);
        grid.Children.Add(box);
        var field = new Border { Height = height, CornerRadius = new CornerRadius(height / 2), Padding = new Thickness(12, 0, 12, 0), Child = grid };
        field.SetResourceReference(Border.BackgroundProperty, "IncCardBrush");
        return (field, box);
    }

    /// <summary>A room code set large, letter-spaced, on a tray.</summary>
    private static Border IncCodeBox(string code, double size, object fill)
    {
        var text = IncText(string.Join(" ", code.ToCharArray()), size, FontWeights.Bold, PrimaryText());
        text.HorizontalAlignment = HorizontalAlignment.Center;
        var box = new Border { CornerRadius = new CornerRadius(14), Padding = new Thickness(16, 8, 16, 8), Child = text };
        Paint(box, Border.BackgroundProperty, fill);
        return box;
    }

    /// <summary>A room's join link, trimmed to one line, on a tray.</summary>
    private string RoomLink(string code) =>
        _shareOrigin is { } origin ? new Uri(origin, "/room/" + code).ToString() : "/room/" + code;

    private Border IncLinkBox(string code, object fill, double size)
    {
        var text = IncText(RoomLink(code), size, null, PrimaryText(), true);
        var box = new Border { CornerRadius = new CornerRadius(10), Padding = new Thickness(10, 6, 10, 6), Child = text };
        Paint(box, Border.BackgroundProperty, fill);
        return box;
    }

    /// <summary>Title and line for a failed incense call: offline, refused by the server, or unknown.</summary>
    private static (string Title, string Sub) IncFailure(Exception error) => error switch
    {
        HttpRequestException or TaskCanceledException => (Strings.Incense_ErrOff, Strings.Incense_ErrOffSub),
        _ => (Strings.Incense_ErrBad, Strings.Incense_ErrBadSub),
    };

    /// <summary>A rounded card filled with a theme brush, around an optional child.</summary>
    private static Border IncFilled(double radius, UIElement? child, object fill)
    {
        var card = new Border { CornerRadius = new CornerRadius(radius), Child = child };
        Paint(card, Border.BackgroundProperty, fill);
        return card;
    }

    private static ScrollViewer IncScroll(Panel content, Style? style)
    {
        var scroll = new ScrollViewer
        {
            Content = content,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
        };
        if (style is not null) scroll.Style = style;
        return scroll;
    }
}
