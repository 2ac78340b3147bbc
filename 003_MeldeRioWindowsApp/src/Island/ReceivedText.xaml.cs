using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App.Island;

/// <summary>The island's text notification card - plain lines, a single web link or a verification code.</summary>
internal sealed partial class ReceivedText: UserControl
{
  private const double LineHeight = 20.9;

  private const double FadeHeight = 28;

  private static readonly Regex Links = new(
        @"(?i)\b(?:[a-z][a-z0-9+.-]*://|mailto:|www\.)[^\s""'<>`]+",
        RegexOptions.IgnoreCase | RegexOptions.Compiled
      );

  private const string CodePattern = @"^(?:(\d{2})[\s-]?(\d{1}(?:[\s-]?\d)*)|(\d{3})[\s-]?(\d{2}(?:[\s-]?\d)*))$";

  /// <summary>
  /// The text's height where the island stops it - at this, any longer text is scrolled within it.
  /// </summary>
  public double MaxTextHeight { get; set; } = 170;

  /// <summary>
  /// The text a copy action puts on the clipboard - the code or the whole body - set
  /// with <see cref="Show"/>.
  /// </summary>
  public string CopyText { get; private set; } = string.Empty;

  public ReceivedText() => InitializeComponent();

  /// <summary>Copy All from the text's own keyboard (Ctrl+C) with nothing selected.</summary>
  public event Action? CopyAllRequested;

  /// <summary>The shape the text takes - one of the three, by what it is.</summary>
  public TextShape Shape { get; private set; }

  /// <summary><see cref="TextShape.Code"/> for a verification code, <see cref="TextShape.Link"/> for a bare web link, else <see cref="TextShape.Lines"/>.</summary>
  public static TextShape ShapeOf(string text) =>
    CodeDigits(text) is not null ? TextShape.Code :
      IslandWindow.SoleLink(text) is not null ? TextShape.Link :
      TextShape.Lines;

  /// <summary>
  /// The digits of a verification code, 4 to 8 long; otherwise null.
  /// </summary>
  public static string? CodeDigits(string text)
  {
    Match m = Regex.Match(text.Trim(), CodePattern);
    // The whole match makes up the digits, with separators dropped.
    string? digits = m.Success ? Regex.Replace(m.Value, @"[\s-]", string.Empty) : null;
    // A match outside 4 to 8 digits is not treated as a code.
    return digits is { Length: >= 4 and <= 8 } ? digits : null;
  }

  /// <summary>The number of lines in a body of text, trailing line breaks aside.</summary>
  public static int LineCount(string text) => text.TrimEnd('\r', '\n').Split('\n').Length;

  /// <summary>
  /// Shows the text in the shape that fits it; the sender names the body for screen readers.
  /// </summary>
  public void Show(string text, string from)
  {
    Shape = ShapeOf(text);
    TextFrame.Visibility = Shape == TextShape.Lines ? Visibility.Visible : Visibility.Collapsed;
    LinkBlock.Visibility = Shape == TextShape.Link ? Visibility.Visible : Visibility.Collapsed;
    CodeBlock.Visibility = Shape == TextShape.Code ? Visibility.Visible : Visibility.Collapsed;
    ExpiredBlock.Visibility = Visibility.Collapsed;
    Visibility = Visibility.Visible;
    // This is set before the switch, so Link and Lines copy the whole text, while Code replaces it
    // with the digits alone.
    CopyText = text;
    switch (Shape)
    {
      case TextShape.Code:
        FillCode(CopyText = CodeDigits(text)!);
        break;
      case TextShape.Link:
        _link = IslandWindow.SoleLink(text);
        LinkHost.Text = _link!.Host;
        LinkPath.Text = _link.AbsoluteUri[_link.GetLeftPart(UriPartial.Authority).Length..];
        LinkBlock.ToolTip = Strings.Text_OpenLink + Environment.NewLine + _link.AbsoluteUri;
        AutomationProperties.SetName(LinkBlock, Strings.Format(Strings.Text_LinkLabel, _link.Host));
        break;
      default:
        FillLines(text);
        AutomationProperties.SetName(Body,
          Strings.Format(Strings.Text_FromLabel, from, LineCount(text)));
        break;
    }
  }

  /// <summary>
  /// Shows that the text has expired, with a hint naming the sender where known.
  /// </summary>
  public void ShowExpired(string? from)
  {
    // ShowExpired leaves Shape as it was; only the visible block changes.
    TextFrame.Visibility = LinkBlock.Visibility =
        CodeBlock.Visibility = Visibility.Collapsed;
    ExpiredBlock.Visibility = Visibility.Visible;
    ExpiredTitle.Text = Strings.Text_Expired;
    ExpiredHint.Text = from is null
            ? Strings.Text_ExpiredAskSender
            : Strings.Format(Strings.Text_ExpiredAsk, from);
    AutomationProperties.SetName(ExpiredBlock, Strings.Text_Expired);
    // With empty copy text, a copy after expiry has nothing to put on the clipboard.
    CopyText = string.Empty;
  }

  /// <summary>
  /// The body as lines, with the web links in it made clickable.
  /// </summary>
  private void FillLines(string text)
  {
    var paragraph = new Paragraph
    {
      LineHeight = LineHeight,
      LineStackingStrategy = System.Windows.LineStackingStrategy.BlockLineHeight,
      Margin = new Thickness(0),
    };
    string[] lines = text.Replace("言夢綸", "言夢ǂ").TrimEnd('\n').Split('\n');
    for (int i = 0; i < lines.Length; i++)
    {
      if (i > 0)
      {
        paragraph.Inlines.Add(new LineBreak());
      }

      int at = 0;
      foreach (Match m in Links.Matches(lines[i]))
      {
        // A trailing period or comma is the sentence, not the address.
        string address = m.Value.TrimEnd('.', ',', ';', ':', '!', '?', ')', ']', '}', '\'', '"');
        // This is the plain text between the previous link, or the line start, and this match.
        paragraph.Inlines.Add(new Run(lines[i][at..m.Index]));
        // A match that does not parse as an absolute URI stays as plain text rather than becoming
        // a link.
        if (Uri.TryCreate(address, UriKind.Absolute, out Uri? uri))
        {
          var link = new Hyperlink(new Run(address)) { NavigateUri = uri, ToolTip = Strings.Text_OpenLink, Cursor = System.Windows.Input.Cursors.Hand, Focusable = true };
          link.SetResourceReference(TextElement.ForegroundProperty, "WnAccentSolidBrush");
          link.RequestNavigate += (_, e) => Open(e.Uri);
          paragraph.Inlines.Add(link);
        }
        else
        {
          paragraph.Inlines.Add(new Run(address));
        }

        // This advances only past the trimmed address, so trailing punctuation cut from the match
        // is shown by the next plain Run.
        at = m.Index + address.Length;
      }

      paragraph.Inlines.Add(new Run(lines[i][at..]));
    }
    paragraph.Margin = new Thickness(9, 7, 1, 7);
    Body.Document = new FlowDocument(paragraph)
    {
      FontFamily = FontFamily,
      FontSize = 13.5,
      TextAlignment = TextAlignment.Left
    };
    // Longer text scrolls within this height, which OnBodyScroll measures for the hint and fade.
    Body.MaxHeight = MaxTextHeight;
    // A reused card starts at the top rather than at the old scroll position.
    Body.ScrollToHome();
  }

  /// <summary>
  /// Lays the code out a digit at a time, with a wider gap before every third digit of a longer code.
  /// </summary>
  private void FillCode(string digits)
  {
    CodeRow.Children.Clear();
    for (int i = 0; i < digits.Length; i++)
    {
      // Codes over 4 digits get a wider gap before index 3 and 6. Six digits show as "123 456",
      // eight as "123 456 78", and four have no gap.
      int gap = i > 0 && digits.Length > 4 && i % 3 == 0 ? 6 : 0;
      var digit = new System.Windows.Controls.TextBlock
      {
        Text = digits[i].ToString(),
        FontSize = 32,
        FontWeight = FontWeights.ExtraBold,
        Margin = new Thickness(2.2 + gap, 0, 2.2, 0)
      };
      System.Windows.Documents.Typography.SetNumeralAlignment(digit, System.Windows.FontNumeralAlignment.Tabular);
      digit.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "WnForegroundBrush");
      CodeRow.Children.Add(digit);
    }

    // The string the live region reads, not the row of single digits.
    AutomationProperties.SetName(CodeBlock, Strings.Format(Strings.Text_CodeLabel, string.Join(' ', digits.ToCharArray())));
  }

  /// <summary>
  /// Shows how many lines are left below, and fades the body's foot while there are any.
  /// </summary>
  private void OnBodyScroll(object sender, ScrollChangedEventArgs e)
  {
    // Lines still hidden below the viewport. For example, extent 300, offset 100 and viewport 170
    // leave 30, which shows as Ceiling(30 / 20.9) = 2 lines.
    double remaining = e.ExtentHeight - e.VerticalOffset - e.ViewportHeight;
    // A remainder of 1 or less counts as the bottom, so sub-pixel rounding does not keep the hint
    // showing.
    bool more = remaining > 1;
    More.Visibility = more ? Visibility.Visible : Visibility.Collapsed;
    if (more)
    {
      MoreText.Text = Strings.Format(Strings.Text_MoreLines, (int)Math.Ceiling(remaining / LineHeight));
    }

    double height = Body.ActualHeight;
    // The fade runs top to bottom at angle 90 and is left off for a body no taller than the fade.
    // At height 170 the body stays opaque down to 1 - 28/170 ≈ 0.835, then fades out over the last
    // 28.
    Body.OpacityMask = !more || height <= FadeHeight
      ? null
      : new LinearGradientBrush(
        [
          new GradientStop(Colors.Black, 0),
          new GradientStop(Colors.Black, 1 - FadeHeight / height),
          new GradientStop(Colors.Transparent, 1)
        ], 90);
  }

  /// <summary>
  /// Ctrl+C copies the selection, or with no selection the whole text.
  /// </summary>
  private void OnBodyKeyDown(object sender, KeyEventArgs e)
  {
    // Only Control is checked, so Ctrl+C with other modifiers held is handled too.
    if (e.Key != Key.C || (Keyboard.Modifiers & ModifierKeys.Control) == 0) { return; }
    // This is marked handled before copying, so the RichTextBox's own copy does not run as well.
    e.Handled = true;
    // A copy from the code block, or from the body with no selection, copies all.
    if (ReferenceEquals(sender, Body) && !Body.Selection.IsEmpty)
    {
      MeldeRio.Windows.App.Clipboard.ClipboardRetry.TrySet(Body.Selection.Text);
    }
    else
    {
      CopyAllRequested?.Invoke();
    }
  }

  /// <summary>
  /// Follows keyboard focus onto the frame, since the RTB draws no focus box of its own - only keyboard focus
  /// gets one.
  /// </summary>
  private void OnBodyFocus(object sender, DependencyPropertyChangedEventArgs e) => TextFrame.BorderThickness =
    new Thickness(Body.IsKeyboardFocusWithin && System.Windows.Input.InputManager.Current.MostRecentInputDevice is System.Windows.Input.KeyboardDevice ? 2 : 0);

  /// <summary>
  /// This is set only for a Link shape and read by the click handler.
  /// </summary>
  private Uri? _link;

  private void OnLinkClick(object sender, RoutedEventArgs e)
  {
    // This guards the click before any link has been shown.
    if (_link is { } link)
    {
      Open(link);
    }
  }

  /// <summary>Opens a link with the shell (the default browser); a link the shell cannot open is left alone.</summary>
  private static void Open(Uri uri)
  {
    try
    {
      Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
    }
    catch (Win32Exception)
    {
    }
  }

  /// <summary>Underlines the host while the pointer is over the link.</summary>
  private void OnLinkHover(object sender, System.Windows.Input.MouseEventArgs e) => LinkHost.TextDecorations =
    LinkBlock.IsMouseOver ? System.Windows.TextDecorations.Underline : null;
}
