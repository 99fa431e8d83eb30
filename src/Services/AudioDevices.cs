using System.Collections.Generic;
using NAudio.CoreAudioApi;

namespace Calvotec.Services;

/// <summary>One audio endpoint exposed to the UI: <see cref="Id"/> is the persisted key,
/// <see cref="Name"/> the friendly label shown in Settings.</summary>
public sealed record AudioDevice(string Id, string Name);

/// <summary>
/// Active (plugged-in and enabled) audio endpoints, enumerated via the Multimedia Device
/// API (NAudio). Used to populate the recording audio dropdowns: output endpoints can be
/// captured as loopback ("system sound"), ordinary capture endpoints are microphones.
/// Dormant/disabled endpoints are excluded; enumeration failures degrade to an empty
/// list / null default rather than throwing in the capture path.
/// </summary>
public static class AudioDevices
{
    public static List<AudioDevice> Outputs() => List(DataFlow.Render);

    public static List<AudioDevice> Inputs() => List(DataFlow.Capture);

    public static AudioDevice? DefaultOutput() => Default(DataFlow.Render);

    public static AudioDevice? DefaultInput() => Default(DataFlow.Capture);

    private static List<AudioDevice> List(DataFlow flow)
    {
        var list = new List<AudioDevice>();
        try
        {
            using var enumerator = new MMDeviceEnumerator();
            // Each endpoint is disposed as soon as its ID and name are copied, so no COM handle
            // outlives the loop; a failure part-way keeps the devices already added.
            foreach (var d in enumerator.EnumerateAudioEndPoints(flow, DeviceState.Active))
                using (d) list.Add(new AudioDevice(d.ID, d.FriendlyName));
        }
        catch { /* no audio endpoints — empty list */ }
        return list;
    }

    private static AudioDevice? Default(DataFlow flow)
    {
        try
        {
            using var enumerator = new MMDeviceEnumerator();
            // Checked first so a machine with no default endpoint yields null instead of relying
            // on the exception path.
            if (!enumerator.HasDefaultAudioEndpoint(flow, Role.Multimedia)) return null;
            // The Multimedia role is what the Sound control panel shows as the default device.
            var d = enumerator.GetDefaultAudioEndpoint(flow, Role.Multimedia);
            using (d) return new AudioDevice(d.ID, d.FriendlyName);
        }
        catch { return null; }
    }
}
