/*
 * A frameless, always-on-top bar that sits beside a screen rectangle and reports clicks through
 * events, without starting or stopping any recording itself. The constructor builds one horizontal
 * row of Tile controls. SetRecording later swaps the record dot for a stop square, locks the audio
 * tiles and reveals the pause tile, separator and countdown, which SetRemaining then updates.
 * Audio choices are read from and written to App.Settings.Data through a popup picker that saves
 * at once and redraws the tile icons. Place moves the native window and runs after first render,
 * on resize, on DPI change and whenever FollowRegion supplies a new rectangle.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Calvotec.Services;
using Rectangle = System.Drawing.Rectangle;

namespace Calvotec.Windows;

/// <summary>
/// The recording bar: a compact pill that holds two stages at once —
/// configuration (record + two mono audio tiles) and, once recording starts,
/// the live controls (stop, pause, elapsed, cancel). It is excluded from
/// screen capture, so it never lands in the video.
/// </summary>
public class RecordingBarWindow : Window
{
    /// <summary>
    /// A Color rather than a brush because each Tile changes the Color of its own brush on hover.
    /// </summary>
    private static readonly Color Hover = Color.FromRgb(238, 240, 244);
    private static readonly Brush Dark = new SolidColorBrush(Color.FromRgb(38, 38, 44));
    private static readonly Brush Accent = new SolidColorBrush(Color.FromRgb(37, 99, 235));
    private static readonly Brush AccentSoft = new SolidColorBrush(Color.FromRgb(230, 240, 254));
    private static readonly Brush Muted = new SolidColorBrush(Color.FromRgb(156, 163, 175));
    private static readonly Brush Red = new SolidColorBrush(Color.FromRgb(229, 57, 53));

    public event Action? RecordClicked;
    public event Action? StopClicked;
    public event Action<bool>? PauseToggled;
    public event Action? CancelClicked;

    /// <summary>
    /// The rectangle the bar positions itself against. It is handed to Screen.FromRectangle and
    /// compared with GetWindowRect results, so it uses the same screen coordinates.
    /// </summary>
    private Rectangle _region;
    private readonly Strings _s = Strings.Current;
    private readonly Tile _recTile, _pauseTile, _cancelTile, _sysTile, _micTile;
    private readonly TextBlock _time;
    private readonly Border _sepRec;
    /// <summary>
    /// _recording decides whether the record tile raises RecordClicked or StopClicked, and it turns
    /// off Escape-to-cancel. _paused flips on each pause click and is never reset here.
    /// </summary>
    private bool _recording, _paused;

    public RecordingBarWindow(Rectangle region)
    {
        _region = region;

        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        // WPF only allows a transparent window when WindowStyle is None, which is why that is set
        // first.
        AllowsTransparency = true;
        Background = Brushes.Transparent;
        ShowInTaskbar = false;
        Topmost = true;
        // The window resizes as tiles are shown or collapsed. The resulting SizeChanged event
        // re-runs Place, so the bar stays centred after SetRecording widens it.
        SizeToContent = SizeToContent.WidthAndHeight;
        WindowStartupLocation = WindowStartupLocation.Manual;

        // One horizontal row with dividers, like a Windows-11 tray flyout.
        var row = new StackPanel { Orientation = Orientation.Horizontal };

        _recTile = new Tile(RecDot(), _s.RecStart);
        // One tile serves both stages, and the _recording flag picks the event.
        _recTile.Click += () => { if (_recording) StopClicked?.Invoke(); else RecordClicked?.Invoke(); };
        row.Children.Add(_recTile);

        _sysTile = new Tile(null, _s.AudioSystemTip);
        _sysTile.Click += () => OpenPicker(_sysTile, system: true);
        _micTile = new Tile(null, _s.AudioMicTip);
        _micTile.Click += () => OpenPicker(_micTile, system: false);
        row.Children.Add(_sysTile);
        row.Children.Add(_micTile);

        _sepRec = new Border
        {
            Width = 1, Margin = new Thickness(4, 6, 4, 6),
            Background = new SolidColorBrush(Color.FromRgb(221, 221, 224)),
            Visibility = Visibility.Collapsed,
        };
        row.Children.Add(_sepRec);

        // Collapsed elements take no space in the row, so the setup stage shows only the record,
        // audio and cancel tiles.
        _pauseTile = new Tile(Icons.Get("pause", 16, Dark), _s.RecPause) { Visibility = Visibility.Collapsed };
        _pauseTile.Click += () =>
        {
            // The state is flipped first, so the icon, tooltip and event argument all describe the
            // new state: true means the recording is now paused.
            _paused = !_paused;
            _pauseTile.SetContent(Icons.Get(_paused ? "play" : "pause", 16, Dark));
            _pauseTile.ToolTip = _paused ? _s.RecResume : _s.RecPause;
            PauseToggled?.Invoke(_paused);
        };
        row.Children.Add(_pauseTile);

        _time = new TextBlock
        {
            Text = Format(RecordingService.MaxSeconds), FontFamily = new FontFamily("Consolas"), FontSize = 13,
            FontWeight = FontWeights.SemiBold, Foreground = Dark,
            VerticalAlignment = VerticalAlignment.Center, TextAlignment = TextAlignment.Center,
            Width = 46, Visibility = Visibility.Collapsed,
        };
        row.Children.Add(_time);

        _cancelTile = new Tile(Icons.Get("x", 16, Dark), _s.EditorCancel);
        _cancelTile.Click += () => CancelClicked?.Invoke();
        row.Children.Add(_cancelTile);

        // The audio tiles were created without content, so their first icons come from the saved
        // settings here.
        RefreshAudioIcons();

        var pill = new Border
        {
            Margin = new Thickness(12), Padding = new Thickness(4),
            CornerRadius = new CornerRadius(10),
            Background = new SolidColorBrush(Color.FromArgb(252, 255, 255, 255)),
            Effect = new DropShadowEffect { BlurRadius = 12, ShadowDepth = 2, Opacity = 0.30, Color = Colors.Black },
            Child = row,
        };
        Content = pill;

        SizeChanged += (_, _) => Place();
        // Escape cancels while the bar is still in its setup stage.
        KeyDown += (_, e) =>
        {
            // Once recording has started, Escape does nothing and only the tiles can stop or
            // discard.
            if (e.Key == Key.Escape && !_recording) CancelClicked?.Invoke();
        };
    }

    /// <summary>Switches to live-recording controls.</summary>
    public void SetRecording()
    {
        _recording = true;
        // There is no call that returns to the setup stage, so this switch is one-way for the life
        // of the window.
        _recTile.SetContent(StopSquare());
        _recTile.ToolTip = _s.RecStop;
        _sysTile.SetEnabled(false);
        _micTile.SetEnabled(false);

        _pauseTile.Visibility = _time.Visibility = _sepRec.Visibility = Visibility.Visible;

        // The cancel tile keeps raising CancelClicked, but it now shows a trash icon and the
        // discard tooltip.
        _cancelTile.SetContent(Icons.Get("trash", 16, Dark));
        _cancelTile.ToolTip = _s.RecDiscard;
    }

    public void SetRemaining(int seconds)
    {
        _time.Text = Format(Math.Max(0, seconds));
        // A negative value displays as "00:00", and the text turns red at 10 seconds or less,
        // negatives included.
        _time.Foreground = seconds <= 10 ? Red : Dark;
    }

    public void FollowRegion(Rectangle region)
    {
        _region = region;
        Place();
    }

    /// <summary>
    /// Minutes are not capped at 59: 125 gives "02:05" and 3600 gives "60:00".
    /// </summary>
    private static string Format(int seconds) => $"{seconds / 60:00}:{seconds % 60:00}";

    private static UIElement RecDot() => new Ellipse { Width = 20, Height = 20, Fill = Red };
    private static UIElement StopSquare() => new Border
    {
        Width = 16, Height = 16, CornerRadius = new CornerRadius(3), Background = Red,
    };

    // ---------- audio selection ----------

    /// <summary>True + the resolved id. A saved "" means System Default.</summary>
    public (bool on, string id) SystemAudio => Resolve(App.Settings.Data.RecSystemAudio, AudioDevices.Outputs(), AudioDevices.DefaultOutput());
    public (bool on, string id) Microphone  => Resolve(App.Settings.Data.RecMicrophone,  AudioDevices.Inputs(),  AudioDevices.DefaultInput());

    /// <summary>
    /// A null saved value means off. An empty value means the system default, which counts as on
    /// only when a default device exists, and its id stays "". Any other value is on only while a
    /// device with that id is still listed, so an unplugged device reads as off but the saved
    /// choice is kept. Each call enumerates devices again.
    /// </summary>
    private static (bool, string) Resolve(string? saved, List<AudioDevice> all, AudioDevice? def)
    {
        if (saved == null) return (false, "");
        if (saved.Length == 0)
            return def != null ? (true, "") : (false, "");
        return all.Any(d => d.Id == saved) ? (true, saved) : (false, "");
    }

    private void RefreshAudioIcons()
    {
        var (onS, _) = SystemAudio;
        var (onM, _) = Microphone;
        _sysTile.SetContent(Icons.Get(onS ? "speaker" : "speaker-off", 18, onS ? Accent : Muted));
        _micTile.SetContent(Icons.Get(onM ? "mic" : "mic-off", 18, onM ? Accent : Muted));
    }

    /// <summary>
    /// Builds a new popup on every click, anchored above the clicked tile. The local Pick function
    /// captures the settings object and the popup so that each row can save and close.
    /// </summary>
    private void OpenPicker(Tile anchor, bool system)
    {
        var d = App.Settings.Data;
        var current = system ? d.RecSystemAudio : d.RecMicrophone;
        var all = system ? AudioDevices.Outputs() : AudioDevices.Inputs();
        var def = system ? AudioDevices.DefaultOutput() : AudioDevices.DefaultInput();

        var list = new StackPanel { MinWidth = 220 };

        var popup = new System.Windows.Controls.Primitives.Popup
        {
            PlacementTarget = anchor,
            Placement = System.Windows.Controls.Primitives.PlacementMode.Top,
            StaysOpen = false,
            AllowsTransparency = true,
        };

        // Writes null, "" or a device id, saves at once, then closes the popup and redraws both
        // audio icons.
        void Pick(string? value)
        {
            if (system) d.RecSystemAudio = value;
            else d.RecMicrophone = value;
            App.Settings.Save();
            popup.IsOpen = false;
            RefreshAudioIcons();
        }

        // The Off and Default rows match the null and "" conventions that Resolve reads. When no
        // default device exists, the Default row's subtitle shows the not-connected text.
        list.Children.Add(PickerRow(_s.AudioOff, _s.AudioNotConnected, current == null, () => Pick(null)));
        list.Children.Add(PickerRow(_s.AudioDefault, def?.Name ?? _s.AudioNotConnected, current == "", () => Pick("")));
        // If the saved id is no longer listed, no row gets a check mark.
        foreach (var dev in all)
            list.Children.Add(PickerRow(dev.Name, null, current == dev.Id, () => Pick(dev.Id)));

        popup.Child = new Border
        {
            Margin = new Thickness(8), Padding = new Thickness(4),
            CornerRadius = new CornerRadius(10),
            Background = new SolidColorBrush(Color.FromArgb(252, 255, 255, 255)),
            Effect = new DropShadowEffect { BlurRadius = 12, ShadowDepth = 2, Opacity = 0.35, Color = Colors.Black },
            Child = list,
        };
        // With StaysOpen false, a click outside the popup closes it without changing the setting.
        popup.IsOpen = true;
    }

    private static Border PickerRow(string title, string? sub, bool selected, Action onClick)
    {
        var text = new StackPanel();
        text.Children.Add(new TextBlock
        {
            Text = title, FontSize = 12, Foreground = Dark,
            FontWeight = selected ? FontWeights.SemiBold : FontWeights.Normal,
            TextTrimming = TextTrimming.CharacterEllipsis, MaxWidth = 280,
        });
        if (sub != null)
            text.Children.Add(new TextBlock
            {
                Text = sub, FontSize = 10.5, Foreground = Accent,
                TextTrimming = TextTrimming.CharacterEllipsis, MaxWidth = 280,
            });

        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(18) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // The fixed 18-wide first column keeps titles aligned whether or not a row carries the
        // check mark.
        var check = new TextBlock { Text = selected ? "✓" : "", Foreground = Accent, FontSize = 12, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(text, 1);
        grid.Children.Add(check);
        grid.Children.Add(text);

        var row = new Border
        {
            Padding = new Thickness(8, 5, 12, 5), Background = Brushes.Transparent, Cursor = Cursors.Hand,
            Child = grid,
        };
        row.MouseEnter += (_, _) => row.Background = AccentSoft;
        row.MouseLeave += (_, _) => row.Background = Brushes.Transparent;
        row.MouseLeftButtonUp += (_, _) => onClick();
        return row;
    }

    // ---------- Win32 ----------

    protected override void OnSourceInitialized(EventArgs e)
    {
        // The window handle exists from this point on, so the native styles are applied here. The
        // tool-window style keeps the bar out of Alt+Tab, and the display affinity keeps it out of
        // screen captures.
        base.OnSourceInitialized(e);
        var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
        NativeMethods.AddExStyle(hwnd, NativeMethods.WS_EX_TOOLWINDOW);
        NativeMethods.SetWindowDisplayAffinity(hwnd, NativeMethods.WDA_EXCLUDEFROMCAPTURE);
    }

    protected override void OnContentRendered(EventArgs e)
    {
        base.OnContentRendered(e);
        // The first Place call waits for rendering so that GetWindowRect returns the real content
        // size.
        Place();
    }

    protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
    {
        base.OnDpiChanged(oldDpi, newDpi);
        // Deferred through the dispatcher so that Place reads the window rectangle after the DPI
        // change has been handled.
        Dispatcher.BeginInvoke(Place);
    }

    private void Place()
    {
        var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
        // Exits quietly until a handle exists, which covers SizeChanged events that fire before
        // the window is shown.
        if (hwnd == IntPtr.Zero || !NativeMethods.GetWindowRect(hwnd, out var r)) return;
        int w = r.Right - r.Left, h = r.Bottom - r.Top;

        // Uses the work area of the monitor holding the region, so the bar avoids the taskbar
        // there.
        var work = System.Windows.Forms.Screen.FromRectangle(_region).WorkingArea;

        // Centred under the region; flip above when there's no room; and when the
        // region leaves no room at all either, pin it to the bottom edge instead.
        int x = _region.Left + _region.Width / 2 - w / 2;
        int y = _region.Bottom + 6;
        // Example with a work area from 0 to 1040 and h = 56: a region bottom of 700 gives y =
        // 706, which fits. A bottom of 1030 gives 1036 + 56 > 1040, so the bar goes to region top
        // − 62.
        if (y + h > work.Bottom) y = _region.Top - h - 6;
        // If the region spans nearly the whole height (top 20, bottom 1030), flipping gives −42,
        // so y becomes 1030 − 56 − 16 = 958 and the bar sits just inside the region's bottom edge.
        if (y < work.Top) y = Math.Min(_region.Bottom, work.Bottom) - h - 16;
        // Math.Max keeps the clamp range valid when the bar is wider than the work area, and in
        // that case it pins the bar to the left edge.
        x = Math.Clamp(x, work.Left, Math.Max(work.Left, work.Right - w));
        y = Math.Clamp(y, work.Top, Math.Max(work.Top, work.Bottom - h));

        // Moved and kept HWND_TOPMOST in the z-order.
        NativeMethods.SetWindowPos(hwnd, NativeMethods.HWND_TOPMOST, x, y, 0, 0,
            NativeMethods.SWP_NOSIZE);
    }

    /// <summary>A round hover-tile inside the bar.</summary>
    private sealed class Tile : Border
    {
        public event Action? Click;
        /// <summary>
        /// Each tile owns its own brush, so a hover change affects only that tile.
        /// </summary>
        private readonly SolidColorBrush _bg = new(Colors.Transparent);

        public Tile(UIElement? content, string tip)
        {
            Width = 36; Height = 32; Margin = new Thickness(1, 0, 1, 0);
            CornerRadius = new CornerRadius(8);
            Background = _bg;
            Cursor = Cursors.Hand;
            ToolTip = tip;
            // With null content the tile stays empty until SetContent is called, as the audio
            // tiles are.
            if (content != null) SetContent(content);

            MouseEnter += (_, _) => _bg.Color = Hover;
            MouseLeave += (_, _) => _bg.Color = Colors.Transparent;
            MouseLeftButtonUp += (_, _) => Click?.Invoke();
        }

        public void SetContent(UIElement content)
        {
            // Only FrameworkElement content gets centred, and any other UIElement keeps its own
            // alignment.
            if (content is FrameworkElement fe)
            {
                fe.HorizontalAlignment = HorizontalAlignment.Center;
                fe.VerticalAlignment = VerticalAlignment.Center;
            }
            Child = content;
        }

        public void SetEnabled(bool on)
        {
            // Turning hit-testing off blocks hover highlighting and clicks together, and the
            // lowered opacity shows the tile as disabled.
            IsHitTestVisible = on;
            Opacity = on ? 1 : 0.4;
        }
    }
}
