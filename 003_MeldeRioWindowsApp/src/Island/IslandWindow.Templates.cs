using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Path = System.Windows.Shapes.Path;

namespace MeldeRio.Windows.App.Island;

/// <summary>The item templates of the island's lists, with the row handlers that only a template can
/// reach: each row and button carries its item in <c>Tag</c>.</summary>
internal sealed partial class IslandWindow
{
    /// <summary>Keys and part names of the comments column.</summary>
    private static class CommentKeys
    {
        /// <summary>The row-key prefix of a comment; a pending one carries its nonce after it.</summary>
        public const string Comment = "comment:";

        /// <summary>The name of a comment row's bubble in its item template.</summary>
        public const string CommentBox = "CommentBox";

        /// <summary>Nonces are plain 32-digit GUIDs.</summary>
        public const string CommentNonceFormat = "N";
    }

    private void BuildTemplates()
    {
        SessionList.ItemTemplate = SessionTemplate();
        ClipList.ItemTemplate = ClipTemplate();
        NoteList.ItemTemplate = NoteTemplate();
        LanPeerList.ItemTemplate = LanPeerTemplate();
        BmGrid.ItemTemplate = BmCardTemplate();
        BmGrid.ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
        BookmarkTargets.ItemTemplate = BmTargetTemplate();
        BookmarkTargets.ItemsPanel = new ItemsPanelTemplate(Factory<StackPanel>(f => f.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal)));
        CommentsList.Template = ScrollingList(pelbera.byw.anM());
        CommentsList.ItemTemplate = CommentTemplate();
        CommentsList.ItemContainerStyle = PlainItem();
        PhotoOpenersList.Template = ScrollingList("OpenersScroller");
        PhotoOpenersList.ItemTemplate = OpenerTemplate();
        PhotoOpenersList.ItemContainerStyle = PlainItem();
    }

    private static FrameworkElementFactory Factory<T>(Action<FrameworkElementFactory>? set = null)
    {
        var factory = new FrameworkElementFactory(typeof(T));
        set?.Invoke(factory);
        return factory;
    }

    private static FrameworkElementFactory BoundText(string path, double size, FontWeight? weight = null, string? brushKey = null)
    {
        var text = Factory<TextBlock>(f =>
        {
            f.SetBinding(TextBlock.TextProperty, new Binding(path));
            f.SetValue(TextBlock.FontSizeProperty, size);
            f.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);
            f.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            if (weight is { } w) f.SetValue(TextBlock.FontWeightProperty, w);
            f.SetResourceReference(TextBlock.ForegroundProperty, brushKey ?? "IslandTextBrush");
        });
        return text;
    }

    /// <summary>A button carrying its item in Tag, with a text or a bound glyph.</summary>
    private static FrameworkElementFactory RowButton(RoutedEventHandler click, string? contentPath = null, string? tipPath = null, string? name = null)
    {
        return Factory<Button>(f =>
        {
            if (name is not null) f.Name = name;
            f.SetBinding(FrameworkElement.TagProperty, new Binding());
            if (contentPath is not null) f.SetBinding(ContentControl.ContentProperty, new Binding(contentPath));
            if (tipPath is not null) f.SetBinding(FrameworkElement.ToolTipProperty, new Binding(tipPath));
            f.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 0, 0, 0));
            f.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            f.SetResourceReference(FrameworkElement.StyleProperty, "IslandRowHoverBtn");
            f.AddHandler(ButtonBase.ClickEvent, click);
        });
    }

    private static FrameworkElementFactory Docked(FrameworkElementFactory child, Dock dock)
    {
        child.SetValue(DockPanel.DockProperty, dock);
        return child;
    }

    private static DataTemplate Template(FrameworkElementFactory root) => new() { VisualTree = root };

    private static ControlTemplate ScrollingList(string scrollerName)
    {
        var scroller = Factory<ScrollViewer>(f =>
        {
            f.Name = scrollerName;
            f.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            f.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
            f.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
        });
        return new ControlTemplate(typeof(ListBox)) { VisualTree = scroller };
    }

    /// <summary>List items without selection chrome; the comment bubble is named for the fade of a removed one.</summary>
    private static Style PlainItem()
    {
        var presenter = Factory<Border>(f =>
        {
            f.Name = CommentKeys.CommentBox;
            f.SetValue(Border.BackgroundProperty, Brushes.Transparent);
            f.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
        });
        var style = new Style(typeof(ListBoxItem));
        style.Setters.Add(new Setter(Control.TemplateProperty, new ControlTemplate(typeof(ListBoxItem)) { VisualTree = presenter }));
        style.Setters.Add(new Setter(FrameworkElement.FocusVisualStyleProperty, null));
        return style;
    }

    private DataTemplate SessionTemplate()
    {
        var pill = Factory<Border>(f =>
        {
            f.SetBinding(Border.BackgroundProperty, new Binding(nameof(SessionRow.PillBrush)));
            f.SetValue(Border.CornerRadiusProperty, new CornerRadius(8));
            f.SetValue(Border.PaddingProperty, new Thickness(8, 1, 8, 1));
            f.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            var state = BoundText(nameof(SessionRow.State), 11, FontWeights.SemiBold);
            state.SetBinding(TextBlock.ForegroundProperty, new Binding(nameof(SessionRow.PillInk)));
            f.AppendChild(state);
        });
        var row = Factory<DockPanel>(f =>
        {
            f.SetBinding(FrameworkElement.ToolTipProperty, new Binding(nameof(SessionRow.Agent)));
            f.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 2, 0, 2));
            f.SetValue(Panel.BackgroundProperty, Brushes.Transparent);
            f.SetValue(FrameworkElement.CursorProperty, Cursors.Hand);
            f.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnSessionRowClick));
            f.AppendChild(Docked(RowButton(OnSessionDismiss, null, nameof(SessionRow.DismissTip)), Dock.Right));
            f.AppendChild(Docked(pill, Dock.Right));
            f.AppendChild(Docked(BoundText(nameof(SessionRow.Host), 11, null, "IncTextTertiaryBrush"), Dock.Right));
            f.AppendChild(BoundText(nameof(SessionRow.Title), 12.5, FontWeights.SemiBold));
        });
        return Template(row);
    }

    private DataTemplate ClipTemplate()
    {
        var icon = Factory<Path>(f =>
        {
            f.SetBinding(Path.DataProperty, new Binding(nameof(ClipRow.Glyph)));
            f.SetValue(FrameworkElement.WidthProperty, 16d);
            f.SetValue(FrameworkElement.HeightProperty, 16d);
            f.SetValue(System.Windows.Shapes.Shape.StretchProperty, Stretch.Uniform);
            f.SetResourceReference(System.Windows.Shapes.Shape.FillProperty, "IslandTextBrush");
        });
        var thumb = Factory<Image>(f =>
        {
            f.SetBinding(Image.SourceProperty, new Binding(nameof(ClipRow.Thumbnail)));
            f.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(ClipRow.ThumbnailVisibility)));
            f.SetValue(FrameworkElement.WidthProperty, 32d);
            f.SetValue(FrameworkElement.HeightProperty, 32d);
        });
        var art = Factory<Grid>(f =>
        {
            f.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 8, 0));
            f.AppendChild(icon);
            f.AppendChild(thumb);
        });
        var texts = Factory<StackPanel>(f =>
        {
            f.AppendChild(BoundText(nameof(ClipRow.Preview), 12.5));
            f.AppendChild(BoundText(nameof(ClipRow.Meta), 10.5, null, "IncTextTertiaryBrush"));
        });
        var link = RowButton(OnClipLink, nameof(ClipRow.LinkTip), nameof(ClipRow.LinkTip), "LinkRowButton");
        link.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(ClipRow.LinkVisibility)));
        var copy = RowButton(OnClipCopy, nameof(ClipRow.CopyTip), nameof(ClipRow.CopyTip));
        copy.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(ClipRow.CopyVisibility)));
        var pin = RowButton(OnClipPin, null, nameof(ClipRow.PinTip));
        var pinGlyph = Factory<Path>(f =>
        {
            f.SetBinding(Path.DataProperty, new Binding(nameof(ClipRow.PinGlyph)));
            f.SetValue(FrameworkElement.WidthProperty, 12d);
            f.SetValue(FrameworkElement.HeightProperty, 12d);
            f.SetValue(System.Windows.Shapes.Shape.StretchProperty, Stretch.Uniform);
            f.SetResourceReference(System.Windows.Shapes.Shape.FillProperty, "IslandTextBrush");
        });
        pin.AppendChild(pinGlyph);
        var delete = RowButton(OnClipDelete, nameof(ClipRow.DeleteTip), nameof(ClipRow.DeleteTip));
        var row = Factory<DockPanel>(f =>
        {
            f.SetBinding(FrameworkElement.TagProperty, new Binding());
            f.SetValue(Panel.BackgroundProperty, Brushes.Transparent);
            f.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 2, 0, 2));
            f.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnClipRowDown));
            f.AddHandler(UIElement.MouseMoveEvent, new MouseEventHandler(OnClipRowMove));
            f.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnClipRowUp));
            f.AddHandler(UIElement.MouseLeaveEvent, new MouseEventHandler(OnClipRowLeave));
            f.AppendChild(Docked(art, Dock.Left));
            f.AppendChild(Docked(delete, Dock.Right));
            f.AppendChild(Docked(pin, Dock.Right));
            f.AppendChild(Docked(copy, Dock.Right));
            f.AppendChild(Docked(link, Dock.Right));
            f.AppendChild(texts);
        });
        return Template(row);
    }

    private DataTemplate NoteTemplate()
    {
        // The locked slot (notes full) offers premium under its texts; a press on it asks for premium.
        var action = BoundText(nameof(NoteRow.Action), 11.5, FontWeights.SemiBold, ThemeKeys.IslandAccent);
        action.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(NoteRow.LockedVisibility)));
        var row = Factory<StackPanel>(f =>
        {
            f.SetBinding(FrameworkElement.TagProperty, new Binding());
            f.SetBinding(System.Windows.Automation.AutomationProperties.NameProperty, new Binding(nameof(NoteRow.AutomationName)));
            f.SetValue(Panel.BackgroundProperty, Brushes.Transparent);
            f.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 3, 0, 3));
            f.SetValue(FrameworkElement.CursorProperty, Cursors.Hand);
            f.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnNoteClick));
            f.AppendChild(BoundText(nameof(NoteRow.Title), 12.5, FontWeights.SemiBold));
            f.AppendChild(BoundText(nameof(NoteRow.Body), 11.5));
            f.AppendChild(BoundText(nameof(NoteRow.Meta), 10.5, null, "IncTextTertiaryBrush"));
            f.AppendChild(action);
        });
        return Template(row);
    }

    private DataTemplate LanPeerTemplate()
    {
        var box = Factory<CheckBox>(f =>
        {
            f.SetBinding(FrameworkElement.TagProperty, new Binding());
            f.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(LanPeerRow.Chosen)) { Mode = BindingMode.OneWay });
            f.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(LanPeerRow.BoxVisibility)));
            f.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            f.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnLanPeerClick));
        });
        var texts = Factory<StackPanel>(f =>
        {
            f.SetValue(FrameworkElement.MarginProperty, new Thickness(8, 0, 0, 0));
            f.AppendChild(BoundText(nameof(LanPeerRow.Name), 12.5, FontWeights.SemiBold));
            f.AppendChild(BoundText(nameof(LanPeerRow.Detail), 10.5, null, "IncTextTertiaryBrush"));
        });
        var row = Factory<DockPanel>(f =>
        {
            f.SetBinding(FrameworkElement.TagProperty, new Binding());
            f.SetValue(Panel.BackgroundProperty, Brushes.Transparent);
            f.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 3, 0, 3));
            f.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnLanPeerRowClick));
            f.AppendChild(Docked(box, Dock.Left));
            f.AppendChild(Docked(BoundText(nameof(LanPeerRow.Status), 11, null, "IncTextTertiaryBrush"), Dock.Right));
            f.AppendChild(texts);
        });
        return Template(row);
    }

    private DataTemplate BmCardTemplate()
    {
        var preview = Factory<Image>(f =>
        {
            f.SetBinding(Image.SourceProperty, new Binding(nameof(BmCard.Preview)));
            f.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(BmCard.PreviewVisibility)));
            f.SetValue(Image.StretchProperty, Stretch.UniformToFill);
        });
        var tile = Factory<Border>(f =>
        {
            f.SetBinding(Border.BackgroundProperty, new Binding(nameof(BmCard.TileBg)));
            f.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(BmCard.TileVisibility)));
            f.SetValue(Border.CornerRadiusProperty, new CornerRadius(8));
            var ext = BoundText(nameof(BmCard.Ext), 13, FontWeights.Bold);
            ext.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            f.AppendChild(ext);
        });
        var art = Factory<Grid>(f =>
        {
            f.SetValue(FrameworkElement.HeightProperty, 70d);
            f.AppendChild(tile);
            f.AppendChild(preview);
        });
        var copy = RowButton(OnBmCopy, nameof(BmCard.CopyTip), nameof(BmCard.CopyTip));
        copy.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(BmCard.CopyVisibility)));
        var remove = RowButton(OnBmRemove, nameof(BmCard.RemoveTip), nameof(BmCard.RemoveTip));
        var actions = Factory<StackPanel>(f =>
        {
            f.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            f.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(BmCard.ItemVisibility)));
            f.AppendChild(copy);
            f.AppendChild(remove);
        });
        var body = Factory<StackPanel>(f =>
        {
            f.AppendChild(art);
            f.AppendChild(BoundText(nameof(BmCard.Name), 12, FontWeights.SemiBold));
            f.AppendChild(BoundText(nameof(BmCard.Meta), 10.5, null, "IncTextTertiaryBrush"));
            f.AppendChild(actions);
        });
        var card = Factory<Border>(f =>
        {
            f.SetBinding(FrameworkElement.TagProperty, new Binding());
            f.SetBinding(FrameworkElement.ToolTipProperty, new Binding(nameof(BmCard.Tip)));
            f.SetBinding(UIElement.OpacityProperty, new Binding(nameof(BmCard.CardOpacity)));
            f.SetValue(FrameworkElement.WidthProperty, 112d);
            f.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 8, 8));
            f.SetValue(Border.PaddingProperty, new Thickness(6));
            f.SetValue(Border.CornerRadiusProperty, new CornerRadius(12));
            f.SetValue(UIElement.FocusableProperty, true);
            f.SetResourceReference(Border.BackgroundProperty, "IncCardBrush");
            f.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnBmCardDown));
            f.AddHandler(UIElement.MouseMoveEvent, new MouseEventHandler(OnBmCardMove));
            f.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnBmCardUp));
            f.AddHandler(UIElement.MouseLeaveEvent, new MouseEventHandler(OnBmCardLeave));
            f.AddHandler(UIElement.KeyDownEvent, new KeyEventHandler(OnBmCardKey));
            f.AddHandler(UIElement.MouseRightButtonUpEvent, new MouseButtonEventHandler(OnBmCardMenu));
            f.AppendChild(body);
        });
        return Template(card);
    }

    private static DataTemplate BmTargetTemplate()
    {
        var glyph = Factory<Path>(f =>
        {
            f.SetBinding(Path.DataProperty, new Binding(nameof(BmTarget.Glyph)));
            f.SetBinding(System.Windows.Shapes.Shape.FillProperty, new Binding(nameof(BmTarget.Color)));
            f.SetValue(FrameworkElement.WidthProperty, 18d);
            f.SetValue(FrameworkElement.HeightProperty, 18d);
            f.SetValue(System.Windows.Shapes.Shape.StretchProperty, Stretch.Uniform);
        });
        var body = Factory<StackPanel>(f =>
        {
            f.AppendChild(glyph);
            f.AppendChild(BoundText(nameof(BmTarget.Name), 12, FontWeights.SemiBold));
            f.AppendChild(BoundText(nameof(BmTarget.Count), 10.5, null, "IncTextTertiaryBrush"));
        });
        var card = Factory<Border>(f =>
        {
            f.SetBinding(FrameworkElement.TagProperty, new Binding());
            f.SetBinding(FrameworkElement.WidthProperty, new Binding(nameof(BmTarget.Width)));
            f.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 8, 0));
            f.SetValue(Border.PaddingProperty, new Thickness(8));
            f.SetValue(Border.CornerRadiusProperty, new CornerRadius(12));
            f.SetResourceReference(Border.BackgroundProperty, "IncCardBrush");
            f.AppendChild(body);
        });
        return Template(card);
    }

    private DataTemplate CommentTemplate()
    {
        var failed = Factory<StackPanel>(f =>
        {
            f.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            f.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(CommentRow.FailedShown)));
            f.AppendChild(BoundText(nameof(CommentRow.FailedText), 10.5, null, "AmberInk"));
            f.AppendChild(RowButton(OnCommentRetry, nameof(CommentRow.RetryText)));
            f.AppendChild(RowButton(OnCommentDiscard, nameof(CommentRow.DiscardText)));
        });
        var delete = RowButton(OnCommentDelete, nameof(CommentRow.DeleteLabel), nameof(CommentRow.DeleteTip));
        delete.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(CommentRow.DeleteShown)));
        var head = Factory<DockPanel>(f =>
        {
            f.AppendChild(Docked(delete, Dock.Right));
            f.AppendChild(Docked(BoundText(nameof(CommentRow.When), 10.5, null, "IncTextTertiaryBrush"), Dock.Right));
            f.AppendChild(BoundText(nameof(CommentRow.Name), 11.5, FontWeights.SemiBold));
        });
        var text = BoundText(nameof(CommentRow.Text), 12.5);
        text.SetBinding(TextBlock.FontSizeProperty, new Binding(nameof(CommentRow.TextSize)));
        text.SetBinding(TextBlock.LineHeightProperty, new Binding(nameof(CommentRow.TextLine)));
        text.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
        var row = Factory<StackPanel>(f =>
        {
            f.SetBinding(FrameworkElement.TagProperty, new Binding());
            f.SetBinding(UIElement.OpacityProperty, new Binding(nameof(CommentRow.Opacity)));
            f.SetBinding(System.Windows.Automation.AutomationProperties.NameProperty, new Binding(nameof(CommentRow.Spoken)));
            f.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 4, 0, 4));
            f.AppendChild(head);
            f.AppendChild(text);
            f.AppendChild(failed);
        });
        return Template(row);
    }

    private static DataTemplate OpenerTemplate()
    {
        var row = Factory<DockPanel>(f =>
        {
            f.SetBinding(System.Windows.Automation.AutomationProperties.NameProperty, new Binding(nameof(OpenerRow.Spoken)));
            f.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 3, 0, 3));
            f.AppendChild(Docked(BoundText(nameof(OpenerRow.When), 10.5, null, "IncTextTertiaryBrush"), Dock.Right));
            f.AppendChild(BoundText(nameof(OpenerRow.Name), 12.5, FontWeights.SemiBold));
        });
        return Template(row);
    }
}
