using System.Linq;
using System.Windows;
using Calvotec.Services;

namespace Calvotec.Windows;

/// <summary>The open rulers, one per slot colour of <see cref="CaliperWindow.SlotColors"/>.</summary>
public class RulerManager
{
    /// <summary>Length of a new rule, in screen pixels.</summary>
    private const double NewLength = 200;

    private readonly CaliperWindow?[] _slots = new CaliperWindow?[CaliperWindow.SlotColors.Length];

    public bool AnyOpen => _slots.Any(w => w is not null);

    /// <summary>A horizontal rule from the cursor in the lowest free slot.</summary>
    public void Add()
    {
        int slot = Array.IndexOf(_slots, null);
        if (slot < 0)
        {
            App.ShowBalloon("Calvotec", Strings.Current.RulerLimit);
            return;
        }
        NativeMethods.GetCursorPos(out var c);
        var ruler = new CaliperWindow(slot, new Point(c.X, c.Y), new Point(c.X + NewLength, c.Y));
        // However it closes (its X, Escape, the menu or CloseAll), the slot is freed.
        ruler.Closed += (_, _) => _slots[slot] = null;
        _slots[slot] = ruler;
        ruler.Start();
    }

    /// <summary>Unit and calibration are shared settings, so every ruler re-renders.</summary>
    public void RefreshAll()
    {
        foreach (var ruler in _slots) ruler?.Refresh();
    }

    public void CloseAll()
    {
        foreach (var ruler in _slots.ToArray()) ruler?.Close();
    }
}
