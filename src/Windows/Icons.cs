/*
 * Builds small WPF icon elements from a fixed table of SVG-style path strings keyed by name. Get
 * looks up an entry, parses it into a Path sized to the 24×24 frame, and styles it as either a
 * filled shape or a round-capped outline. It then wraps the path in a Viewbox of the requested
 * size, so the whole frame scales evenly. The table is static and is only read after type
 * initialisation.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Calvotec.Windows;

/// <summary>Little 16×16 line icons drawn from SVG paths.</summary>
public static class Icons
{
    /// <summary>
    /// The size sets both sides of the Viewbox, so a glyph scales by size/24. For example, size 20
    /// gives about 0.83, and the 2-unit stroke then draws about 1.67 units wide.
    /// </summary>
    public static UIElement Get(string name, double size = 16, Brush? stroke = null, Brush? fill = null)
    {
        // The dictionary indexer throws KeyNotFoundException for a name not in the table. Lookups
        // use the default string comparer, so they are case-sensitive.
        var (data, filled) = Glyphs[name];
        // The path keeps the 24×24 frame of its data, so every glyph scales by the same factor
        // and keeps its place in that frame.
        var path = new Path { Data = Geometry.Parse(data), Width = 24, Height = 24 };
        if (filled)
        {
            // A filled glyph falls back to the stroke brush when no fill is given, so a caller
            // that passes only a stroke colour still tints it. No stroke is set, so the shape has
            // no outline.
            path.Fill = fill ?? stroke ?? Brushes.White;
        }
        else
        {
            path.Stroke = stroke ?? Brushes.White;
            // The thickness is in units of the 24-unit frame, so on screen it shrinks or grows
            // with the Viewbox scale.
            path.StrokeThickness = 2;
            path.StrokeStartLineCap = PenLineCap.Round;
            path.StrokeEndLineCap = PenLineCap.Round;
            path.StrokeLineJoin = PenLineJoin.Round;
            // A fill on an outline glyph paints the inside of its closed subpaths under the
            // stroke.
            if (fill is not null)
            {
                path.Fill = fill;
            }
        }
        // A Viewbox stretches uniformly by default, so every glyph keeps its aspect ratio at any
        // size.
        return new Viewbox { Width = size, Height = size, Child = path };
    }

    /// <summary>Path data (24×24 viewBox) + whether it's a filled shape.</summary>
    private static readonly Dictionary<string, (string Data, bool Filled)> Glyphs = new()
    {
        ["arrow"] = ("M5 19 19 5M19 5 11.7 6.9M19 5 17 12.2", false),
        ["line"] = ("M5 19 19 5", false),
        ["square"] = ("M5 5h14v14H5z", false),
        ["circle"] = ("M21 12a9 9 0 1 1-18 0a9 9 0 1 1 18 0", false),
        ["pencil"] = ("M17 3a2.83 2.83 0 1 1 4 4L7.5 20.5 2 22l1.5-5.5L17 3zM14.5 5.5l4 4", false),
        ["marker"] = ("M9 11l-6 6v3h9l3-3M22 12l-4.57 4.57a2 2 0 0 1-2.83 0L9.4 11.4a2 2 0 0 1 0-2.83L14 4z", false),
        ["text"] = ("M4 7V4h16v3M9 20h6M12 4v16", false),
        ["blur"] = ("M12 2.7l5.66 5.66a8 8 0 1 1-11.31 0z", false),
        ["thickness"] = ("M3 6h18v1.5H3zM3 11h18v3.5H3zM3 17h18v5H3z", true),
        ["undo"] = ("M9 14 4 9l5-5M4 9h10.5a5.5 5.5 0 0 1 0 11H11", false),
        ["redo"] = ("M15 14l5-5-5-5M20 9H9.5a5.5 5.5 0 0 0 0 11H13", false),
        ["upload"] = ("M21 15v4a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2v-4M17 8l-5-5-5 5M12 3v12", false),
        ["save"] = ("M19 21H5a2 2 0 0 1-2-2V5a2 2 0 0 1 2-2h11l5 5v11a2 2 0 0 1-2 2zM17 21v-8H7v8M7 3v5h8", false),
        ["copy"] = ("M9 9h11v13H9zM5 15H4a2 2 0 0 1-2-2V4a2 2 0 0 1 2-2h9a2 2 0 0 1 2 2v1", false),
        ["ocr"] = ("M3 7V4h4M17 4h4v3M21 17v4h-4M7 21H3v-4M9 10h6M12 10v7", false),
        ["x"] = ("M18 6 6 18M6 6l12 12", false),
        ["plus"] = ("M5 12h14M12 5v14", false),
        ["camera"] = ("M14.5 4h-5L7 7H4a2 2 0 0 0-2 2v9a2 2 0 0 0 2 2h16a2 2 0 0 0 2-2V9a2 2 0 0 0-2-2h-3zM15 13a3 3 0 1 1-6 0a3 3 0 1 1 6 0", false),
        ["video"] = ("M16 13l5.223 3.482a0.5 0.5 0 0 0 0.777-0.416V7.87a0.5 0.5 0 0 0-0.752-0.432L16 10.5M4 6h10a2 2 0 0 1 2 2v8a2 2 0 0 1-2 2H4a2 2 0 0 1-2-2V8a2 2 0 0 1 2-2z", false),
        ["speaker"] = ("M11 5 6 9H2v6h4l5 4V5zM15.54 8.46a5 5 0 0 1 0 7.07M19.07 4.93a10 10 0 0 1 0 14.14", false),
        ["speaker-off"] = ("M11 5 6 9H2v6h4l5 4V5zM22 9l-6 6M16 9l6 6", false),
        ["mic"] = ("M12 2a3 3 0 0 0-3 3v7a3 3 0 0 0 6 0V5a3 3 0 0 0-3-3zM19 10v2a7 7 0 0 1-14 0v-2M12 19v3", false),
        ["mic-off"] = ("M2 2l20 20M9 9v3a3 3 0 0 0 5.12 2.12M15 9.34V5a3 3 0 0 0-5.94-.6M17 16.95A7 7 0 0 1 5 12v-2M19 10v2a7 7 0 0 1-.11 1.23M12 19v3", false),
        ["pause"] = ("M6 4h4v16H6zM14 4h4v16h-4z", false),
        ["play"] = ("M6 3l14 9-14 9z", false),
        ["trash"] = ("M3 6h18M19 6v14a2 2 0 0 1-2 2H7a2 2 0 0 1-2-2V6M8 6V4a2 2 0 0 1 2-2h4a2 2 0 0 1 2 2v2M10 11v6M14 11v6", false),
        ["ruler"] = ("M21.3 15.3a2.4 2.4 0 0 1 0 3.4l-2.6 2.6a2.4 2.4 0 0 1-3.4 0L2.7 8.7a2.41 2.41 0 0 1 0-3.4l2.6-2.6a2.41 2.41 0 0 1 3.4 0zM14.5 12.5l2-2M11.5 9.5l2-2M8.5 6.5l2-2M17.5 15.5l2-2", false),
        ["sliders"] = ("M21 4h-7M10 4H3M21 12h-9M8 12H3M21 20h-5M12 20H3M14 2v4M8 10v4M16 18v4", false),
        ["log-in"] = ("M15 3h4a2 2 0 0 1 2 2v14a2 2 0 0 1-2 2h-4M10 17l5-5-5-5M15 12H3", false),
        ["log-out"] = ("M9 21H5a2 2 0 0 1-2-2V5a2 2 0 0 1 2-2h4M16 17l5-5-5-5M21 12H9", false),
        ["user"] = ("M19 21v-2a4 4 0 0 0-4-4H9a4 4 0 0 0-4 4v2M12 11a4 4 0 1 0 0-8a4 4 0 0 0 0 8z", false),
    };
}
