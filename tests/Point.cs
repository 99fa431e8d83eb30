namespace System.Windows;

/// <summary>The one WPF type CaliperGeometry.cs uses, in its smallest form, so the rulers' maths
/// runs here as the app builds it.</summary>
public readonly record struct Point(double X, double Y);
