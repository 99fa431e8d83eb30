/*
 * Shows a frozen screenshot across the whole virtual desktop, dims everything except a dragged
 * rectangle, and then either reports that rectangle in physical desktop pixels (video mode) or
 * turns it into an in-place editing session. The mouse handlers form a small state machine driven
 * by _dragging, _editing, _reselecting and _resizeDir. The first drag ends in OnUp, which either
 * sets SelectedRegion and closes or calls EnterEditMode. While editing, dragging a handle or the
 * dimmed area changes _rect, and ApplyRect then re-syncs the box, hole, editor host, crop, handles
 * and both bars. Esc or a right click closes the window at any stage.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Calvotec.Services;
using Color = System.Windows.Media.Color;
using WpfPath = System.Windows.Shapes.Path;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using RectSize = System.Windows.Size;

namespace Calvotec.Windows;

// Fullscreen overlay: drag to select a region, then edit it inline, copy or upload;
// in video mode it only reports the selected region.
public class CaptureOverlayWindow : Window
{
    /// <summary>
    /// Stays null unless a video-mode drag of at least 4×4 DIPs finished; it is set just before
    /// Close, so callers read it after the window has closed.
    /// </summary>
    public System.Drawing.Rectangle? SelectedRegion { get; private set; }   // video mode result

    /// <summary>
    /// Shown stretched over the window, and also the source for every crop and for the DIP-to-pixel
    /// ratio in ToPixels.
    /// </summary>
    private readonly BitmapSource _screen;
    private readonly Canvas _root;
    private readonly Rectangle _selBox;
    /// <summary>
    /// The cut-out. With the EvenOdd fill rule, the area shared by _dimFull and _hole is left
    /// unfilled, so the selection shows undimmed.
    /// </summary>
    private readonly RectangleGeometry _hole;
    private readonly WpfPath _dim;
    /// <summary>
    /// Resized to the window on every SizeChanged so the dim always covers the whole overlay.
    /// </summary>
    private readonly RectangleGeometry _dimFull;
    private readonly Border _hint;
    /// <summary>
    /// Once set by the first drag or by edit mode, it keeps MoveHint from ever showing the hint
    /// again.
    /// </summary>
    private bool _hintDone;
    /// <summary>
    /// Read once in the constructor; used both to place the window and to offset the video region
    /// into desktop coordinates.
    /// </summary>
    private readonly System.Drawing.Rectangle _bounds;    // physical desktop bounds

    private Point _start;
    private bool _dragging;

    // -- unified selection/edit state --
    private bool _editing;
    /// <summary>
    /// True while a new selection is being dragged from the dim during edit mode; the new rect is
    /// only committed on mouse up.
    /// </summary>
    private bool _reselecting;
    /// <summary>
    /// Smallest width or height, in DIPs, that a handle resize leaves. Re-selecting only needs 4.
    /// </summary>
    private const double MinSel = 40;

    private Rect _rect;                       // selection in overlay DIPs
    /// <summary>
    /// Kept between ApplyRect calls so the editor can be told how far the crop origin moved.
    /// </summary>
    private Int32Rect _pxRect;                // selection in screen physical pixels
    private CroppedBitmap? _crop;             // source for the tools
    private EditorView? _editor;
    private Viewbox? _host;
    /// <summary>
    /// The Tag of the handle being dragged. Non-null means a resize is in progress; OnMove checks
    /// which of the letters n, s, e, w it contains.
    /// </summary>
    private string? _resizeDir;
    /// <summary>
    /// Snapshot taken at grab time, so each move applies the total delta from the start instead of
    /// accumulating per-move deltas.
    /// </summary>
    private Rect _resizeStart;
    private readonly List<Rectangle> _handles = new();
    private readonly bool _videoMode;

    public CaptureOverlayWindow(BitmapSource screen, bool videoMode = false)
    {
        _videoMode = videoMode;
        _screen = screen;
        // Captured before the window has a handle; ApplyPhysicalBounds cannot run until one
        // exists.
        _bounds = CaptureService.VirtualScreenBounds();

        WindowStartupLocation = WindowStartupLocation.Manual;
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        Topmost = true;
        AllowsTransparency = false;
        Background = Brushes.Black;
        Cursor = Cursors.Cross;

        var grid = new Grid();
        // Stretch.Fill maps screenshot pixels linearly onto window DIPs, which is the mapping
        // ToPixels relies on.
        grid.Children.Add(new System.Windows.Controls.Image
        {
            Source = _screen,
            Stretch = Stretch.Fill
        });

        // Full-screen dim with a hole around the selection. Real geometry, so it stays
        // non-transparent and still receives drags while dragging or re-selecting.
        _hole = new RectangleGeometry(new Rect(0, 0, 0, 0));
        var dimGeo = new GeometryGroup { FillRule = FillRule.EvenOdd };
        _dimFull = new RectangleGeometry(new Rect(0, 0, 0, 0));
        dimGeo.Children.Add(_dimFull);
        dimGeo.Children.Add(_hole);
        _dim = new WpfPath
        {
            Data = dimGeo,
            Fill = new SolidColorBrush(Color.FromArgb(64, 0, 0, 0))
        };
        grid.Children.Add(_dim);

        _root = new Canvas();
        // Not hit-testable, so presses reach the dim path or the editor underneath it.
        _selBox = new Rectangle
        {
            Stroke = Brushes.White,
            StrokeThickness = 1.5,
            StrokeDashArray = [4, 3],
            Visibility = Visibility.Collapsed,
            IsHitTestVisible = false
        };
        _root.Children.Add(_selBox);

        _hint = new Border
        {
            Background = new SolidColorBrush(Color.FromArgb(230, 30, 30, 34)),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(10, 5, 10, 5),
            IsHitTestVisible = false,
            Visibility = Visibility.Collapsed,
            Child = new TextBlock
            {
                Text = videoMode ? Strings.Current.SelectAreaVideo : Strings.Current.SelectArea,
                Foreground = Brushes.White,
                FontSize = 13
            }
        };
        // Z-index 20 keeps the hint above the handles (8) and the selection box (5).
        Canvas.SetZIndex(_hint, 20);
        _root.Children.Add(_hint);

        grid.Children.Add(_root);
        Content = grid;

        MouseLeftButtonDown += OnDown;
        MouseMove += OnMove;
        MouseLeftButtonUp += OnUp;
        // Closes without setting SelectedRegion, so a video-mode caller sees null.
        MouseRightButtonDown += (_, _) => Close();
        KeyDown += OnKey;
        SizeChanged += (_, e) =>
        {
            _dimFull.Rect = new Rect(0, 0, e.NewSize.Width, e.NewSize.Height);
        };
        Loaded += (_, _) =>
        {
            // Bounds are applied here as well as in OnSourceInitialized; the call does nothing
            // while there is no window handle.
            ApplyPhysicalBounds();
            MoveHint(Mouse.GetPosition(_root));   // show at once, don't wait for first mouse-move
        };
        MouseLeave += (_, _) => _hint.Visibility = Visibility.Collapsed;
    }

    // Follow the cursor until the first selection; hidden while editing/resizing/done.
    private void MoveHint(Point p)
    {
        // The hint is hidden in every state except idle before the first selection.
        if (_hintDone || _editing || _dragging || _reselecting)
        {
            _hint.Visibility = Visibility.Collapsed;
            return;
        }
        _hint.Visibility = Visibility.Visible;
        // Measuring with unlimited space yields the hint's natural size even before layout has
        // placed it.
        _hint.Measure(new RectSize(double.PositiveInfinity, double.PositiveInfinity));
        var s = _hint.DesiredSize;
        // Example: cursor at (1900, 500), hint 150 wide, window 1920 wide. x becomes 1918, and
        // 1918+150 exceeds 1916, so x flips to 1900−150−12 = 1738.
        double x = p.X + 18, y = p.Y + 22;
        // flip to the other side near the right/bottom edge so it stays visible
        if (x + s.Width > ActualWidth - 4) x = p.X - s.Width - 12;
        if (y + s.Height > ActualHeight - 4) y = p.Y - s.Height - 12;
        // Math.Max(0, …) keeps a flipped hint from going off the top or left edge.
        Canvas.SetLeft(_hint, Math.Max(0, x));
        Canvas.SetTop(_hint, Math.Max(0, y));
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        ApplyPhysicalBounds();
    }

    protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
    {
        base.OnDpiChanged(oldDpi, newDpi);
        // Re-assert physical bounds after the DPI change has settled, so the overlay
        // covers the whole desktop at the new scale (no black band when a screen's DPI changes).
        Dispatcher.BeginInvoke(new Action(ApplyPhysicalBounds));
    }

    /// <summary>
    /// Positions the window with SetWindowPos in physical pixels, so one rectangle spans monitors
    /// with different scales. The flags leave z-order and activation unchanged.
    /// </summary>
    private void ApplyPhysicalBounds()
    {
        var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
        if (hwnd == IntPtr.Zero) return;
        NativeMethods.SetWindowPos(hwnd, IntPtr.Zero,
            _bounds.Left, _bounds.Top, _bounds.Width, _bounds.Height,
            NativeMethods.SWP_NOZORDER | NativeMethods.SWP_NOACTIVATE);
    }

    private void OnDown(object sender, MouseButtonEventArgs e)
    {
        // In edit mode, only two press targets react: a resize handle or the dim path. Presses
        // anywhere else are left to the editor.
        if (_editing)
        {
            // grabbing a resize handle
            if (e.OriginalSource is FrameworkElement fe && fe.Tag is string dir
                && _handles.Contains(fe))
            {
                _resizeDir = dir;
                _resizeStart = _rect;
                _start = e.GetPosition(_root);
                // Pending text is committed first, because the crop and the editor layout change
                // as soon as the rect moves.
                _editor?.CommitPendingText();
                CaptureMouse();
                e.Handled = true;
                return;
            }
            // clicking the dim outside the selection → start a new selection
            if (ReferenceEquals(e.OriginalSource, _dim))
            {
                _editor?.CommitPendingText();
                _reselecting = true;
                _start = e.GetPosition(_root);
                _selBox.Visibility = Visibility.Visible;
                Canvas.SetLeft(_selBox, _start.X);
                Canvas.SetTop(_selBox, _start.Y);
                _selBox.Width = _selBox.Height = 0;
                _hole.Rect = new Rect(_start, _start);
                CaptureMouse();
                e.Handled = true;
            }
            return;
        }

        _dragging = true;
        _hintDone = true;
        _hint.Visibility = Visibility.Collapsed;
        _start = e.GetPosition(_root);
        _selBox.Visibility = Visibility.Visible;
        Canvas.SetLeft(_selBox, _start.X);
        Canvas.SetTop(_selBox, _start.Y);
        _selBox.Width = _selBox.Height = 0;
        _hole.Rect = new Rect(_start, _start);
        // Capture keeps move and up events coming to this window for the whole drag.
        CaptureMouse();
    }

    private void OnMove(object sender, MouseEventArgs e)
    {
        if (_resizeDir is not null)
        {
            // If the button was released without an OnUp reaching this window, the resize simply
            // ends here.
            if (e.LeftButton != MouseButtonState.Pressed) { _resizeDir = null; return; }
            var p = e.GetPosition(_root);
            double dx = p.X - _start.X, dy = p.Y - _start.Y;
            var r = _resizeStart;
            double l = r.Left, t = r.Top, right = r.Right, bottom = r.Bottom;
            // Example: start rect (100,100,200,150) with "se", dragged by dx = −250, gives right =
            // Max(50, 100+40) = 140, so the width stops at MinSel.
            if (_resizeDir.Contains('w')) l = Math.Min(l + dx, right - MinSel);
            if (_resizeDir.Contains('e')) right = Math.Max(right + dx, l + MinSel);
            if (_resizeDir.Contains('n')) t = Math.Min(t + dy, bottom - MinSel);
            if (_resizeDir.Contains('s')) bottom = Math.Max(bottom + dy, t + MinSel);
            // Clamps the edges to the window after the MinSel limits are applied.
            l = Math.Max(0, l); t = Math.Max(0, t);
            right = Math.Min(ActualWidth, right); bottom = Math.Min(ActualHeight, bottom);
            _rect = new Rect(l, t, right - l, bottom - t);
            ApplyRect();
            return;
        }

        if (_reselecting)
        {
            var p = e.GetPosition(_root);
            // Normalises the rectangle so dragging in any direction from _start works.
            double x1 = Math.Min(p.X, _start.X), y1 = Math.Min(p.Y, _start.Y);
            double w = Math.Abs(p.X - _start.X), h = Math.Abs(p.Y - _start.Y);
            _selBox.Width = w; _selBox.Height = h;
            Canvas.SetLeft(_selBox, x1); Canvas.SetTop(_selBox, y1);
            _hole.Rect = new Rect(x1, y1, w, h);
            return;
        }

        // The hint follows the cursor only before any drag.
        if (!_dragging && !_editing) MoveHint(e.GetPosition(_root));
        if (!_dragging || _editing) return;
        var cur = e.GetPosition(_root);
        double x = Math.Min(cur.X, _start.X);
        double y = Math.Min(cur.Y, _start.Y);
        double width = Math.Abs(cur.X - _start.X);
        double height = Math.Abs(cur.Y - _start.Y);
        _selBox.Width = width;
        _selBox.Height = height;
        Canvas.SetLeft(_selBox, x);
        Canvas.SetTop(_selBox, y);
        _hole.Rect = new Rect(x, y, width, height);
    }

    private void OnUp(object sender, MouseButtonEventArgs e)
    {
        if (_resizeDir is not null)
        {
            _resizeDir = null;
            ReleaseMouseCapture();
            return;
        }

        if (_reselecting)
        {
            _reselecting = false;
            ReleaseMouseCapture();
            // A re-selection smaller than 4×4 keeps the previous _rect. ApplyRect still runs and
            // restores the box and hole to it.
            if (_selBox.Width >= 4 && _selBox.Height >= 4)
                _rect = new Rect(Canvas.GetLeft(_selBox), Canvas.GetTop(_selBox),
                    _selBox.Width, _selBox.Height);
            ApplyRect();   // updates crop, tools placement and handles
            return;
        }

        if (!_dragging || _editing) return;
        _dragging = false;
        ReleaseMouseCapture();

        double x = Canvas.GetLeft(_selBox);
        double y = Canvas.GetTop(_selBox);
        double width = _selBox.Width;
        double height = _selBox.Height;
        // A click without a real drag closes the overlay with no result.
        if (width < 4 || height < 4) { Close(); return; }

        if (_videoMode)
        {
            // The pixel rect is relative to the window, whose origin is the desktop origin. For
            // example, a desktop starting at −1920 with px.X = 100 gives X = −1820.
            var px = ToPixels(new Rect(x, y, width, height));
            // physical pixels relative to the virtual desktop origin (window origin == desktop origin)
            SelectedRegion = new System.Drawing.Rectangle(
                _bounds.Left + px.X, _bounds.Top + px.Y, px.Width, px.Height);
            Close();
            return;
        }

        EnterEditMode(x, y, width, height);
    }

    // After drawing a selection, switch to edit mode in place: tools appear, the selection
    // gets resize handles, and the overlay stays open until the editor finishes or Esc.
    private void EnterEditMode(double x, double y, double w, double h)
    {
        _editing = true;
        _hintDone = true;
        _hint.Visibility = Visibility.Collapsed;
        Cursor = Cursors.Arrow;
        _rect = new Rect(x, y, w, h);
        // _pxRect records the first pixel rect; ApplyRect later measures crop shifts against it.
        _pxRect = ToPixels(_rect);
        _crop = new CroppedBitmap(_screen, _pxRect);
        _editor = new EditorView(_crop);
        // When the editor raises Finished, the whole overlay closes.
        _editor.Finished += Close;

        // The Viewbox with Stretch.Fill scales the editor surface to exactly the selection's DIP
        // size.
        _host = new Viewbox { Width = w, Height = h, Stretch = Stretch.Fill, Child = _editor.Surface };
        Canvas.SetLeft(_host, x);
        Canvas.SetTop(_host, y);
        _root.Children.Add(_host);
        // Z-index 5 keeps the dashed box above the host (default 0) but below the handles (8) and
        // the hint (20).
        Canvas.SetZIndex(_selBox, 5);
        _root.Children.Add(_editor.ToolsBar);
        _root.Children.Add(_editor.ActionsBar);
        PlaceBar(_editor.ToolsBar, x, y, w, h, below: true);
        PlaceBar(_editor.ActionsBar, x, y, w, h, below: false);
        AddHandles();
    }

    private void AddHandles()
    {
        // Each handle's Tag is its direction string, which OnDown stores and OnMove checks for n,
        // s, e and w.
        foreach (var dir in new[] { "nw", "n", "ne", "e", "se", "s", "sw", "w" })
        {
            var handle = new Rectangle
            {
                Width = 10,
                Height = 10,
                RadiusX = 2,
                RadiusY = 2,
                Fill = Brushes.White,
                Stroke = new SolidColorBrush(Color.FromRgb(45, 45, 50)),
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
            Canvas.SetZIndex(handle, 8);
            _root.Children.Add(handle);
            _handles.Add(handle);
        }
        LayoutHandles();
    }

    private void LayoutHandles()
    {
        // Centers each 10×10 handle on its corner or edge midpoint. The default arm covers "w".
        foreach (var handle in _handles)
        {
            (double cx, double cy) = (handle.Tag as string) switch
            {
                "nw" => (_rect.Left, _rect.Top),
                "n" => (_rect.Left + _rect.Width / 2, _rect.Top),
                "ne" => (_rect.Right, _rect.Top),
                "e" => (_rect.Right, _rect.Top + _rect.Height / 2),
                "se" => (_rect.Right, _rect.Bottom),
                "s" => (_rect.Left + _rect.Width / 2, _rect.Bottom),
                "sw" => (_rect.Left, _rect.Bottom),
                _ => (_rect.Left, _rect.Top + _rect.Height / 2)
            };
            Canvas.SetLeft(handle, cx - handle.Width / 2);
            Canvas.SetTop(handle, cy - handle.Height / 2);
        }
    }

    private void ApplyRect()
    {
        _selBox.Width = _rect.Width;
        _selBox.Height = _rect.Height;
        Canvas.SetLeft(_selBox, _rect.X);
        Canvas.SetTop(_selBox, _rect.Y);
        _hole.Rect = _rect;
        // The null-forgiving use relies on ApplyRect running only in edit mode, where the resize
        // and re-select paths live.
        _host!.Width = _rect.Width;
        _host.Height = _rect.Height;
        Canvas.SetLeft(_host, _rect.X);
        Canvas.SetTop(_host, _rect.Y);

        // A new crop is cut for every change. Relayout receives the old pixel origin minus the new
        // one: old (200,150) and new (180,150) give (20,0). _pxRect must be updated only after
        // this call.
        var newPx = ToPixels(_rect);
        _crop = new CroppedBitmap(_screen, newPx);
        _editor?.Relayout(_crop, _pxRect.X - newPx.X, _pxRect.Y - newPx.Y);
        _pxRect = newPx;

        LayoutHandles();
        PlaceBar(_editor!.ToolsBar, _rect.X, _rect.Y, _rect.Width, _rect.Height, below: true);
        PlaceBar(_editor.ActionsBar, _rect.X, _rect.Y, _rect.Width, _rect.Height, below: false);
    }

    // Overlay DIP rect → screen physical pixel rect (clamped), used for cropping and the video region.
    private Int32Rect ToPixels(Rect r)
    {
        // The ratio of bitmap pixels to canvas DIPs. Example: 3840 px over 1920 DIPs gives sx = 2,
        // so X = 100.4 becomes 201.
        double sx = _screen.PixelWidth / _root.ActualWidth;
        double sy = _screen.PixelHeight / _root.ActualHeight;
        // Clamps keep the origin inside the bitmap and the size between 1 and the remaining width
        // or height, so CroppedBitmap always gets a valid rect.
        int x = Math.Clamp((int)Math.Round(r.X * sx), 0, _screen.PixelWidth - 1);
        int y = Math.Clamp((int)Math.Round(r.Y * sy), 0, _screen.PixelHeight - 1);
        int pw = Math.Clamp((int)Math.Round(r.Width * sx), 1, _screen.PixelWidth - x);
        int ph = Math.Clamp((int)Math.Round(r.Height * sy), 1, _screen.PixelHeight - y);
        return new Int32Rect(x, y, pw, ph);
    }

    // Sit a bar centered under the selection (or beside it), flipping if no room, clamped on screen.
    private void PlaceBar(UIElement bar, double x, double y, double w, double h, bool below)
    {
        bar.Measure(new RectSize(double.PositiveInfinity, double.PositiveInfinity));
        var s = bar.DesiredSize;
        double cw = ActualWidth, ch = ActualHeight;
        double bx, by;
        if (below)
        {
            // The tools bar is centered under the selection and 8 DIPs below it.
            bx = x + (w - s.Width) / 2;
            by = y + h + 8;
            if (by + s.Height > ch - 8) by = y - s.Height - 8;   // flip above if no room
        }
        else
        {
            by = y + h / 2 - s.Height / 2;
            bx = x + w + 8;
            if (bx + s.Width > cw - 8) bx = x - s.Width - 8;     // flip to the left if no room
        }
        // Math.Max(8, …) keeps the upper bound from dropping below 8 when the bar is wider than
        // the window, since Math.Clamp rejects min greater than max.
        bx = Math.Clamp(bx, 8, Math.Max(8, cw - s.Width - 8));
        by = Math.Clamp(by, 8, Math.Max(8, ch - s.Height - 8));
        Canvas.SetLeft(bar, bx);
        Canvas.SetTop(bar, by);
    }

    private void OnKey(object sender, KeyEventArgs e)
    {
        // Escape closes from any state, including before a selection exists.
        if (e.Key == Key.Escape) { Close(); return; }
        if (!_editing || _editor is null) return;
        var mods = Keyboard.Modifiers;
        // Modifiers are compared for exact equality, so Ctrl+Shift+Z never matches the plain
        // Ctrl+Z branch. Both Ctrl+Shift+Z and Ctrl+Y redo.
        if (e.Key == Key.Enter && mods == ModifierKeys.None) _editor.Upload();
        else if (e.Key == Key.C && mods == ModifierKeys.Control
                 && Keyboard.FocusedElement is not TextBox) _editor.Copy();  // let TextBox handle its own ctrl+c
        else if (e.Key == Key.Z && mods == (ModifierKeys.Control | ModifierKeys.Shift)) _editor.Redo();
        else if (e.Key == Key.Z && mods == ModifierKeys.Control) _editor.Undo();
        else if (e.Key == Key.Y && mods == ModifierKeys.Control) _editor.Redo();
    }
}
