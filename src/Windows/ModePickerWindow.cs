/*
 * Shows a borderless, transparent, topmost popup with a horizontal row of icon tiles for photo,
 * video and an optional rulers toggle. Once loaded, it places itself next to the mouse cursor and
 * takes activation. It closes when a tile is clicked, when it loses activation, or when Escape is
 * pressed. Every close path goes through the _closing flag, which Dismiss and OnClosing share, so
 * Close runs at most once. Placement works in native screen coordinates and runs again after a DPI
 * change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Calvotec.Services;
using Point = System.Windows.Point;

namespace Calvotec.Windows;

/// <summary>
/// Small tile picker: plain icon tiles in one light card that grows horizontally as modes
/// are added. Every tile closes the popup when clicked.
/// </summary>
public class ModePickerWindow : Window
{
    /// <summary>
    /// Set by both Dismiss and OnClosing, so a close started elsewhere also stops later Deactivated
    /// or Escape handlers from calling Close.
    /// </summary>
    private bool _closing;

    /// <summary>
    /// onRulers receives the toggled value, not the value that was passed in as rulersOn.
    /// </summary>
    public ModePickerWindow(Action onPhoto, Action onVideo, bool showRulers, bool rulersOn, Action<bool> onRulers)
    {
        var s = Strings.Current;
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        AllowsTransparency = true;
        Background = Brushes.Transparent;
        ShowInTaskbar = false;
        Topmost = true;
        // The window size follows the tile row, so each added tile widens it, and Place reads the
        // resulting size.
        SizeToContent = SizeToContent.WidthAndHeight;
        WindowStartupLocation = WindowStartupLocation.Manual;

        var stack = new StackPanel { Orientation = Orientation.Horizontal };
        // Dismiss runs before the callback, so the popup is already closing when the chosen action
        // starts.
        stack.Children.Add(MakeCard("camera", s.TrayCapture, () => { Dismiss(); onPhoto(); }));
        stack.Children.Add(MakeCard("video", s.ModeVideo, () => { Dismiss(); onVideo(); }));
        if (showRulers)
        {
            var on = rulersOn;   // local toggle state — the host doesn't reopen this popup
            stack.Children.Add(MakeCard("ruler", s.TrayRulers, () =>
            {
                // The state flips before the callback. For example, rulersOn true gives
                // onRulers(false).
                on = !on;
                Dismiss();
                onRulers(on);
            }, () => on));
        }

        // The 12-unit margin leaves transparent room inside the window for the drop shadow, which
        // would otherwise be clipped at the window's edge.
        var panel = new Border
        {
            Margin = new Thickness(12),
            Padding = new Thickness(4),
            CornerRadius = new CornerRadius(14),
            Background = new SolidColorBrush(Panel),
            BorderThickness = new Thickness(0),
            Effect = new DropShadowEffect
            {
                BlurRadius = 16,
                ShadowDepth = 2,
                Opacity = 0.25,
                Color = Colors.Black,
            },
            Child = stack,
        };
        Content = panel;

        // Place needs the native handle and the final size, which both exist by Loaded. Activate
        // makes a later click elsewhere raise Deactivated.
        Loaded += (_, _) => { Place(); Activate(); };
        Deactivated += (_, _) => Dismiss();
        KeyDown += (_, e) => { if (e.Key == Key.Escape) Dismiss(); };
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        // Covers closes that do not go through Dismiss.
        _closing = true;
        base.OnClosing(e);
    }

    /// <summary>Idempotent close: a second Close() call on an already-closing window throws.</summary>
    private void Dismiss()
    {
        if (_closing) return;
        _closing = true;
        Close();
    }

    protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
    {
        base.OnDpiChanged(oldDpi, newDpi);
        // Deferred to the dispatcher so layout at the new DPI can settle before the window
        // rectangle is read.
        Dispatcher.BeginInvoke(Place);
    }

    private static readonly Color Panel = Colors.White;
    private static readonly Color Card = Colors.White;
    private static readonly Color CardHover = Color.FromRgb(238, 240, 244);
    private static readonly Color IconColor = Color.FromRgb(75, 85, 99);
    private static readonly Color CardOn = Color.FromRgb(219, 234, 254);
    private static readonly Color IconOn = Color.FromRgb(37, 99, 235);

    /// <summary>Borderless tile. <paramref name="isOn"/> marks a toggle pref being on (tinted blue).</summary>
    private static FrameworkElement MakeCard(string icon, string tip, Action onClick, Func<bool>? isOn = null)
    {
        // Each tile owns its own two brushes, and Paint mutates their colours, so the Border and
        // the glyph keep referencing the same objects.
        var bg = new SolidColorBrush(Card);
        var fg = new SolidColorBrush(IconColor);
        void Paint(bool hovering)
        {
            // A null isOn means the tile is never on, and the on state takes priority over hover.
            var on = isOn?.Invoke() == true;
            bg.Color = on ? CardOn : hovering ? CardHover : Card;
            fg.Color = on ? IconOn : IconColor;
        }

        // Only a stroke is passed, and Icons.Get would also use it as the fill for filled glyphs.
        var glyph = Icons.Get(icon, 20, fg);
        var card = new Border
        {
            Width = 44,
            Height = 44,
            Margin = new Thickness(3),
            CornerRadius = new CornerRadius(10),
            Background = bg,
            Cursor = Cursors.Hand,
            ToolTip = tip,
            Child = glyph,
        };
        ((FrameworkElement)glyph).HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
        ((FrameworkElement)glyph).VerticalAlignment = System.Windows.VerticalAlignment.Center;
        Paint(false);
        card.MouseEnter += (_, _) => Paint(true);
        card.MouseLeave += (_, _) => Paint(false);
        card.MouseLeftButtonUp += (_, _) =>
        {
            onClick();
            // The pointer is still over the tile, so it repaints as hovering, and a toggle tile at
            // once shows its new on state.
            Paint(true);
        };
        return card;
    }

    /// <summary>Above the cursor when it is in the lower half of the work area, below it otherwise,
    /// nudged into the work area.</summary>
    private void Place()
    {
        var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
        // The handle is zero before the native window exists, and placement is then skipped.
        if (hwnd == IntPtr.Zero || !NativeMethods.GetWindowRect(hwnd, out var r))
        {
            return;
        }

        // The window rectangle, cursor and work area all come from native or WinForms calls, so
        // they share screen coordinates rather than WPF units.
        var w = r.Right - r.Left;
        var h = r.Bottom - r.Top;
        NativeMethods.GetCursorPos(out var cursor);
        var area = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point(cursor.X, cursor.Y)).WorkingArea;
        var x = cursor.X - w / 2;
        // For example, with a work area top of 0 and height 1040, a cursor at y 700 is past 520,
        // so the popup goes above it at 700 − h − 8.
        var y = cursor.Y > area.Top + (area.Height / 2) ? cursor.Y - h - 8 : cursor.Y + 8;
        // Math.Max keeps the maximum at or above the minimum, since Math.Clamp throws when max <
        // min, as it would for a window wider than the area. For example, with an area of 0–1920,
        // w 180 and cursor x 1900, x becomes 1810 and is clamped to 1740.
        x = Math.Clamp(x, area.Left, Math.Max(area.Left, area.Right - w));
        y = Math.Clamp(y, area.Top, Math.Max(area.Top, area.Bottom - h));
        // SWP_NOSIZE makes SetWindowPos ignore the zero width and height, and HWND_TOPMOST keeps
        // the popup above other windows.
        NativeMethods.SetWindowPos(hwnd, NativeMethods.HWND_TOPMOST, x, y, 0, 0, NativeMethods.SWP_NOSIZE);
    }
}
