/*
 * Fills a recording setup form from the RecordingAudio and RecordingSetupUi pair passed to Show,
 * and redraws the whole form through Fill whenever that state changes. User actions flow back
 * through the handlers into the setup or audio objects. The _filling flag keeps programmatic
 * IsChecked writes made during Fill from echoing back as user choices. The device buttons open an
 * inline device list tracked by _list; each open, close or pick calls Fill and then raises
 * HeightChanged so the host can read ExtraHeight. A 50 ms render-priority timer polls peak levels
 * to animate two bar meters built in the constructor, and Clear stops the timer and drops both
 * references.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;
using System.Windows.Threading;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Recording;
using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App.Island
{
    /// <summary>
    /// Панель настройки записи: область, подсветка курсора, микрофон и системный звук.
    /// </summary>
    internal sealed partial class RecordSetupPanel : UserControl
    {
        internal const string MicOnGlyph = "M12 3a3 3 0 0 0-3 3v6a3 3 0 0 0 6 0V6a3 3 0 0 0-3-3zM5 11a7 7 0 0 0 14 0M12 18v3";
        /// <summary>
        /// Same path data as MicOnGlyph plus one extra diagonal stroke drawn across the icon.
        /// </summary>
        internal const string MicOffGlyph = "M12 3a3 3 0 0 0-3 3v6a3 3 0 0 0 6 0V6a3 3 0 0 0-3-3zM5 11a7 7 0 0 0 14 0M12 18v3M3 3l18 18";

        internal const string SystemOnGlyph = "M11 5L6 9H3v6h3l5 4zM15.5 8.5a5 5 0 0 1 0 7M18.5 5.5a9 9 0 0 1 0 13";
        internal const string SystemOffGlyph = "M11 5L6 9H3v6h3l5 4zM22 9l-6 6M16 9l6 6";

        /// <summary>
        /// Resting pixel heights of the meter bars. BuildMeter creates one bar per entry, and
        /// DrawMeter indexes this array by child position, so the array length and the bar count
        /// must stay equal.
        /// </summary>
        private static readonly double[] BarHeights = [5, 9, 13, 8, 11, 6, 12, 7, 10, 4, 9, 6];

        /// <summary>
        /// Frozen brushes are immutable, so these static instances can be shared by every panel.
        /// </summary>
        private static readonly Brush MeterGreen = Frozen(Color.FromRgb(48, 209, 88));
        private static readonly Brush OpenRing = Frozen(Color.FromRgb(127, 166, 245));
        private readonly DispatcherTimer _meterTimer;
        /// <summary>
        /// True only while Fill writes control state; the Checked/Unchecked handlers ignore any
        /// events raised in that window.
        /// </summary>
        private bool _filling;
        private RecordingAudio? _audio;
        private RecordingSetupUi? _setup;

        /// <summary>
        /// null - список закрыт, true - микрофоны, false - динамики.
        /// </summary>
        private bool? _list;

        /// <summary>
        /// Шкала следует за громкостью: вверх сразу, вниз - медленно.
        /// </summary>
        private double _micLevel, _systemLevel;
        /// <summary>
        /// Time origin for the ripple phase in DrawMeter; only differences from it are used.
        /// </summary>
        private readonly DateTime _meterStart = DateTime.UtcNow;

        public RecordSetupPanel()
        {
            InitializeComponent();
            BuildMeter(MicMeter);
            BuildMeter(SysMeter);
            _meterTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(50), DispatcherPriority.Render, (_, _) => UpdateMeters(), Dispatcher);
            // The DispatcherTimer constructor that takes a callback starts the timer at once, so
            // it is stopped here until Show supplies audio.
            _meterTimer.Stop();
        }

        /// <summary>
        /// Открытый список устройств добавляет высоту на каждый ряд.
        /// </summary>
        public event Action? HeightChanged;
        /// <summary>
        /// Returns 46 plus 36 per device row while a list is open, for example 46 + 3 × 36 = 154
        /// for three microphones. Returns 0 when the list is closed or no audio is set.
        /// </summary>
        public double ExtraHeight => _list is bool mic && _audio is { } audio ? 46 + 36 * Options(audio, mic).Count : 0;
        /// <summary>
        /// Calling Show again refreshes the form with the new objects but does not restart a timer
        /// that is already running.
        /// </summary>
        public void Show(RecordingAudio audio, RecordingSetupUi setup)
        {
            _audio = audio;
            _setup = setup;
            Fill();
            if (!_meterTimer.IsEnabled)
            {
                _meterTimer.Start();
            }
        }

        /// <summary>
        /// Resetting _list means the next Show opens with the device list closed; the smoothed
        /// meter levels are left as they are.
        /// </summary>
        public void Clear()
        {
            _meterTimer.Stop();
            _audio = null;
            _setup = null;
            _list = null;
        }

        /// <summary>
        /// Does nothing after Clear, because _setup is null by then.
        /// </summary>
        public void Start() => _setup?.Start();
        private static Brush Frozen(Color color)
        {
            SolidColorBrush brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Copies the current microphone or speaker collection; ExtraHeight, FillList and the row
        /// loop all count and enumerate this same selection.
        /// </summary>
        private static List<AudioDevice> Options(RecordingAudio audio, bool mic) => (mic ? audio.Mics : audio.Speakers).ToList();
        /// <summary>
        /// Child 0 of each meter is the bar row and child 1 is the hint text; FillTile and
        /// DrawMeter cast the children by these positions. The (0.5, 1) transform origin makes the
        /// bars scale up from their bottom edge, and they start at quarter height.
        /// </summary>
        private void BuildMeter(StackPanel meter)
        {
            StackPanel bars = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Bottom };
            foreach (double height in BarHeights)
            {
                bars.Children.Add(new Border
                {
                    Width = 3,
                    Height = height,
                    Margin = new Thickness(0, 0, 2, 0),
                    CornerRadius = new CornerRadius(2),
                    VerticalAlignment = VerticalAlignment.Bottom,
                    RenderTransformOrigin = new Point(0.5, 1),
                    RenderTransform = new ScaleTransform(1, 0.25),
                });
            }

            meter.Children.Add(bars);
            TextBlock hint = new TextBlock { Margin = new Thickness(6, 0, 0, 0), FontSize = 11, VerticalAlignment = VerticalAlignment.Center };
            hint.SetResourceReference(TextBlock.ForegroundProperty, Modal.Inactive);
            meter.Children.Add(hint);
        }

        private void Fill()
        {
            RecordingAudio? audio = _audio;
            RecordingSetupUi? ui = _setup;
            if (audio is null || ui is null)
            {
                return;
            }

            // Must be set before any IsChecked assignment, because those raise Checked/Unchecked
            // and would otherwise call PickArea, SetMic, SetSystem or SetHighlightCursor with
            // values that came from the model itself.
            _filling = true;
            TitleText.Text = Strings.RecSetup_Title;
            AreaScreen.Content = Strings.Rec_Area_Screen;
            AreaRegion.Content = Strings.Rec_Area_Region;
            AutomationProperties.SetName(AreaGroup, Strings.Rec_Area);
            AreaScreen.IsChecked = ui.Area == RecordingArea.Screen;
            AreaRegion.IsChecked = ui.Area == RecordingArea.Region;
            CancelButton.Content = Strings.RecSetup_Cancel;
            StartText.Text = Strings.RecSetup_Start;
            AutomationProperties.SetName(StartButton, Strings.RecSetup_Start);
            HighlightTitle.Text = Strings.Rec_HighlightCursor;
            HighlightSwitch.IsChecked = ui.HighlightCursor;
            // Cursor highlighting can only be toggled when the cursor is included in the
            // recording.
            HighlightSwitch.IsEnabled = ui.IncludeCursor;
            HighlightSwitch.ToolTip = Strings.Rec_HighlightCursorHint;
            AutomationProperties.SetName(HighlightSwitch, Strings.Rec_HighlightCursor);
            bool micOk = audio.MicState == MicState.Ok;
            MicTitle.Text = Strings.RecSetup_Mic;
            FillTile(MicTile, MicIco, MicGlyph, MicSwitch, MicDevice, MicMeter, audio.MicOn, audio.MicOn ? MicOnGlyph : MicOffGlyph, _list is true);
            // The microphone switch stays disabled and the mic body collapses for every state
            // other than MicState.Ok; FillMessage then explains why.
            MicSwitch.IsEnabled = micOk;
            AutomationProperties.SetName(MicSwitch, Strings.RecSetup_MicSwitch);
            MicBody.Visibility = micOk ? Visibility.Visible : Visibility.Collapsed;
            MicDevice.Content = audio.Mic?.Name ?? string.Empty;
            AutomationProperties.SetName(MicDevice, Strings.Format(Strings.RecSetup_MicSource, audio.Mic?.Name ?? string.Empty));
            FillMessage(audio.MicState);
            SysTitle.Text = Strings.RecSetup_System;
            FillTile(SysTile, SysIco, SysGlyph, SysSwitch, SysDevice, SysMeter, audio.SystemOn, audio.SystemOn ? SystemOnGlyph : SystemOffGlyph, _list is false);
            AutomationProperties.SetName(SysSwitch, Strings.RecSetup_SystemSwitch);
            // With no speaker chosen, the tile shows the all-sound text, and the same text goes
            // into the accessible name.
            string deviceName = audio.Speaker?.Name ?? Strings.RecSetup_AllSound;
            SysDevice.Content = deviceName;
            // With no speakers, the device button is disabled, so an empty speaker list cannot be
            // opened.
            SysDevice.IsEnabled = audio.Speakers.Count > 0;
            AutomationProperties.SetName(SysDevice, Strings.Format(Strings.RecSetup_SystemSource, deviceName));
            SummaryText.Text = (audio.MicOn, audio.SystemOn) switch
            {
                (true, true) => Strings.RecSetup_RecordsBoth,
                (true, false) => Strings.RecSetup_RecordsMic,
                (false, true) => Strings.RecSetup_RecordsSystem,
                _ => Strings.RecSetup_VideoOnly
            };
            // Runs last, so the list reflects the same _list value that the tiles just used for
            // their open rings.
            FillList(audio);
            _filling = false;
        }

        /// <summary>
        /// Paints one audio tile. The ring is 1.5 wide only while this tile's list is open, and the
        /// device button then carries Modal.Attention in its Tag. When off, the icon uses the Rule
        /// brush, the device button and meter dim to 0.45 opacity, and the meter hint shows the off
        /// text.
        /// </summary>
        private static void FillTile(Border tile, Border ico, Path glyph, CheckBox toggle, Button device, StackPanel meter, bool on, string glyphData, bool open)
        {
            toggle.IsChecked = on;
            tile.BorderThickness = new Thickness(open ? 1.5 : 0);
            tile.BorderBrush = OpenRing;
            device.Tag = open ? Modal.Attention : null;
            if (on)
            {
                ico.SetResourceReference(Border.BackgroundProperty, Modal.Active);
                glyph.Stroke = Brushes.White;
            }
            else
            {
                ico.SetResourceReference(Border.BackgroundProperty, Modal.Rule);
                glyph.SetResourceReference(Path.StrokeProperty, Modal.Inactive);
            }

            glyph.Data = Geometry.Parse(glyphData);
            device.Opacity = meter.Opacity = on ? 1 : 0.45;
            ((TextBlock)meter.Children[1]).Text = on ? string.Empty : Strings.RecSetup_Off;
        }

        private void FillMessage(MicState state)
        {
            // Cleared on every Fill, so repeated refreshes do not pile up messages or duplicate
            // links.
            MicMessage.Inlines.Clear();
            MicMessage.Visibility = state == MicState.Ok ? Visibility.Collapsed : Visibility.Visible;
            if (state == MicState.NoDevice)
            {
                MicMessage.Inlines.Add(Strings.RecSetup_NoMic);
                return;
            }

            if (state == MicState.Blocked)
            {
                MicMessage.Inlines.Add(Strings.RecSetup_MicBlocked + " ");
                // A fresh Hyperlink and Click handler are built on each Fill; the old ones are
                // discarded by the Clear above.
                Hyperlink link = new Hyperlink(new Run(Strings.RecSetup_OpenPrivacy)) { Style = (Style)FindResource(QuietLink.Key) };
                link.Click += (_, _) => OpenPrivacySettings();
                MicMessage.Inlines.Add(link);
            }
        }

        private void FillList(RecordingAudio audio)
        {
            ListBox.Visibility = _list is null ? Visibility.Collapsed : Visibility.Visible;
            // Rows are rebuilt from scratch on every call, so selection marks and the default tag
            // always match the current audio state.
            ListItems.Children.Clear();
            if (_list is not { } mic)
            {
                return;
            }

            ListTitle.Text = mic ? Strings.RecSetup_RecordFrom : Strings.RecSetup_RecordPlayingOn;
            AutomationProperties.SetName(ListBox, ListTitle.Text);
            // The current device is matched by ==, so exactly the row equal to audio.Mic or
            // audio.Speaker gets the selected look.
            AudioDevice? current = mic ? audio.Mic : audio.Speaker;
            foreach (AudioDevice device in Options(audio, mic))
            {
                ListItems.Children.Add(OptionRow(device, device == current, mic));
            }
        }

        private Button OptionRow(AudioDevice device, bool on, bool mic)
        {
            // The selected row's dot uses a 4.5 border on a 14 px circle, which leaves a small
            // filled ring; unselected dots get a thin 1.5 outline.
            Border dot = new Border
            {
                Width = 14,
                Height = 14,
                CornerRadius = new CornerRadius(7),
                BorderThickness = new Thickness(on ? 4.5 : 1.5),
                Margin = new Thickness(0, 0, 10, 0),
            };
            dot.SetResourceReference(Border.BorderBrushProperty, on ? Modal.Active : Modal.Inactive);
            TextBlock tag = new TextBlock
            {
                Text = device.IsDefault ? Strings.RecSetup_Default : string.Empty,
                FontSize = 11,
                Margin = new Thickness(10, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
            };
            tag.SetResourceReference(TextBlock.ForegroundProperty, Modal.Inactive);
            TextBlock caption = new TextBlock { Text = device.Name, TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Center };
            DockPanel body = new DockPanel();
            DockPanel.SetDock(dot, Dock.Left);
            DockPanel.SetDock(tag, Dock.Right);
            // Add order matters: the DockPanel's last child fills the remaining space, so the
            // caption takes the middle and trims with an ellipsis between the dot and the tag.
            body.Children.Add(dot);
            body.Children.Add(tag);
            body.Children.Add(caption);
            Button row = new Button { Style = (Style)FindResource(OptionButton.Key), Content = body, Tag = on ? Modal.Accent : null };
            row.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            // For the default device, the screen reader name joins the device name, the section
            // separator and the default label.
            AutomationProperties.SetName(row, device.IsDefault ? device.Name + Strings.RecSetup_Section + Strings.RecSetup_Default : device.Name);
            row.Click += (_, _) =>
            {
                // The list closes before the choice is applied, so the following Fill collapses it
                // and HeightChanged lets the host shrink back.
                _list = null;
                if (mic)
                {
                    _audio?.ChooseMic(device);
                }
                else
                {
                    _audio?.ChooseSpeaker(device);
                }

                Fill();
                HeightChanged?.Invoke();
            };
            return row;
        }

        private void UpdateMeters()
        {
            RecordingAudio? audio = _audio;
            if (audio is null)
            {
                return;
            }

            // The shown level jumps up at once to the square root of the peak but only falls by
            // 20% per tick. For example, peak 0.25 shows 0.5; if the next peaks are 0, it shows
            // 0.4 and then 0.32. The square root lifts quiet input, so peak 0.04 shows 0.2.
            static double Follow(double shown, float peak) => Math.Max(Math.Sqrt(peak), shown * 0.8);
            _micLevel = Follow(_micLevel, audio.TakeMicLevel());
            _systemLevel = Follow(_systemLevel, audio.TakeSystemLevel());
            double seconds = (DateTime.UtcNow - _meterStart).TotalSeconds;
            DrawMeter(MicMeter, audio.MicOn, _micLevel, seconds);
            DrawMeter(SysMeter, audio.SystemOn, _systemLevel, seconds);
        }

        private static void DrawMeter(StackPanel meter, bool on, double level, double t)
        {
            StackPanel bars = (StackPanel)meter.Children[0];
            for (int index = 0; index < bars.Children.Count; index++)
            {
                Border bar = (Border)bars.Children[index];
                // When off, all bars flatten to 3 px with the Rule brush and scale 1; when on,
                // their resting heights come back from BarHeights.
                bar.Height = on ? BarHeights[index] : 3;
                if (on)
                {
                    bar.Background = MeterGreen;
                }
                else
                {
                    bar.SetResourceReference(Border.BackgroundProperty, Modal.Rule);
                }

                // Ripple swings between 0.2 and 1.0 with a 1.4 s period, and each bar is shifted
                // 0.8 rad so the wave moves across the row.
                double ripple = 0.6 + 0.4 * Math.Sin(t * Math.PI * 2 / 1.4 + index * 0.8);
                ((ScaleTransform)bar.RenderTransform).ScaleY = !on ? 1 : !Motion.Enabled ? 1 : 0.25 + 0.75 * Math.Min(1, level * 1.4) * ripple;
            }
        }

        private static void OpenPrivacySettings()
        {
            try
            {
                // UseShellExecute lets the shell open the URI string with its registered handler
                // instead of treating it as an executable path.
                Process.Start(new ProcessStartInfo(Strings.RecSetup_PrivacyUri) { UseShellExecute = true });
            }
            catch (Win32Exception)
            {
            }
        }

        private void ToggleList(bool mic)
        {
            // Clicking the same device button again closes the list, and clicking the other one
            // switches to it; for example, true followed by ToggleList(false) gives false.
            _list = _list == mic ? null : mic;
            Fill();
            HeightChanged?.Invoke();
        }

        private void OnAreaChecked(object sender, RoutedEventArgs e)
        {
            // One handler serves both area radio buttons; the sender decides which area is picked.
            if (!_filling)
            {
                _setup?.PickArea(sender == AreaRegion ? RecordingArea.Region : RecordingArea.Screen);
            }
        }

        private void OnMicSwitch(object sender, RoutedEventArgs e)
        {
            if (!_filling)
            {
                // Only an explicit true counts as on; unchecked and indeterminate both switch the
                // microphone off.
                _audio?.SetMic(MicSwitch.IsChecked == true);
            }
        }

        private void OnHighlightSwitch(object sender, RoutedEventArgs e)
        {
            if (!_filling)
            {
                _setup?.SetHighlightCursor(HighlightSwitch.IsChecked == true);
            }
        }

        private void OnSysSwitch(object sender, RoutedEventArgs e)
        {
            if (!_filling)
            {
                _audio?.SetSystem(SysSwitch.IsChecked == true);
            }
        }

        private void OnMicDevice(object sender, RoutedEventArgs e) => ToggleList(true);
        private void OnSysDevice(object sender, RoutedEventArgs e) => ToggleList(false);
        private void OnStart(object sender, RoutedEventArgs e) => _setup?.Start();
        private void OnCancel(object sender, RoutedEventArgs e) => _setup?.Cancel();
    }
}
