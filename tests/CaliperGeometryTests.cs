/*
 * Tests CaliperGeometry's ruler maths around a fixed first point P1. At builds points from an
 * angle and a length in screen coordinates, where y grows downward, so positive angles point up.
 */
using System.Globalization;
using System.Windows;
using Calvotec.Windows;
using Xunit;

namespace Calvotec.Tests;

public class CaliperGeometryTests
{
    private static readonly Point P1 = new(100, 100);

    /// <summary>The point <paramref name="length"/> from P1 at <paramref name="deg"/>, y growing downward.</summary>
    private static Point At(double deg, double length) =>
        new(P1.X + length * Math.Cos(deg * Math.PI / 180), P1.Y - length * Math.Sin(deg * Math.PI / 180));

    /// <summary>
    /// Compares to 6 decimal places, because the trigonometry leaves rounding noise.
    /// </summary>
    private static void Near(Point expected, Point actual)
    {
        Assert.Equal(expected.X, actual.X, 6);
        Assert.Equal(expected.Y, actual.Y, 6);
    }

    [Fact]
    public void FreeDragSnapsOntoAMultipleOf45OnlyNearIt()
    {
        // 47° lies 2° from 45° and snaps to it. 358° lies 2° from 0° across the wrap and snaps to
        // 0°. 30° lies 15° from the nearest multiple of 45 and is kept.
        Near(At(45, 80), CaliperGeometry.FreeSnapped(P1, At(47, 80), out var snapped));
        Assert.Equal(45, snapped, 6);

        Near(At(0, 80), CaliperGeometry.FreeSnapped(P1, At(358, 80), out snapped));
        Assert.Equal(0, snapped, 6);

        var away = At(30, 80);
        Assert.Equal(away, CaliperGeometry.FreeSnapped(P1, away, out snapped));
        Assert.Equal(30, snapped, 6);
    }

    [Fact]
    public void ARuleIsNeverShorterThanTheMinimum()
    {
        // A rule 3 px long is stretched to 10 px along its own direction. With both points equal
        // there is no direction, so the rule extends to the right.
        Near(new Point(100, 110), CaliperGeometry.EnsureMinLength(P1, new Point(100, 103)));   // along the rule
        Near(new Point(110, 100), CaliperGeometry.EnsureMinLength(P1, P1));                      // to the right on P1
        Assert.Equal(new Point(130, 100), CaliperGeometry.EnsureMinLength(P1, new Point(130, 100)));
    }

    [Fact]
    public void AltRotationKeepsTheLengthInStepsOf15()
    {
        var p2 = new Point(150, 100);

        // The cursor sets only the angle: 38° rounds to 45°, the nearest multiple of 15, and the
        // 50 px length of P1→p2 is kept.
        Near(At(45, 50), CaliperGeometry.RotateOnlySnapped(P1, p2, At(38, 300), 0, out var snapped));
        Assert.Equal(45, snapped, 6);

        CaliperGeometry.RotateOnlySnapped(P1, p2, P1, 30, out snapped);
        Assert.Equal(30, snapped);   // the cursor on P1 keeps the angle at mouse-down
    }

    [Fact]
    public void LockedAngleHoldsEvenWithTheCursorBehindP1()
    {
        Near(new Point(100, 40), CaliperGeometry.LockAngleAt(P1, 90, new Point(130, 40)));

        // A cursor below P1 still yields a point on the 90° ray, at MinLength, and EnsureMinLength
        // leaves that point unchanged.
        var behind = CaliperGeometry.LockAngleAt(P1, 90, new Point(100, 180));

        Near(At(90, CaliperGeometry.MinLength), behind);
        Near(behind, CaliperGeometry.EnsureMinLength(P1, behind));
        Assert.Equal(90, CaliperGeometry.DisplayAngle(CaliperGeometry.AngleDeg(P1, behind)));
    }

    [Fact]
    public void ReadoutInEachUnit()
    {
        // The expected strings use a dot as the decimal separator.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

        // At 96 px per inch, 144 px is 1.5 in, and 1.5 × 2.54 gives 3.81 cm. The custom unit
        // divides pixels by the calibration (100 / 40 = 2.5); with no calibration the readout
        // falls back to pixels.
        Assert.Equal("150 px", CaliperGeometry.Format(149.6, "px", 96, null, null));
        Assert.Equal("≈ 1.50 in", CaliperGeometry.Format(144, "in", 96, null, null));
        Assert.Equal("≈ 3.81 cm", CaliperGeometry.Format(144, "cm", 96, null, null));
        Assert.Equal("2.5 mm", CaliperGeometry.Format(100, "custom", 96, 40, "mm"));
        Assert.Equal("2.5", CaliperGeometry.Format(100, "custom", 96, 40, ""));
        Assert.Equal("100 px", CaliperGeometry.Format(100, "custom", 96, null, "mm"));   // not calibrated
    }
}
