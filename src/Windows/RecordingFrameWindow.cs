/*
 * Draws a borderless, transparent, topmost outline around a screen rectangle and lets the user
 * move it by dragging the frame or resize it with eight grips. The rectangle is kept in physical
 * screen pixels: mouse deltas come from GetCursorPos and ApplyBounds places the window with
 * SetWindowPos, so WPF layout units only shape the border and grips. Mouse-down saves the cursor
 * and region, each move recomputes the region from that snapshot, clamps it to the virtual screen,
 * repositions the window and raises RegionChanged. Lock ends editing: grips hide and the window
 * turns click-through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Calvotec.Services;
using Rectangle = System.Drawing.Rectangle;
using Grip = System.Windows.Shapes.Rectangle;

namespace Calvotec.Windows;

/// <summary>Red outline around the recorded region. Dragging the frame moves
/// the region; the grip handles resize it.</summary>
public class RecordingFrameWindow : Window
{
    /// <summary>
    /// Pad plus FrameMargin gives WinPad; at 100% scaling the window edge sits 7 pixels out from
    /// the region and the 2-pixel border runs from 3 to 1 pixel out.
    /// </summary>
    private const int Pad = 3;
    private const int FrameMargin = 4;
    /// <summary>
    /// Smallest size a grip drag can produce before screen clamping; e.g. dragging the w grip of a
    /// 100..500 region right by 450 gives left = min(550, 436) = 436, a 64-pixel width.
    /// </summary>
    private const int MinRegion = 64;
    private static readonly Brush Recording =
        new SolidColorBrush(Color.FromRgb(0xE5, 0x39, 0x35));
    private static readonly Brush Paused = new SolidColorBrush(Color.FromRgb(0xF5, 0x9E, 0x0B));

    /// <summary>
    /// The recorded rectangle in virtual-screen pixels, replaced as a whole on each drag step.
    /// </summary>
    private Rectangle _region;
    private readonly Border _frame;
    private readonly List<Grip> _handles = new();
    /// <summary>
    /// Zero until OnSourceInitialized stores the native handle, which Lock and ApplyBounds test.
    /// </summary>
    private IntPtr _hwnd;

    public Rectangle Region => _region;

    /// <summary>Fires when the region changes through the frame's own drag gestures.</summary>
    public event Action? RegionChanged;

    /// <summary>
    /// Builds the visuals and hooks input but does not place the window; first placement happens in
    /// OnSourceInitialized once a handle exists.
    /// </summary>
    public RecordingFrameWindow(Rectangle region)
    {
        _region = region;
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        AllowsTransparency = true;
        Background = Brushes.Transparent;
        ShowInTaskbar = false;
        ShowActivated = false;
        Topmost = true;
        WindowStartupLocation = WindowStartupLocation.Manual;

        // The transparent, non-null background keeps the interior hit-testable, so a press
        // anywhere inside the frame starts a move.
        _frame = new Border
        {
            BorderBrush = Recording,
            BorderThickness = new Thickness(2),
            Background = Brushes.Transparent,
            Cursor = Cursors.SizeAll,
            Margin = new Thickness(FrameMargin)
        };

        // Grip handles: four corners and four edges, like a window border.
        var grips = new Canvas();
        // Each grip's Tag holds its direction letters; OnMove resizes by testing which of n, s, e
        // and w the tag contains, and LayoutHandles places the grip by the same tag.
        foreach (string dir in new[] { "nw", "n", "ne", "e", "se", "s", "sw", "w" })
        {
            var grip = new Grip
            {
                Width = 10,
                Height = 10,
                RadiusX = 2,
                RadiusY = 2,
                Fill = Brushes.White,
                Stroke = new SolidColorBrush(Color.FromRgb(0x2D, 0x2D, 0x32)),
                StrokeThickness = 1,
                Tag = dir,
                Cursor = dir switch
                {
                    "nw" or "se" => Cursors.SizeNWSE,
                    "ne" or "sw" => Cursors.SizeNESW,
                    "n" or "s" => Cursors.SizeNS,
                    _ => Cursors.SizeWE
                }
            };
            Panel.SetZIndex(grip, 8);
            grips.Children.Add(grip);
            _handles.Add(grip);
        }

        var root = new Grid();
        root.Children.Add(_frame);
        root.Children.Add(grips);
        Content = root;

        // Handlers sit on the window itself, so presses on grips and on the frame both reach
        // OnDown, which tells them apart by OriginalSource.
        MouseLeftButtonDown += OnDown;
        MouseMove += OnMove;
        MouseLeftButtonUp += OnUp;
        SizeChanged += (_, _) => LayoutHandles();
    }

    public void SetPaused(bool paused) => _frame.BorderBrush = paused ? Paused : Recording;

    /// <summary>Recording began: the grips disappear and the frame becomes
    /// click-through, so a frame dropped onto a spot you want to film beneath
    /// no longer eats clicks.</summary>
    public void Lock()
    {
        // Clearing the drag state makes OnMove ignore a gesture already in progress.
        _locked = true;
        _moving = false;
        _resizeDir = null;
        foreach (Grip h in _handles) h.Visibility = Visibility.Collapsed;
        _frame.Cursor = Cursors.Arrow;
        if (_hwnd != IntPtr.Zero)
            NativeMethods.AddExStyle(_hwnd, NativeMethods.WS_EX_TRANSPARENT);
    }

    /// <summary>
    /// _moving and _resizeDir are exclusive drag modes; _downPos and _downRegion hold the cursor
    /// and region at mouse-down.
    /// </summary>
    private bool _locked;
    private bool _moving;
    private string? _resizeDir;
    private NativeMethods.POINT _downPos;
    private Rectangle _downRegion;

    private void OnDown(object s, MouseButtonEventArgs e)
    {
        if (_locked) return;
        // The Contains check lets only the eight grips select a resize; any other source, the
        // border included, starts a move.
        if (e.OriginalSource is FrameworkElement fe && fe.Tag is string dir
            && _handles.Contains<FrameworkElement>(fe))
            _resizeDir = dir;
        else
            _moving = true;

        // Screen-pixel cursor positions keep deltas in the same units as _region, even though the
        // window itself moves under the cursor during the drag.
        NativeMethods.GetCursorPos(out _downPos);
        _downRegion = _region;
        // Capture keeps move and up events arriving once the cursor leaves the window.
        CaptureMouse();
        e.Handled = true;
    }

    private void OnMove(object s, MouseEventArgs e)
    {
        if (!_moving && _resizeDir is null) return;
        // A move with the left button up means the release was missed, so the gesture ends here.
        if (e.LeftButton != MouseButtonState.Pressed) { _moving = false; _resizeDir = null; return; }

        NativeMethods.GetCursorPos(out var p);
        // Deltas run from the mouse-down point and are applied to the saved region, so each step
        // recomputes from the start instead of accumulating.
        int dx = p.X - _downPos.X;
        int dy = p.Y - _downPos.Y;
        Rectangle start = _downRegion;
        Rectangle sb = CaptureService.VirtualScreenBounds();

        if (_moving)
        {
            // A move keeps the size and clamps the corner so the whole region stays on the virtual
            // screen; e.g. screen 0..1920, width 400, start left 100, dx 2000 gives x = 1520.
            int x = Math.Clamp(start.Left + dx, sb.Left, sb.Right - start.Width);
            int y = Math.Clamp(start.Top + dy, sb.Top, sb.Bottom - start.Height);
            _region = new Rectangle(x, y, start.Width, start.Height);
        }
        else
        {
            int left = start.Left, top = start.Top;
            int right = start.Right, bottom = start.Bottom;
            // The opposite edge stays fixed and the dragged edge may come no closer to it than
            // MinRegion.
            if (_resizeDir!.Contains('w')) left = Math.Min(left + dx, right - MinRegion);
            if (_resizeDir.Contains('e')) right = Math.Max(right + dx, left + MinRegion);
            if (_resizeDir.Contains('n')) top = Math.Min(top + dy, bottom - MinRegion);
            if (_resizeDir.Contains('s')) bottom = Math.Max(bottom + dy, top + MinRegion);

            // Never let the frame sit outside (or beyond) the captured screen.
            left = Math.Max(sb.Left, left);
            top = Math.Max(sb.Top, top);
            right = Math.Min(sb.Right, right);
            bottom = Math.Min(sb.Bottom, bottom);

            _region = new Rectangle(left, top, right - left, bottom - top);
        }

        // Placement and RegionChanged follow every move event, not only the release.
        ApplyBounds();
        RegionChanged?.Invoke();
    }

    private void OnUp(object s, MouseButtonEventArgs e)
    {
        if (!_moving && _resizeDir is null) return;
        _moving = false;
        _resizeDir = null;
        ReleaseMouseCapture();
    }

    private void LayoutHandles()
    {
        if (_locked) return;
        // Positions use the window's DIP size; the default arm is the w grip, at mid-height on the
        // left.
        double w = ActualWidth, h = ActualHeight;
        const double g = GripInset;
        foreach (Grip grip in _handles)
        {
            (double x, double y) = (grip.Tag as string) switch
            {
                "nw" => (g, g),
                "n" => (w / 2, g),
                "ne" => (w - g, g),
                "e" => (w - g, h / 2),
                "se" => (w - g, h - g),
                "s" => (w / 2, h - g),
                "sw" => (g, h - g),
                _ => (g, h / 2)
            };
            // Canvas offsets set the top-left corner, so half the grip size is subtracted to
            // centre it on the point.
            Canvas.SetLeft(grip, x - grip.Width / 2);
            Canvas.SetTop(grip, y - grip.Height / 2);
        }
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        _hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
        // No-activate and tool-window styles keep the frame from taking focus or appearing in the
        // task switcher.
        NativeMethods.AddExStyle(_hwnd,
            NativeMethods.WS_EX_NOACTIVATE | NativeMethods.WS_EX_TOOLWINDOW);
        // Excluding the window from capture keeps the outline out of screenshots and recordings of
        // the region beneath it.
        NativeMethods.SetWindowDisplayAffinity(_hwnd, NativeMethods.WDA_EXCLUDEFROMCAPTURE);
        ApplyBounds();
    }

    protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
    {
        base.OnDpiChanged(oldDpi, newDpi);
        // Queued through the dispatcher so it runs after the DPI change has been handled,
        // restoring the pixel placement.
        Dispatcher.BeginInvoke(ApplyBounds);
    }

    // The window extends this far beyond the region on every side, so the
    // border (inset by FrameMargin) is drawn just outside the recorded area.
    private const int WinPad = Pad + FrameMargin;
    // Grip centres sit this far in from the window edge, on the frame line.
    private const double GripInset = 5;

    private void ApplyBounds()
    {
        // Looks the handle up when _hwnd is not yet stored, and does nothing before a handle
        // exists.
        IntPtr h = _hwnd != IntPtr.Zero ? _hwnd : new System.Windows.Interop.WindowInteropHelper(this).Handle;
        if (h == IntPtr.Zero) return;

        // The region grown by WinPad on each side; e.g. region (100,100,400,300) gives a window at
        // (93,93) sized 414 by 314, topmost and not activated.
        NativeMethods.SetWindowPos(h, NativeMethods.HWND_TOPMOST,
            _region.Left - WinPad, _region.Top - WinPad,
            _region.Width + WinPad * 2, _region.Height + WinPad * 2,
            NativeMethods.SWP_NOACTIVATE | NativeMethods.SWP_SHOWWINDOW);
    }
}
