/*
 * Lets the user annotate a captured bitmap and then export the result. The bitmap fills a Grid
 * sized one unit per pixel, and a transparent Canvas on top takes mouse input. OnDown, OnMove and
 * OnUp turn each drag into a shape that is kept as one undo step. The Text tool instead opens a
 * TextBox, which is later swapped for a TextBlock. Save, Copy, Upload and the two OCR paths all
 * call Flatten, which first commits any pending text and then renders the Grid at the source pixel
 * size.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Calvotec.Services;

namespace Calvotec.Windows;

/// <summary>
/// An inline editor for a capture: the frozen screenshot with an annotation layer on top,
/// a round tools bar and a vertical actions bar.
/// When the area is relaid out, the annotations are shifted with a RenderTransform.
/// </summary>
public class EditorView
{
    /// <summary>
    /// One undo or redo step. Every entry made here comes from CommitAdd and holds a single
    /// element, but Undo and Redo walk the whole list.
    /// </summary>
    private sealed record UndoEntry(List<UIElement> Elements);

    /// <summary>
    /// The bitmap whose pixel size Flatten renders at. Relayout replaces it together with the shown
    /// image.
    /// </summary>
    private BitmapSource _source;

    /// <summary>
    /// Holds every committed annotation, plus the draft and any open TextBox. Undo and Redo add and
    /// remove its children directly.
    /// </summary>
    private readonly Canvas _paint;
    private readonly Grid _surface;
    private readonly Image _surfaceImage;

    /// <summary>
    /// Pen is the starting tool. ToolButton checks the button whose tool equals this value when the
    /// bar is built.
    /// </summary>
    private Tool _tool = Tool.Pen;
    /// <summary>
    /// Red default, used only when the saved color string fails to parse in the constructor.
    /// </summary>
    private System.Windows.Media.Color _strokeColor =
        System.Windows.Media.Color.FromRgb(0xF4, 0x43, 0x36);
    /// <summary>
    /// Overwritten by the saved value. BuildToolsPanel resets it to 3 if that value is not one of
    /// the combo box choices.
    /// </summary>
    private double _strokeThickness = 3;

    /// <summary>Undo/redo stack — one step = one drawn shape.</summary>
    private readonly Stack<UndoEntry> _undo = new();
    /// <summary>
    /// Steps removed by Undo, waiting for Redo. CommitAdd clears it, so a new shape ends any redo
    /// history.
    /// </summary>
    private readonly Stack<UndoEntry> _redo = new();
    /// <summary>
    /// Assigned in BuildToolsPanel. SetEnabled skips null, so UpdateUndoButtons does nothing
    /// harmful if it runs before they exist.
    /// </summary>
    private Button _undoBtn, _redoBtn, _colorBtn;

    /// <summary>
    /// Where the press happened. It is the first polyline point, the arrow's tail and the fixed
    /// corner for rectangle, ellipse and blur drags.
    /// </summary>
    private Point _dragStart;
    /// <summary>
    /// Non-null only between OnDown and OnUp for drawing tools. OnMove and OnUp do nothing while it
    /// is null.
    /// </summary>
    private Shape? _draft;

    /// <summary>
    /// At most one TextBox is open at a time. It is committed by the next press, Enter, Flatten or
    /// CommitPendingText.
    /// </summary>
    private TextBox? _activeTextBox;

    public Grid Surface => _surface;
    public Border ToolsBar { get; }
    public Border ActionsBar { get; }

    /// <summary>
    /// Raised after a save, a copy, a successful upload, or Cancel.
    /// </summary>
    public event Action? Finished;

    public EditorView(BitmapSource image)
    {
        _source = image;
        var s = Strings.Current;

        // the user's last color/thickness (persisted in settings) — a fast start
        var saved = App.Settings.Data;
        // Any failure to parse or cast the saved string leaves the default color in place.
        try
        {
            _strokeColor = (System.Windows.Media.Color)
                System.Windows.Media.ColorConverter.ConvertFromString(saved.StrokeColor);
        }
        catch { }
        // Taken as saved; BuildToolsPanel checks it against the thickness choices.
        _strokeThickness = saved.StrokeThickness;

        // surface = the capture area 1:1 in device px; the image stretches over it
        _surface = new Grid { Width = image.PixelWidth, Height = image.PixelHeight, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, ClipToBounds = true };
        _surfaceImage = new Image { Source = image, Stretch = System.Windows.Media.Stretch.Fill };
        _surface.Children.Add(_surfaceImage);

        // A Transparent background, unlike none, makes the empty canvas hit-testable, so presses
        // anywhere over the image reach OnDown.
        _paint = new Canvas
        {
            Width = image.PixelWidth,
            Height = image.PixelHeight,
            Background = System.Windows.Media.Brushes.Transparent,
            Cursor = System.Windows.Input.Cursors.Cross,
        };
        _surface.Children.Add(_paint);

        // BuildToolsPanel reads _tool, _strokeColor and _strokeThickness, so the saved values must
        // be loaded before this.
        ToolsBar = RoundBar(BuildToolsPanel(s));
        ActionsBar = RoundBar(BuildActionsPanel(s));

        // All drawing goes through these three handlers on the paint layer.
        _paint.MouseLeftButtonDown += OnDown;
        _paint.MouseMove += OnMove;
        _paint.MouseLeftButtonUp += OnUp;
    }

    // ---------- UI building ----------

    private void SaveStroke()
    {
        // Stores the color as #RRGGBB without alpha. The default F4,43,36 becomes "#F44336".
        var d = App.Settings.Data;
        d.StrokeColor = $"#{_strokeColor.R:X2}{_strokeColor.G:X2}{_strokeColor.B:X2}";
        d.StrokeThickness = _strokeThickness;
        // A failed settings write is ignored, so drawing carries on.
        try { App.Settings.Save(); } catch { }
    }

    private StackPanel BuildToolsPanel(Strings s)
    {
        var bar = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };

        // Builds one tool toggle. Checking it selects the tool, highlights it and unchecks the
        // rest through UncheckOthers. When another tool is chosen, the old button's Unchecked
        // handler runs while the new one is already checked, so it does not re-check itself.
        ToggleButton ToolButton(string icon, string tip, Tool tool)
        {
            var b = new ToggleButton
            {
                Content = Icons.Get(icon, 13, IconDark),
                ToolTip = tip,
                IsChecked = tool == _tool,
            };
            StyleBarButton(b, new Thickness(2, 0, 2, 0));
            // Handlers are attached after the initializer sets IsChecked, so the starting tool
            // never raises Checked.
            b.Checked += (_, _) =>
            {
                _tool = tool;
                b.Background = AccentSoft;
                UncheckOthers(bar, b);
            };
            // A click on the checked tool unchecks it, finds no checked button left and checks it
            // again. That keeps exactly one tool active.
            b.Unchecked += (_, _) =>
            {
                b.Background = ButtonBg;
                // a click on the checked tool must not leave the bar without one
                if (!bar.Children.OfType<ToggleButton>().Any(t => t.IsChecked == true))
                    b.IsChecked = true;
            };
            // The start highlight is set by hand, because Checked never fired for the initial
            // value.
            if (b.IsChecked == true) b.Background = AccentSoft;
            return b;
        }

        // selectable tools; exactly one is checked
        bar.Children.Add(ToolButton("arrow", s.ToolArrow, Tool.Arrow));
        bar.Children.Add(ToolButton("line", s.ToolLine, Tool.Line));
        bar.Children.Add(ToolButton("square", s.ToolRect, Tool.Rect));
        bar.Children.Add(ToolButton("circle", s.ToolEllipse, Tool.Ellipse));
        bar.Children.Add(ToolButton("pencil", s.ToolPen, Tool.Pen));
        bar.Children.Add(ToolButton("marker", s.ToolMarker, Tool.Marker));
        bar.Children.Add(ToolButton("text", s.ToolText, Tool.Text));
        bar.Children.Add(ToolButton("blur", s.ToolBlur, Tool.Blur));

        bar.Children.Add(SepH());

        // thickness is a ComboBox with a line sample in each row
        var samples = new List<Rectangle>();
        var thick = new ComboBox
        {
            Width = 66,
            ToolTip = s.ToolThickness,
            VerticalContentAlignment = VerticalAlignment.Center,
            Margin = new Thickness(2, 0, 2, 0),
        };

        // The 1.0 makes this a double[], so each Tag boxes a double that the pattern at
        // SelectionChanged can match. Each sample's height equals its value, showing the real line
        // width.
        foreach (var t in new[] { 1.0, 2, 3, 4, 6, 8 })
        {
            var line = new Rectangle { Width = 14, Height = t, Fill = new SolidColorBrush(_strokeColor), VerticalAlignment = VerticalAlignment.Center };
            samples.Add(line);
            var item = new ComboBoxItem { Tag = t };
            var row = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            row.Children.Add(new TextBlock { Text = t.ToString(), FontSize = 11, Foreground = IconDark, Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center });
            row.Children.Add(line);
            item.Content = row;
            thick.Items.Add(item);
            // Exact comparison, so a saved 5 matches no row.
            if (t == _strokeThickness) thick.SelectedItem = item;
        }
        // With no match, row index 2 (value 3) is chosen and the field is set to 3. This reset is
        // persisted only on the next SaveStroke.
        if (thick.SelectedItem == null) { thick.SelectedIndex = 2; _strokeThickness = 3; }
        // Attached after the initial selection, so building the box does not write the settings.
        thick.SelectionChanged += (_, _) =>
        {
            // Each choice is stored and saved at once, and applies only to shapes drawn after it.
            if (thick.SelectedItem is ComboBoxItem it && it.Tag is double d)
            {
                _strokeThickness = d;
                SaveStroke();
            }
        };
        bar.Children.Add(thick);

        // color — a dot + a popup with a palette and a custom button
        _colorBtn = new Button { Content = Dot(_strokeColor), ToolTip = s.ToolColor };
        StyleBarButton(_colorBtn, new Thickness(2, 0, 2, 0));

        var palettePanel = new StackPanel();
        // Opens below the button and closes on any click outside it, since StaysOpen is false.
        Popup colorPopup = BarPopup(_colorBtn, palettePanel, System.Windows.Controls.Primitives.PlacementMode.Bottom);

        // Updates the stroke color, persists it, refreshes the button dot and every thickness
        // sample, and closes the palette. Shapes already drawn keep their own brushes, because
        // StrokeBrush makes a new brush each time.
        void SetColor(System.Windows.Media.Color c)
        {
            _strokeColor = c;
            SaveStroke();
            _colorBtn.Content = Dot(c);
            var brush = new SolidColorBrush(c);
            foreach (var sample in samples) sample.Fill = brush;
            colorPopup.IsOpen = false;
        }

        // Each swatch is 28 wide plus 2+2 margin, which is 32. So 192 fits six per row, and the
        // twelve palette colors form two rows.
        var grid = new WrapPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Width = 192, Margin = new Thickness(4) };
        foreach (var c in Palette)
        {
            var swatch = new Button { Width = 28, Height = 28, Margin = new Thickness(2), Padding = new Thickness(0), Background = System.Windows.Media.Brushes.Transparent, BorderThickness = new Thickness(0), Cursor = System.Windows.Input.Cursors.Hand, Content = Dot(c, 18) };
            swatch.Click += (_, _) => SetColor(c);
            grid.Children.Add(swatch);
        }
        palettePanel.Children.Add(grid);
        palettePanel.Children.Add(new Border { Height = 1, Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xDD, 0xDD, 0xE0)), Margin = new Thickness(4, 2, 4, 2) });
        var custom = MenuRow(s.ToolColorCustom);
        // The popup is closed before the modal WinForms dialog opens. Alpha is dropped both ways,
        // since colors pass through R, G and B only.
        custom.MouseLeftButtonDown += (_, _) =>
        {
            colorPopup.IsOpen = false;
            using var dlg = new System.Windows.Forms.ColorDialog { FullOpen = true, Color = System.Drawing.Color.FromArgb(_strokeColor.R, _strokeColor.G, _strokeColor.B) };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                SetColor(System.Windows.Media.Color.FromRgb(dlg.Color.R, dlg.Color.G, dlg.Color.B));
        };
        palettePanel.Children.Add(custom);

        // The color button only opens the popup; choosing a swatch or the custom row does the
        // rest.
        _colorBtn.Click += (_, _) => colorPopup.IsOpen = true;
        bar.Children.Add(_colorBtn);
        bar.Children.Add(colorPopup);

        bar.Children.Add(SepH());

        // undo, redo
        _undoBtn = Act("undo", s.EditorUndo, Undo, new Thickness(2, 0, 2, 0));
        _redoBtn = Act("redo", s.EditorRedo, Redo, new Thickness(2, 0, 2, 0));
        bar.Children.Add(_undoBtn);
        bar.Children.Add(_redoBtn);
        // Both stacks are empty here, so both buttons start disabled and dimmed.
        UpdateUndoButtons();

        return bar;
    }

    private StackPanel BuildActionsPanel(Strings s)
    {
        var margin = new Thickness(0, 2, 0, 2);
        var bar = new StackPanel { Orientation = System.Windows.Controls.Orientation.Vertical };
        // Upload returns a Task, which the click handler discards. It is the accented primary
        // button.
        bar.Children.Add(Act("upload", s.EditorUpload, () => _ = Upload(), margin, true));
        bar.Children.Add(Act("save", s.EditorSave, Save, margin));
        bar.Children.Add(Act("copy", s.EditorCopy, Copy, margin));
        BuildOcrButton(bar, s, margin);
        bar.Children.Add(new Separator { Margin = new Thickness(0, 4, 0, 4) });
        // Cancel only raises Finished; nothing is exported.
        bar.Children.Add(Act("x", s.EditorCancel, () => Finished?.Invoke(), margin));
        return bar;
    }

    /// <summary>
    /// OCR — a popup button with the recognition choice: mixed ru+en through Tesseract
    /// (the default, in bold) and a single language through the Windows API.
    /// </summary>
    private void BuildOcrButton(StackPanel bar, Strings s, Thickness margin)
    {
        // The menu opens to the left of the button, since this bar is vertical.
        var btn = new Button { Content = Icons.Get("ocr", 13, IconDark), ToolTip = s.ToolOcr };
        StyleBarButton(btn, margin);

        var panel = new StackPanel();
        var popup = BarPopup(btn, panel, System.Windows.Controls.Primitives.PlacementMode.Left);

        // Each row closes the popup before running its action. OcrWinrt's Task is discarded, and
        // its errors are handled inside it.
        void Item(string h, Action act, bool bold = false)
        {
            var row = MenuRow(h, bold);
            row.MouseLeftButtonDown += (_, _) => { popup.IsOpen = false; act(); };
            panel.Children.Add(row);
        }
        Item(s.ToolOcrMixed, OcrTesseract, bold: true);
        Item(s.ToolOcrRu, () => OcrWinrt("ru"));
        Item(s.ToolOcrEn, () => OcrWinrt("en"));

        btn.Click += (_, _) => popup.IsOpen = true;
        bar.Children.Add(btn);
        bar.Children.Add(popup);
    }

    /// <summary>
    /// A primary button gets a white icon on the Accent fill. All others get a dark icon on white.
    /// </summary>
    private Button Act(string icon, string tip, Action act, Thickness margin, bool primary = false)
    {
        var btn = new Button
        {
            Content = Icons.Get(icon, 13, primary ? System.Windows.Media.Brushes.White : IconDark),
            ToolTip = tip,
        };
        StyleBarButton(btn, margin);
        if (primary) btn.Background = Accent;
        btn.Click += (_, _) => act();
        return btn;
    }

    /// <summary>
    /// Only toggle buttons are affected; the combo box, plain buttons and dividers are skipped.
    /// </summary>
    private static void UncheckOthers(Panel bar, System.Windows.Controls.Primitives.ToggleButton except)
    {
        foreach (var ch in bar.Children)
            if (ch is System.Windows.Controls.Primitives.ToggleButton t && !ReferenceEquals(t, except))
                t.IsChecked = false;
    }

    /// <summary>
    /// Gives every bar button the same 28x24 flat look, with no border and no padding.
    /// </summary>
    private static void StyleBarButton(System.Windows.Controls.Primitives.ButtonBase b, Thickness margin)
    {
        b.Width = 28;
        b.Height = 24;
        b.Margin = margin;
        b.Padding = new Thickness(0);
        b.Background = ButtonBg;
        b.Foreground = IconDark;
        b.BorderThickness = new Thickness(0);
    }

    /// <summary>
    /// Text size grows with thickness: 1 gives 12, 3 gives 20, 8 gives 40.
    /// </summary>
    private double TextSize() => 8 + _strokeThickness * 4;

    /// <summary>
    /// The grey outline keeps the white swatch visible against the white bar.
    /// </summary>
    private static Ellipse Dot(System.Windows.Media.Color c, double size = 14) => new()
    {
        Width = size,
        Height = size,
        Fill = new SolidColorBrush(c),
        Stroke = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xCD, 0xCD, 0xD2)),
        StrokeThickness = 1,
    };

    /// <summary>
    /// AllowsTransparency lets the rounded corners and shadow of RoundBar show over what is behind
    /// the popup.
    /// </summary>
    private static Popup BarPopup(FrameworkElement anchor, Panel content,
        System.Windows.Controls.Primitives.PlacementMode where)
        => new()
        {
            PlacementTarget = anchor,
            Placement = where,
            StaysOpen = false,
            AllowsTransparency = true,
            Child = RoundBar(content),
        };

    /// <summary>A single-line option in a popup menu with the hover highlight.</summary>
    private static Border MenuRow(string text, bool bold = false)
    {
        // The Transparent background makes the whole padded row react to hover and clicks, not
        // just the text.
        var row = new Border
        {
            Padding = new Thickness(14, 6, 14, 6),
            Background = System.Windows.Media.Brushes.Transparent,
            Cursor = System.Windows.Input.Cursors.Hand,
            Child = new TextBlock
            {
                Text = text,
                FontSize = 12,
                FontWeight = bold ? FontWeights.Bold : FontWeights.Normal,
                Foreground = IconDark,
            },
        };
        row.MouseEnter += (_, _) => row.Background = AccentSoft;
        row.MouseLeave += (_, _) => row.Background = System.Windows.Media.Brushes.Transparent;
        return row;
    }

    /// <summary>A thin vertical divider between groups in the bar.</summary>
    private static Border SepH() => new()
    {
        Width = 1,
        Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xDD, 0xDD, 0xE0)),
        VerticalAlignment = VerticalAlignment.Stretch,
        Margin = new Thickness(6, 3, 6, 3),
    };

    /// <summary>
    /// The bar container: white, rounded, with a soft shadow.
    /// </summary>
    private static Border RoundBar(Panel panel)
    {
        // Alpha 0xFC is almost fully opaque white.
        return new Border
        {
            Child = panel,
            CornerRadius = new CornerRadius(10),
            Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0xFC, 0xFF, 0xFF, 0xFF)),
            Padding = new Thickness(4),
            Effect = new DropShadowEffect { BlurRadius = 12, ShadowDepth = 2, Opacity = 0.4, Color = System.Windows.Media.Colors.Black },
        };
    }

    // ---------- undo/redo ----------

    private void CommitAdd(UIElement el)
    {
        // The element must already be on the paint layer. Any new step clears the redo history.
        _undo.Push(new UndoEntry(new List<UIElement> { el }));
        _redo.Clear();
        UpdateUndoButtons();
    }

    internal void Undo()
    {
        // Pops the newest step, takes its elements off the canvas and keeps them for Redo.
        if (_undo.Count == 0) return;
        var e = _undo.Pop();
        foreach (var el in e.Elements) _paint.Children.Remove(el);
        _redo.Push(e);
        UpdateUndoButtons();
    }

    internal void Redo()
    {
        // Puts the elements back at the end of the children, then returns the step to the undo
        // stack.
        if (_redo.Count == 0) return;
        var e = _redo.Pop();
        foreach (var el in e.Elements) _paint.Children.Add(el);
        _undo.Push(e);
        UpdateUndoButtons();
    }

    private void UpdateUndoButtons()
    {
        SetEnabled(_undoBtn, _undo.Count > 0);
        SetEnabled(_redoBtn, _redo.Count > 0);
    }

    /// <summary>
    /// Besides disabling, dims the button to 35% opacity so its state is visible on the flat style.
    /// </summary>
    private static void SetEnabled(Button b, bool on)
    {
        if (b == null) return;
        b.IsEnabled = on;
        b.Opacity = on ? 1.0 : 0.35;
    }

    // ---------- shape helpers ----------

    private SolidColorBrush StrokeBrush(byte alpha = 255) => new(System.Windows.Media.Color.FromArgb(alpha, _strokeColor.R, _strokeColor.G, _strokeColor.B));

    /// <summary>
    /// Marker strokes use alpha 140 of 255 and triple width. At thickness 4 that is a 12 px
    /// translucent line. Round caps and joins smooth the freehand path.
    /// </summary>
    private Polyline NewStroke()
    {
        var l = new Polyline
        {
            Stroke = _tool == Tool.Marker ? StrokeBrush(140) : StrokeBrush(),
            StrokeThickness = _tool == Tool.Marker ? _strokeThickness * 3 : _strokeThickness,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round,
            StrokeLineJoin = PenLineJoin.Round,
        };
        l.Points.Add(_dragStart);
        return l;
    }

    /// <summary>A line from a -&gt; b with a head. The head dimensions are limited by a fraction of the length.</summary>
    private static Geometry ArrowGeometry(Point a, Point b)
    {
        // Works with the unit vector along a to b, then rotates its reverse by plus and minus the
        // angle to find the two barb ends.
        var dx = b.X - a.X;
        var dy = b.Y - a.Y;
        var len = Math.Sqrt(dx * dx + dy * dy);

        var g = new PathGeometry();
        var line = new PathFigure { StartPoint = a };
        line.Segments.Add(new LineSegment(b, true));
        g.Figures.Add(line);

        // At a length of 1 or less, the shaft is drawn alone, which avoids dividing by a near-zero
        // length.
        if (len > 1)
        {
            var ux = dx / len;
            var uy = dy / len;
            // The barb length is the smaller of 18 and 40% of the length: 12 for a 30 px arrow, 18
            // for a 100 px one.
            var head = Math.Min(18, len * 0.4);
            const double angle = Math.PI / 7; // ~26 degrees off the axis
            var cos = Math.Cos(angle);
            var sin = Math.Sin(angle);

            var p1 = new Point(b.X - head * (ux * cos - uy * sin), b.Y - head * (uy * cos + ux * sin));
            var p2 = new Point(b.X - head * (ux * cos + uy * sin), b.Y - head * (uy * cos - ux * sin));

            // An open figure p1 to b to p2, drawn as a stroke only, since the Path has no fill.
            var f1 = new PathFigure { StartPoint = p1 };
            f1.Segments.Add(new LineSegment(b, true));
            f1.Segments.Add(new LineSegment(p2, true));
            g.Figures.Add(f1);
        }

        return g;
    }

    /// <summary>
    /// Swaps in a new bitmap and resizes the surface and paint layer to it, then shifts the
    /// annotations.
    /// </summary>
    public void Relayout(BitmapSource image, double dx, double dy)
    {
        _source = image;
        _surfaceImage.Source = image;
        _surface.Width = _paint.Width = image.PixelWidth;
        _surface.Height = _paint.Height = image.PixelHeight;

        // Each annotation, those held for redo included, moves by this call's dx/dy on top of the
        // shift it already has: one drawn after an earlier relayout is already in that crop's
        // coordinates. Calls of (+10, 0) then (-4, 0) move a shape drawn before both by (6, 0) and
        // one drawn between them by (-4, 0).
        foreach (var el in _paint.Children.OfType<UIElement>().Concat(_redo.SelectMany(e => e.Elements)))
        {
            // Shapes start with the identity transform, which is not a TranslateTransform, so
            // their first shift starts from zero.
            var had = el.RenderTransform as TranslateTransform;
            el.RenderTransform = new TranslateTransform((had?.X ?? 0) + dx, (had?.Y ?? 0) + dy);
            // Blur rectangles sample the image through an absolute viewbox. Moving it by the same
            // dx and dy keeps it reading the pixels under the shifted rectangle.
            if (el is Rectangle { Fill: VisualBrush vb })
                vb.Viewbox = new Rect(vb.Viewbox.X + dx, vb.Viewbox.Y + dy, vb.Viewbox.Width, vb.Viewbox.Height);
        }
    }

    /// <summary>Commits a text box still being edited into the paint layer.</summary>
    internal void CommitPendingText() => CommitTextBox();

    // ---------- drawing on the paint layer ----------

    private void OnDown(object s, MouseButtonEventArgs e)
    {
        // A press anywhere first turns an open text box into a TextBlock, so starting a new shape
        // also finishes the typing.
        CommitTextBox();
        var p = e.GetPosition(_paint);
        _dragStart = p;

        if (_tool == Tool.Text)
        {
            // The half-transparent dark backing (alpha 0x78) keeps typed text readable over any
            // image while editing.
            var tb = new TextBox
            {
                MinWidth = 80,
                Foreground = StrokeBrush(),
                Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0x78, 0, 0, 0)),
                BorderThickness = new Thickness(1),
                BorderBrush = StrokeBrush(),
                FontSize = TextSize(),
                CaretBrush = StrokeBrush(),
            };
            // Enter commits the text; marking it Handled stops the key from going any further.
            tb.KeyDown += (_, ke) =>
            {
                if (ke.Key == Key.Enter)
                {
                    ke.Handled = true;
                    CommitTextBox();
                }
            };
            Canvas.SetLeft(tb, p.X);
            Canvas.SetTop(tb, p.Y);
            _paint.Children.Add(tb);
            // Focus goes to the box so typing lands there at once. No draft is made and the mouse
            // is not captured.
            tb.Focus();
            _activeTextBox = tb;
            return;
        }

        // Arrow starts as a zero-length geometry, and the rectangle, ellipse and blur start with
        // no size. They take shape in OnMove.
        _draft = _tool switch
        {
            Tool.Pen or Tool.Marker => NewStroke(),
            Tool.Arrow => new System.Windows.Shapes.Path
            {
                Stroke = StrokeBrush(),
                StrokeThickness = _strokeThickness,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                Data = ArrowGeometry(p, p),
            },
            Tool.Line => new System.Windows.Shapes.Line
            {
                X1 = p.X,
                Y1 = p.Y,
                X2 = p.X,
                Y2 = p.Y,
                Stroke = StrokeBrush(),
                StrokeThickness = _strokeThickness,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
            },
            Tool.Rect => new System.Windows.Shapes.Rectangle
            {
                Stroke = StrokeBrush(),
                StrokeThickness = _strokeThickness,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
            },
            Tool.Ellipse => new System.Windows.Shapes.Ellipse { Stroke = StrokeBrush(), StrokeThickness = _strokeThickness },
            _ => new System.Windows.Shapes.Rectangle
            {
                // blur: the image behind the frame, blurred + a 1px dashed outline
                Stroke = System.Windows.Media.Brushes.White,
                StrokeDashArray = new System.Windows.Media.DoubleCollection { 4, 2 },
                StrokeThickness = 1,
                Fill = new System.Windows.Media.VisualBrush(_surfaceImage)
                {
                    // viewbox coordinates = the surface in device px
                    ViewboxUnits = System.Windows.Media.BrushMappingMode.Absolute,
                    Viewbox = new Rect(p, p),
                    Stretch = System.Windows.Media.Stretch.Fill,
                },
                Effect = new BlurEffect { Radius = 25 },
            },
        };
        // Line, Path and Polyline carry canvas coordinates in their own geometry. The box-shaped
        // shapes are instead placed with Canvas.Left and Top and sized in OnMove.
        if (_draft is not (Line or System.Windows.Shapes.Path or Polyline))
        {
            Canvas.SetLeft(_draft, p.X);
            Canvas.SetTop(_draft, p.Y);
        }
        _paint.Children.Add(_draft);
        // Capture keeps moves and the release coming to the canvas even when the pointer leaves
        // it. OnUp releases it.
        _paint.CaptureMouse();
    }

    private void OnMove(object s, MouseEventArgs e)
    {
        // Also ignores moves after the button was let go, for example when no release reached the
        // canvas.
        if (_draft == null || e.LeftButton != MouseButtonState.Pressed) return;
        var p = e.GetPosition(_paint);

        switch (_draft)
        {
            case Polyline pl:
                pl.Points.Add(p);
                break;
            case Line l:
                l.X2 = p.X;
                l.Y2 = p.Y;
                break;
            case System.Windows.Shapes.Path ar:
                ar.Data = ArrowGeometry(_dragStart, p);
                break;
            default:
                // Normalises the drag to a top-left corner and a size, so any direction works.
                // Start (100,100) with pointer (40,70) gives left 40, top 70 and a size of 60x30.
                var x = Math.Min(p.X, _dragStart.X);
                var y = Math.Min(p.Y, _dragStart.Y);
                _draft.Width = Math.Abs(p.X - _dragStart.X);
                _draft.Height = Math.Abs(p.Y - _dragStart.Y);
                Canvas.SetLeft(_draft, x);
                Canvas.SetTop(_draft, y);
                // The viewbox tracks the rectangle exactly, so the blurred copy shows the very
                // pixels it covers.
                if (_tool == Tool.Blur && _draft.Fill is System.Windows.Media.VisualBrush vb)
                    vb.Viewbox = new Rect(x, y, _draft.Width, _draft.Height);
                break;
        }
    }

    private void OnUp(object s, MouseButtonEventArgs e)
    {
        // No draft means the Text tool or no press on the canvas.
        if (_draft == null) return;
        _paint.ReleaseMouseCapture();
        var d = _draft;
        // The draft is cleared before the checks, so every later move is ignored whatever happens
        // next.
        _draft = null;

        // Tiny shapes are dropped. A polyline needs at least one move, a line more than 2 px on
        // some axis, and a box more than 4 px on both sides. Arrows are always kept, even from a
        // plain click. A 10x3 rectangle, for example, is removed.
        var meaningful = d switch
        {
            Polyline pl => pl.Points.Count > 1,
            Line l => Math.Abs(l.X2 - l.X1) > 2 || Math.Abs(l.Y2 - l.Y1) > 2,
            System.Windows.Shapes.Path => true,
            _ => d.Width > 4 && d.Height > 4,
        };
        if (!meaningful)
        {
            _paint.Children.Remove(d);
            return;
        }

        // The dashed outline is removed, leaving only the blurred patch.
        if (_tool == Tool.Blur) d.Stroke = null; // the selection frame is only for the drag
        CommitAdd(d);
    }

    /// <summary>
    /// Replaces the open TextBox with a bold TextBlock placed by Margin at the same spot. Color and
    /// size are read now, not when the box opened. Blank or whitespace text is discarded with no
    /// undo step.
    /// </summary>
    private void CommitTextBox()
    {
        if (_activeTextBox == null) return;
        var text = _activeTextBox.Text;
        var left = Canvas.GetLeft(_activeTextBox);
        var top = Canvas.GetTop(_activeTextBox);
        _paint.Children.Remove(_activeTextBox);
        _activeTextBox = null;
        if (string.IsNullOrWhiteSpace(text)) return;

        var tb = new TextBlock
        {
            Text = text,
            Foreground = StrokeBrush(),
            FontSize = TextSize(),
            FontWeight = FontWeights.Bold,
            Margin = new Thickness(left, top, 0, 0),
        };
        _paint.Children.Add(tb);
        CommitAdd(tb);
    }

    // ---------- output: flatten + save / copy ----------

    private BitmapSource Flatten()
    {
        // Committing first puts unfinished text into the output. The render is sized from _source,
        // so it follows Relayout.
        CommitTextBox();
        return CaptureService.RenderToBitmap(_surface, _source.PixelWidth, _source.PixelHeight);
    }

    /// <summary>
    /// Suggests a timestamped PNG in the configured folder, or Pictures\Calvotec when none is set,
    /// creating the folder if needed. Cancelling the dialog leaves the editor open and does not
    /// raise Finished.
    /// </summary>
    private void Save()
    {
        var folder = App.Settings.Data.SaveFolder;
        if (string.IsNullOrEmpty(folder))
            folder = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "Calvotec");
        Directory.CreateDirectory(folder);

        var dlg = new Microsoft.Win32.SaveFileDialog
        {
            Title = Strings.Current.EditorSave,
            Filter = "PNG image|*.png",
            FileName = $"calvotec-{DateTime.Now:yyyyMMdd-HHmmss}.png",
            InitialDirectory = folder,
            DefaultExt = ".png",
            AddExtension = true,
        };
        if (dlg.ShowDialog() != true) return;

        CaptureService.SavePng(Flatten(), dlg.FileName);
        App.PlaySound();
        App.ShowBalloon("Calvotec", Strings.Current.Saved);
        Finished?.Invoke();
    }

    /// <summary>
    /// Puts the flattened image on the clipboard, gives sound and balloon feedback, then closes the
    /// editor through Finished.
    /// </summary>
    internal void Copy()
    {
        Clipboard.SetImage(Flatten());
        App.PlaySound();
        App.ShowBalloon("Calvotec", Strings.Current.Copied);
        Finished?.Invoke();
    }

    /// <summary>
    /// Shared by every instance. Used for bar buttons, the primary action, the checked tool and
    /// hover rows, and icons.
    /// </summary>
    private static readonly System.Windows.Media.Brush ButtonBg = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xFF, 0xFF, 0xFF));
    private static readonly System.Windows.Media.Brush Accent = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x25, 0x63, 0xEB));
    private static readonly System.Windows.Media.Brush AccentSoft = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xE6, 0xF0, 0xFE));
    private static readonly System.Windows.Media.Brush IconDark = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x26, 0x26, 0x2C));

    /// <summary>
    /// Twelve colors, laid out in two rows of six by the palette panel.
    /// </summary>
    private static readonly System.Windows.Media.Color[] Palette =
    {
        System.Windows.Media.Color.FromRgb(0xE5, 0x39, 0x35), System.Windows.Media.Color.FromRgb(0xFB, 0x8C, 0x00),
        System.Windows.Media.Color.FromRgb(0xFD, 0xD8, 0x35), System.Windows.Media.Color.FromRgb(0x43, 0xA0, 0x47),
        System.Windows.Media.Color.FromRgb(0x1E, 0x88, 0xE5), System.Windows.Media.Color.FromRgb(0x8E, 0x24, 0xAA),
        System.Windows.Media.Color.FromRgb(0xEC, 0x40, 0x7A), System.Windows.Media.Color.FromRgb(0x00, 0xAC, 0xC1),
        System.Windows.Media.Color.FromRgb(0x6D, 0x4C, 0x41), System.Windows.Media.Color.FromRgb(0x54, 0x6E, 0x7A),
        System.Windows.Media.Color.FromRgb(0x11, 0x11, 0x11), System.Windows.Media.Color.FromRgb(0xFF, 0xFF, 0xFF),
    };

    // ---------- uploading to our site ----------

    internal async Task Upload()
    {
        // Flattens, writes a randomly named PNG to the temp folder and uploads it. The finally
        // block deletes that file in every case and ignores delete errors.
        var img = Flatten();
        var tmp = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"calvotec-{Guid.NewGuid():N}.png");
        try
        {
            CaptureService.SavePng(img, tmp);
            var r = await App.Api.UploadAsync(tmp);
            // Only a success with a URL copies the link, may open the browser and closes the
            // editor. Anything else shows an error and keeps the editor open for another try.
            if (r.Success && r.Url is not null)
            {
                Clipboard.SetText(r.Url);
                App.PlaySound();
                App.ShowBalloon("Calvotec", Strings.Current.Uploaded);
                if (App.Settings.Data.OpenInBrowser) App.OpenInBrowser(r.Url);
                Finished?.Invoke();
            }
            else
                System.Windows.MessageBox.Show(Strings.Current.UploadUnavailable,
                    Strings.Current.UploadFailed,
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);
        }
        finally
        {
            try { File.Delete(tmp); } catch { }
        }
    }

    /// <summary>OCR through the Windows API — a single language.</summary>
    private async Task OcrWinrt(string tag)
    {
        // The window holding the surface owns the message boxes, so they appear over the editor.
        var owner = Window.GetWindow(_surface);
        try
        {
            // A missing recognition language gets its own warning. Any other exception is shown
            // with its type and message.
            var text = await OcrService.RecognizeAsync(Flatten(), tag);
            ShowOcrText(text, owner);
        }
        catch (OcrService.LangMissingException)
        {
            System.Windows.MessageBox.Show(owner, Strings.Current.OcrNoLang, "Calvotec — OCR",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(owner, $"{Strings.Current.OcrEmpty}\n\n{ex.GetType().Name}: {ex.Message}",
                "Calvotec — OCR", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
        }
    }

    /// <summary>OCR through Tesseract — mixed ru+en in one text.</summary>
    private void OcrTesseract()
    {
        // Runs synchronously on the click. A missing language data folder gets its own warning;
        // other failures are shown with details.
        var owner = Window.GetWindow(_surface);
        try
        {
            var text = OcrService.RecognizeMixed(Flatten());
            ShowOcrText(text, owner); // null = no text found
        }
        catch (OcrService.TessDataMissingException)
        {
            System.Windows.MessageBox.Show(owner, Strings.Current.OcrNoTessdata, "Calvotec — OCR",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(owner, $"{Strings.Current.OcrEmpty}\n\n{ex.GetType().Name}: {ex.Message}",
                "Calvotec — OCR", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
        }
    }

    /// <summary>
    /// A null result means no text was found and gets an information box. Otherwise the full text
    /// goes to the clipboard and the box shows at most 4000 characters. A 5000-character result is
    /// copied whole but shown as 4000 plus "…".
    /// </summary>
    private void ShowOcrText(string? text, Window? owner)
    {
        if (text is null)
        {
            System.Windows.MessageBox.Show(owner, Strings.Current.OcrEmpty, "Calvotec — OCR",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            return;
        }
        Clipboard.SetText(text);
        var shown = text.Length > 4000 ? text[..4000] + "…" : text;
        System.Windows.MessageBox.Show(owner, shown, "Calvotec — " + Strings.Current.ToolOcr,
            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
    }
}
