namespace Calvotec.Windows;

/// <summary>
/// Members take implicit values 0 to 7 in declaration order.
/// </summary>
internal enum Tool
{
    Arrow,
    Line,
    Rect,
    Ellipse,
    Pen,
    Marker,
    Text,
    Blur
}
