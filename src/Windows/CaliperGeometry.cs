using System.Windows;

namespace Calvotec.Windows;

/// <summary>
/// The ruler's maths in screen pixels, y growing downward. Angles are in degrees, 0 pointing
/// right and counter-clockwise positive as seen on screen.
/// </summary>
public static class CaliperGeometry
{
    /// <summary>The shortest rule, so its direction is always defined.</summary>
    public const double MinLength = 10;
    /// <summary>How close to a multiple of 45° a free drag has to be to snap onto it.</summary>
    private const double SnapToleranceDeg = 3;
    /// <summary>The step of the Alt rotation.</summary>
    private const double RotateStepDeg = 15;

    public static Point Snap(Point p) => new(Math.Round(p.X), Math.Round(p.Y));

    public static double Length(Point a, Point b) => Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));

    /// <summary>P2 pushed out along the rule to the minimum length; to the right when it sits on P1.</summary>
    public static Point EnsureMinLength(Point p1, Point p2)
    {
        double len = Length(p1, p2);
        if (len >= MinLength) return p2;
        if (len == 0) return new Point(p1.X + MinLength, p1.Y);
        return new Point(p1.X + (p2.X - p1.X) / len * MinLength, p1.Y + (p2.Y - p1.Y) / len * MinLength);
    }

    /// <summary>Direction from a to b in [0, 360).</summary>
    public static double AngleDeg(Point a, Point b)
    {
        double deg = Math.Atan2(-(b.Y - a.Y), b.X - a.X) * 180 / Math.PI;
        return Normalize(deg);
    }

    /// <summary>Whole degrees 0–359, so 359.6 shows as 0.</summary>
    public static int DisplayAngle(double deg) => ((int)Math.Round(deg) % 360 + 360) % 360;

    /// <summary>The target, or the point at its distance on the nearest multiple of 45° when its
    /// direction is within a few degrees of one.</summary>
    public static Point FreeSnapped(Point p1, Point target, out double snapped)
    {
        double angle = AngleDeg(p1, target);
        double tidy = Math.Round(angle / 45) * 45;
        if (Math.Abs(angle - tidy) > SnapToleranceDeg)
        {
            snapped = angle;
            return target;
        }
        snapped = Normalize(tidy);
        return PointAt(p1, snapped, Length(p1, target));
    }

    /// <summary>The point of the ray from p1 at <paramref name="angleDeg"/> nearest to the target,
    /// at least <see cref="MinLength"/> along it, so a cursor behind p1 keeps the locked angle.</summary>
    public static Point LockAngleAt(Point p1, double angleDeg, Point target)
    {
        double rad = angleDeg * Math.PI / 180;
        double ux = Math.Cos(rad), uy = -Math.Sin(rad);
        double t = Math.Max(MinLength, (target.X - p1.X) * ux + (target.Y - p1.Y) * uy);
        return new Point(p1.X + ux * t, p1.Y + uy * t);
    }

    /// <summary>Alt-drag: the length of <paramref name="p2AtDown"/> kept, the cursor's angle around
    /// p1 in 15° steps (the angle at mouse-down while the cursor sits on p1).</summary>
    public static Point RotateOnlySnapped(Point p1, Point p2AtDown, Point target, double angleAtDown, out double snapped)
    {
        snapped = Length(p1, target) == 0
            ? angleAtDown
            : Normalize(Math.Round(AngleDeg(p1, target) / RotateStepDeg) * RotateStepDeg);
        return PointAt(p1, snapped, Length(p1, p2AtDown));
    }

    /// <summary>
    /// The readout: whole pixels, approximate inches or centimetres from the screen's pixels per
    /// inch, or the calibrated custom unit. Only the approximate units carry "≈ ".
    /// </summary>
    public static string Format(double px, string unit, double pxPerInch, double? pxPerUnit, string? customName)
    {
        switch (unit)
        {
            case "in":
                return $"≈ {px / pxPerInch:0.00} in";
            case "cm":
                return $"≈ {px / pxPerInch * 2.54:0.00} cm";
            case "custom" when pxPerUnit is > 0:
                var value = (px / pxPerUnit.Value).ToString("0.##");
                return string.IsNullOrEmpty(customName) ? value : $"{value} {customName}";
            default:
                return $"{Math.Round(px):0} px";
        }
    }

    private static Point PointAt(Point p1, double angleDeg, double length)
    {
        double rad = angleDeg * Math.PI / 180;
        return new Point(p1.X + Math.Cos(rad) * length, p1.Y - Math.Sin(rad) * length);
    }

    private static double Normalize(double deg)
    {
        deg %= 360;
        return deg < 0 ? deg + 360 : deg;
    }
}
