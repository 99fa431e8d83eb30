/*
 * Draws a two-point screen ruler in its own borderless, topmost window whose bounds are recomputed
 * to just enclose the two ends plus a margin. P1 and P2 are physical screen pixels; Reposition
 * turns them into a window origin and size, and Render rebuilds every visual on a canvas scaled by
 * 1/DPI, so canvas units are device pixels. Mouse drags and arrow keys change the points and then
 * call Reposition, which moves the window and redraws. The context menu and the copy command read
 * the unit settings in App.Settings.Data. Changes to those settings are saved and passed on
 * through App.Rulers.RefreshAll.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Calvotec.Services;

namespace Calvotec.Windows;

/// <summary>One per slot, already on screen. A ruler between two points with a blade across
/// each end: the line and the first blade move it, the second blade extends it.</summary>
public class CaliperWindow : Window
{
    /// <summary>
    /// Move shifts both ends by the same delta; Extend moves only P2 around a fixed P1.
    /// </summary>
    private enum Drag { None, Move, Extend }

    /// <summary>
    /// Picked by slot modulo the array length, so slot 5 gets the second colour.
    /// </summary>
    public static readonly Color[] SlotColors =
    {
        Color.FromRgb(0x1A, 0x52, 0xD4), Color.FromRgb(0xFF, 0x6A, 0x36),
        Color.FromRgb(0x45, 0xA9, 0x6F), Color.FromRgb(0x8A, 0x4F, 0xFF),
    };

    /// Almost transparent, yet still hit-testable, so it catches the pointer.
    private static readonly Brush HitBrush = Frozen(new SolidColorBrush(Color.FromArgb(0x01, 0xFF, 0xFF, 0xFF)));

    /// Half the right-angle "blades" at the ends, in DIPs.
    private const double BladeHalf = 40;
    /// Dead space kept around the rule so circles and the readout can't be cut off.
    private const double MarginDip = 110;

    /// <summary>
    /// Points are in physical screen pixels, the same space as GetCursorPos, not DIPs.
    /// </summary>
    public int Slot { get; }
    public Point P1 { get; private set; }
    public Point P2 { get; private set; }

    private readonly Canvas _root;
    private readonly ScaleTransform _scale;
    private readonly Color _color;
    private IntPtr _hwnd;
    /// <summary>
    /// Window origin and size in physical screen pixels, set by Reposition and read by Local and
    /// the badge clamping.
    /// </summary>
    private int _ox, _oy, _w, _h;

    /// <summary>
    /// State captured at mouse-down; every move is computed from these snapshots rather than from
    /// the previous move.
    /// </summary>
    private Drag _drag;
    private Point _cursorAtDown;
    private Point _p1AtDown;
    private Point _p2AtDown;
    private Point _grabOffset;
    private bool _lockAngle;
    /// <summary>
    /// Snapped angle from the last extend drag; null means the angle is computed from the points.
    /// </summary>
    private double? _angleDeg;
    private double _angleAtDown;

    public CaliperWindow(int slot, Point p1, Point p2)
    {
        Slot = slot;
        // Slot 5 with four colours gives index 1.
        _color = SlotColors[slot % SlotColors.Length];
        P1 = CaliperGeometry.Snap(p1);
        P2 = CaliperGeometry.EnsureMinLength(P1, CaliperGeometry.Snap(p2));

        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        AllowsTransparency = true;
        Background = null;
        ShowInTaskbar = false;
        ShowActivated = false;
        Topmost = true;
        Focusable = true;
        // Placeholder size until Reposition sets the real bounds with SetWindowPos after Show.
        Width = Height = 1;
        // DIPs, but not snapped to integers: the minor axis of the rule can sit exactly on a
        // half-pixel, and rounding just that one axis makes the two ends of the rule land a
        // pixel apart across a row boundary.
        UseLayoutRounding = false;
        SnapsToDevicePixels = true;
        TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);

        // Scale-compensation sits on the root so the readout can scale with it.
        _root = new Canvas { SnapsToDevicePixels = true };
        _scale = new ScaleTransform(1, 1);
        _root.LayoutTransform = _scale;
        Content = _root;

        // The handle is created here so Scale and Reposition have a window to query before the
        // window is shown.
        _hwnd = new System.Windows.Interop.WindowInteropHelper(this).EnsureHandle();
        // A tool window stays out of Alt+Tab.
        NativeMethods.AddExStyle(_hwnd, NativeMethods.WS_EX_TOOLWINDOW);

        PreviewKeyDown += OnKey;
        _root.MouseMove += OnDragMove;
        _root.MouseLeftButtonUp += EndDrag;
        // Clears the drag if capture is lost without a button-up, so later moves are ignored.
        _root.LostMouseCapture += (_, _) => _drag = Drag.None;
        _root.MouseRightButtonUp += (_, e) => { ShowMenu(); e.Handled = true; };
    }

    /// <summary>
    /// Show must come first, so Reposition runs against a visible window and replaces the 1x1
    /// placeholder.
    /// </summary>
    public void Start()
    {
        Show();
        Reposition();
    }

    public void Refresh() => Render();

    protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
    {
        base.OnDpiChanged(oldDpi, newDpi);
        // Queued on the dispatcher instead of run inline, so it runs after the base DPI handling
        // has finished.
        Dispatcher.BeginInvoke(Reposition);
    }

    private double Scale()
    {
        var dpi = NativeMethods.GetDpiForWindow(_hwnd);
        // 0 from GetDpiForWindow is treated as 96 DPI; 144 gives 1.5.
        return dpi == 0 ? 1 : dpi / 96.0;
    }

    private static Point CursorPx()
    {
        NativeMethods.GetCursorPos(out var p);
        return new Point(p.X, p.Y);
    }

    private static Brush Frozen(SolidColorBrush b) { b.Freeze(); return b; }

    // Window

    private void Reposition()
    {
        // Repositioning relies on a valid handle, so it does nothing before one exists.
        if (_hwnd == IntPtr.Zero) return;
        double dpi = Scale();
        // Example at 1.5 scale: ceil(110 * 1.5) = 165 pixels on each side.
        int margin = (int)Math.Ceiling(MarginDip * dpi);
        _ox = (int)Math.Min(P1.X, P2.X) - margin;
        _oy = (int)Math.Min(P1.Y, P2.Y) - margin;
        // The +1 includes the end pixel. P1 (200,300) and P2 (500,300) at scale 1 give origin
        // (90,190) and size 521 x 221.
        _w = (int)Math.Abs(P2.X - P1.X) + 2 * margin + 1;
        _h = (int)Math.Abs(P2.Y - P1.Y) + 2 * margin + 1;
        NativeMethods.SetWindowPos(_hwnd, NativeMethods.HWND_TOPMOST, _ox, _oy, _w, _h,
            NativeMethods.SWP_NOACTIVATE);
        _root.Width = _w;
        _root.Height = _h;
        // The canvas is sized in device pixels and shrunk by 1/DPI, so one canvas unit equals one
        // screen pixel.
        _scale.ScaleX = _scale.ScaleY = 1.0 / dpi;
        Render();
    }

    /// <summary>
    /// The 0.5 moves to the pixel centre, so a 1-unit stroke fills exactly one row: screen
    /// (200,300) with origin (90,190) becomes (110.5,110.5).
    /// </summary>
    private Point Local(Point screen) => new(screen.X - _ox + 0.5, screen.Y - _oy + 0.5);

    // Rendering

    private void Render()
    {
        // Everything is rebuilt on each call, including the hit lines and their handlers.
        _root.Children.Clear();
        double dpi = Scale();
        var a = Local(P1);
        var b = Local(P2);
        double len = CaliperGeometry.Length(P1, P2);
        // Unit normal to the line, in screen-down coordinates.
        double ux = (b.X - a.X) / Math.Max(len, 1e-6), nx = -((b.Y - a.Y) / Math.Max(len, 1e-6));
        // For P1 (0,0) and P2 (100,0) this gives a normal of (0,1), pointing down; Max(len, 1e-6)
        // avoids division by zero when the ends coincide.
        double ny = ux;

        var line = new SolidColorBrush(_color);
        var halo = new SolidColorBrush(Color.FromArgb(0xA0, 0xFF, 0xFF, 0xFF));

        // The rule itself.
        AddLine(a, b, halo, 3);
        AddLine(a, b, new SolidColorBrush(Color.FromArgb(0xB0, _color.R, _color.G, _color.B)), 1);

        // A right-angle blade across the line at each end.
        double blade = BladeHalf * dpi;
        var bladeEnds = new[]
        {
            (p1: new Point(a.X - nx * blade, a.Y - ny * blade),
             p2: new Point(a.X + nx * blade, a.Y + ny * blade)),
            (p1: new Point(b.X - nx * blade, b.Y - ny * blade),
             p2: new Point(b.X + nx * blade, b.Y + ny * blade)),
        };
        foreach (var (c1, c2) in bladeEnds)
        {
            AddLine(c1, c2, halo, 3);
            AddLine(c1, c2, line, 1);
        }

        AddDot(a, line, halo);
        AddDot(b, line, halo);

        // The line and the first blade drag the whole ruler; the second blade extends it.
        double hit = 14 * dpi;
        // The hit lines are added after the visible strokes, so they sit on top in the canvas and
        // receive the clicks. They are 14 DIPs wide, which is easier to grab than the 1-pixel
        // rule.
        AddLine(a, b, HitBrush, hit, Cursors.SizeAll).MouseLeftButtonDown += (_, e) => BeginDrag(Drag.Move, e);
        AddLine(bladeEnds[0].p1, bladeEnds[0].p2, HitBrush, hit, Cursors.SizeAll).MouseLeftButtonDown += (_, e) => BeginDrag(Drag.Move, e);
        AddLine(bladeEnds[1].p1, bladeEnds[1].p2, HitBrush, hit, Cursors.Cross).MouseLeftButtonDown += (_, e) => BeginDrag(Drag.Extend, e);

        // Readout badge beside the line.
        AddReadout(a, b, nx, ny, dpi);
    }

    private System.Windows.Shapes.Line AddLine(Point p, Point q, Brush stroke, double thickness, Cursor? cursor = null)
    {
        var l = new System.Windows.Shapes.Line { X1 = p.X, Y1 = p.Y, X2 = q.X, Y2 = q.Y, Stroke = stroke, StrokeThickness = thickness, StrokeStartLineCap = PenLineCap.Flat, StrokeEndLineCap = PenLineCap.Flat, Cursor = cursor };
        _root.Children.Add(l);
        return l;
    }

    private void AddDot(Point c, Brush fill, Brush halo)
    {
        foreach (var (r, brush) in new[] { (4.0, halo), (2.5, fill) })
        {
            var dot = new System.Windows.Shapes.Ellipse { Width = r * 2, Height = r * 2, Fill = brush, IsHitTestVisible = false };
            Canvas.SetLeft(dot, c.X - r);
            Canvas.SetTop(dot, c.Y - r);
            _root.Children.Add(dot);
        }
    }

    /// <summary>
    /// k is the DPI scale. Sizes are multiplied by it because the root's 1/DPI transform shrinks
    /// them again, so 13 * k ends up as 13 DIPs.
    /// </summary>
    private void AddReadout(Point a, Point b, double nx, double ny, double k)
    {
        var d = App.Settings.Data;
        // Scale() * 96 passes the effective DPI, e.g. 144 at 150%.
        string text = CaliperGeometry.Format(CaliperGeometry.Length(P1, P2), d.RulerUnit, Scale() * 96, d.RulerPxPerUnit, d.RulerCustomName);

        var len = new TextBlock
        {
            Text = text, Foreground = new SolidColorBrush(_color), FontSize = 13 * k, FontWeight = FontWeights.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };

        // Close X matches the ruler annotations' X button.
        var close = new Border
        {
            Margin = new Thickness(8 * k, 0, 0, 0),
            Padding = new Thickness(3 * k),
            CornerRadius = new CornerRadius(4 * k),
            Background = HitBrush,
            Cursor = Cursors.Hand,
            ToolTip = Strings.Current.RulerClose,
            Child = Icons.Get("x", 9 * k, new SolidColorBrush(Color.FromRgb(0x64, 0x74, 0x8B))),
        };
        close.MouseEnter += (_, _) => close.Background = new SolidColorBrush(Color.FromRgb(0xE2, 0xE8, 0xF0));
        close.MouseLeave += (_, _) => close.Background = HitBrush;
        // Handled stops the button-up from bubbling to the root's EndDrag.
        close.MouseLeftButtonUp += (_, e) => { Close(); e.Handled = true; };

        // After an extend drag this shows the snapped angle rather than one recomputed from
        // whole-pixel ends.
        int angle = CaliperGeometry.DisplayAngle(_angleDeg ?? CaliperGeometry.AngleDeg(P1, P2));
        var angleText = new TextBlock
        {
            Text = $"∠ {angle}°", Foreground = new SolidColorBrush(Color.FromRgb(0x64, 0x74, 0x8B)), FontSize = 12 * k,
            Margin = new Thickness(8 * k, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center
        };

        var row = new StackPanel { Orientation = Orientation.Horizontal };
        row.Children.Add(len);
        row.Children.Add(angleText);
        row.Children.Add(close);

        var panel = new Border
        {
            Background = new SolidColorBrush(Color.FromArgb(0xF2, 0xFF, 0xFF, 0xFF)),
            BorderBrush = new SolidColorBrush(_color),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(7 * k),
            Padding = new Thickness(9 * k, 3 * k, 4 * k, 3 * k),
            Child = row,
        };
        // Measured with unbounded space to get the badge's natural size before centring it.
        panel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        var size = panel.DesiredSize;

        // Keep the badge on the upper side of the line.
        if (ny > 0)
        {
            nx = -nx;
            ny = -ny;
        }
        double offset = 26 * k;
        double cx = (a.X + b.X) / 2 + nx * offset;
        double cy = (a.Y + b.Y) / 2 + ny * offset;
        // Clamped to stay inside the window. Math.Max(0, ...) keeps the upper bound from falling
        // below 0 when the badge is wider than the window, which would make Math.Clamp throw.
        Canvas.SetLeft(panel, Math.Clamp(cx - size.Width / 2, 0, Math.Max(0, _w - size.Width)));
        Canvas.SetTop(panel, Math.Clamp(cy - size.Height / 2, 0, Math.Max(0, _h - size.Height)));
        _root.Children.Add(panel);
    }

    // Dragging

    private void BeginDrag(Drag mode, MouseButtonEventArgs e)
    {
        _drag = mode;
        _cursorAtDown = CursorPx();
        _p1AtDown = P1;
        _p2AtDown = P2;
        // The angle the drag starts from; the Shift, lock and Alt modes all use it as their
        // reference.
        _angleAtDown = _angleDeg ?? CaliperGeometry.AngleDeg(P1, P2);
        // The free end keeps the distance from the cursor it had at mouse-down.
        _grabOffset = new Point(P2.X - _cursorAtDown.X, P2.Y - _cursorAtDown.Y);
        // Capture keeps moves arriving once the pointer leaves the narrow hit line.
        _root.CaptureMouse();
        // The window is shown without activation, so it is activated and focused here for the
        // arrow keys and Escape to reach OnKey.
        Activate();
        Focus();
        e.Handled = true;
    }

    private void OnDragMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
        if (_drag == Drag.None) return;
        var p = CursorPx();
        if (_drag == Drag.Move)
        {
            // Whole-pixel steps so the ruler can sit exactly on a guideline: a half-pixel
            // offset would land the stroke on two rows.
            double dx = Math.Round(p.X - _cursorAtDown.X), dy = Math.Round(p.Y - _cursorAtDown.Y);
            P1 = new Point(_p1AtDown.X + dx, _p1AtDown.Y + dy);
            P2 = new Point(_p2AtDown.X + dx, _p2AtDown.Y + dy);
        }
        else
        {
            // P1 stays put; P2 follows the cursor.
            var target = new Point(p.X + _grabOffset.X, p.Y + _grabOffset.Y);
            Point aimed;
            double snapped;
            ModifierKeys m = Keyboard.Modifiers;
            // Alt is checked first, so it wins when Shift is also held. The lock menu item acts
            // like holding Shift.
            if (m.HasFlag(ModifierKeys.Alt))
                aimed = CaliperGeometry.RotateOnlySnapped(P1, _p2AtDown, target, _angleAtDown, out snapped);
            else if (m.HasFlag(ModifierKeys.Shift) || _lockAngle)
            {
                snapped = _angleAtDown;
                aimed = CaliperGeometry.LockAngleAt(P1, snapped, target);
            }
            else
                aimed = CaliperGeometry.FreeSnapped(P1, target, out snapped);
            // The length floor is applied after snapping, so a snapped point is still pushed out
            // if it is too short.
            P2 = CaliperGeometry.EnsureMinLength(P1, aimed);
            _angleDeg = snapped;
        }
        // Each move resizes the window, because the bounds follow the ends.
        Reposition();
    }

    private void EndDrag(object sender, MouseButtonEventArgs e)
    {
        // Ignores a button-up that did not end a drag started here.
        if (_drag == Drag.None) return;
        _drag = Drag.None;
        _root.ReleaseMouseCapture();
    }

    private void OnKey(object? sender, KeyEventArgs e)
    {
        int step = e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift) ? 10 : 1;
        // With Alt held, WPF reports Key.System and puts the real key in SystemKey.
        Key key = e.Key == Key.System ? e.SystemKey : e.Key;
        double dx = 0, dy = 0;
        switch (key)
        {
            case Key.Left: dx = -step; break;
            case Key.Right: dx = step; break;
            case Key.Up: dy = -step; break;
            case Key.Down: dy = step; break;
            case Key.Escape: Close(); e.Handled = true; return;
            // Ctrl+C copies and Escape closes. Any other key except the arrows falls through
            // unhandled.
            case Key.C when e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control): CopyValue(); e.Handled = true; return;
            default: return;
        }

        // Ctrl+arrow moves the whole ruler; a plain arrow moves only P2. Shift makes either step
        // 10 pixels.
        if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control))
        {
            P1 = new Point(P1.X + dx, P1.Y + dy);
            P2 = new Point(P2.X + dx, P2.Y + dy);
        }
        else
        {
            P2 = CaliperGeometry.EnsureMinLength(P1, new Point(P2.X + dx, P2.Y + dy));
            _angleDeg = null;            // A nudged end is neither a tidy angle nor an angle lock.
        }
        e.Handled = true;
        Reposition();
    }

    private void ShowMenu()
    {
        var s = Strings.Current;
        var d = App.Settings.Data;
        // Built again on each open, so the check marks reflect the current settings and lock
        // state.
        var menu = new ContextMenu { Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint };

        // Units
        var units = new MenuItem { Header = s.RulerUnits };
        foreach (var (unit, label) in new[] { ("px", s.RulerUnitPx), ("in", s.RulerUnitIn),
                                              ("cm", s.RulerUnitCm), ("custom", d.RulerCustomName is { Length: > 0 } c ? $"{s.RulerUnitCustom} — {c}" : s.RulerUnitCustom) })
        {
            var mi = new MenuItem { Header = label, IsCheckable = true, IsChecked = d.RulerUnit == unit };
            mi.Click += (_, _) => SetUnit(unit);
            units.Items.Add(mi);
        }
        menu.Items.Add(units);
        menu.Items.Add(MenuAction(s.RulerCalibrate, Calibrate));

        var lockItem = new MenuItem { Header = s.RulerLockAngle, IsCheckable = true, IsChecked = _lockAngle };
        // Changes only this window's flag; the extend drag reads it at each move.
        lockItem.Click += (_, _) => _lockAngle = lockItem.IsChecked;
        menu.Items.Add(lockItem);

        menu.Items.Add(MenuAction(s.RulerCopyValue, CopyValue));
        menu.Items.Add(new Separator());
        menu.Items.Add(MenuAction(s.RulerClose, Close));
        menu.PlacementTarget = _root;
        menu.IsOpen = true;
    }

    private static MenuItem MenuAction(string header, Action action)
    {
        var mi = new MenuItem { Header = header };
        mi.Click += (_, _) => action();
        return mi;
    }

    private void SetUnit(string unit)
    {
        var d = App.Settings.Data;
        // Choosing custom with no positive calibration opens Calibrate instead. Calibrate switches
        // the unit only if the dialog is accepted.
        if (unit == "custom" && d.RulerPxPerUnit is null or <= 0) { Calibrate(); return; }
        d.RulerUnit = unit;
        App.Settings.Save();
        App.Rulers.RefreshAll();
    }

    private void Calibrate()
    {
        // The current ruler length becomes the reference: 300 pixels entered as 2 units stores 150
        // pixels per unit.
        double px = CaliperGeometry.Length(P1, P2);
        var d = App.Settings.Data;
        // A cancelled dialog leaves the settings unchanged.
        if (!CalibrateDialog.Ask(this, d.RulerCustomName, out var value, out var name)) return;
        d.RulerPxPerUnit = px / value;
        d.RulerCustomName = name;
        d.RulerUnit = "custom";
        App.Settings.Save();
        App.Rulers.RefreshAll();
    }

    private void CopyValue()
    {
        var d = App.Settings.Data;
        string text = CaliperGeometry.Format(CaliperGeometry.Length(P1, P2), d.RulerUnit, Scale() * 96,
            d.RulerPxPerUnit, d.RulerCustomName);
        // The "≈ " prefix is stripped from the copied value. Clipboard.SetText can throw when the
        // clipboard is busy; the exception is swallowed, so nothing is copied.
        try { Clipboard.SetText(text.Replace("≈ ", "")); } catch { }
    }
}
