using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ScreenRecorderLib;

namespace Calvotec.Services;

/// <summary>
/// On-demand screen recording of a chosen region via ScreenRecorderLib (H.264 MP4).
/// Region pick, floating Stop and the preview screen live in the UI layer;
/// this owns capture, the target temp file and lifecycle.
/// </summary>
public sealed class RecordingService : IDisposable
{
    public const int MaxSeconds = 300;   // 5 min cap

    public static string TempDir => Path.Combine(Path.GetTempPath(), "Calvotec");

    /// <summary>Deletes leftover temp recordings older than one day.</summary>
    public static void CleanupStale()
    {
        try
        {
            if (!Directory.Exists(TempDir)) return;
            foreach (var f in Directory.EnumerateFiles(TempDir, "rec-*.mp4"))
            {
                try
                {
                    // Only files unmodified for over a day are removed, so a recording still in
                    // progress from another instance is kept; per-file errors such as a locked
                    // file are ignored.
                    if (DateTime.UtcNow - File.GetLastWriteTimeUtc(f) > TimeSpan.FromDays(1)) File.Delete(f);
                }
                catch { }
            }
        }
        catch { }
    }

    private ScreenRecorderLib.Recorder? _rec;
    private TaskCompletionSource<bool>? _finished;
    private string? _error;

    public RecordingService()
    {
        Directory.CreateDirectory(TempDir);
        OutputPath = Path.Combine(TempDir, $"rec-{Guid.NewGuid():N}.mp4");
    }

    /// <summary>Target .mp4 file of this recording.</summary>
    public string OutputPath { get; }
    /// <summary>Invoked with recorder error text if capture dies mid-record.</summary>
    public event Action<string>? Failed;

    /// <param name="region">Virtual-desktop screen rect; clipped to the monitor it overlaps most.</param>
    /// <param name="sys">Record system sound (loopback); null/empty id = default device.</param>
    public void Start(Rectangle region, bool sys, string? sysId, bool mic, string? micId)
    {
        // Picks the monitor sharing the largest area with the region; if none overlap, every area
        // is 0 and the first screen wins.
        var screen = Screen.AllScreens.OrderByDescending(s => Area(Rectangle.Intersect(s.Bounds, region))).First();
        var clipped = Rectangle.Intersect(screen.Bounds, region);
        // H.264 needs even dimensions (chroma subsampling).
        int w = Math.Max(2, clipped.Width & ~1), h = Math.Max(2, clipped.Height & ~1);
        // The recorder takes the crop rectangle relative to the chosen monitor, not the virtual
        // desktop, so a region at X=2000 on a monitor starting at 1920 gives cropX 80.
        var cropX = clipped.Left - screen.Bounds.Left;
        var cropY = clipped.Top - screen.Bounds.Top;
        var device = ScreenRecorderLib.Recorder.GetDisplays()
            .FirstOrDefault(d => string.Equals(d.DeviceName, screen.DeviceName, StringComparison.OrdinalIgnoreCase));
        // Falls back to the main monitor when no recorder display matches the screen's device
        // name.
        var source = new DisplayRecordingSource(device?.DeviceName ?? DisplayRecordingSource.MainMonitor.DeviceName)
        {
            SourceRect = new ScreenRect(cropX, cropY, w, h)
        };

        var audio = new List<AudioSourceBase>();
        // An empty device name leaves the choice of device to the recorder, matching the
        // null/empty = default rule.
        if (sys) audio.Add(new LoopbackAudioSource { DeviceName = sysId ?? "" });
        if (mic) audio.Add(new CaptureAudioSource { DeviceName = micId ?? "" });
        var options = new RecorderOptions
        {
            SourceOptions = new SourceOptions { RecordingSources = new List<RecordingSourceBase> { source } },
            AudioOptions = new AudioOptions { IsAudioEnabled = sys || mic, AudioSources = audio },
            VideoEncoderOptions = new VideoEncoderOptions
            {
                Framerate = 30,
                IsFixedFramerate = true,
                Encoder = new H264VideoEncoder
                {
                    BitrateMode = H264BitrateControlMode.Quality,
                    EncoderProfile = H264Profile.Main
                },
                Quality = 70
            },
            MouseOptions = new MouseOptions { IsMousePointerEnabled = true }
        };

        // Continuations run asynchronously so the recorder's callback thread is not used to resume
        // StopAsync.
        _finished = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        _rec = ScreenRecorderLib.Recorder.CreateRecorder(options);
        // TrySetResult lets both the complete and failed events fire without throwing on the
        // second one.
        _rec.OnRecordingComplete += (_, _) => _finished.TrySetResult(true);
        _rec.OnRecordingFailed += (_, e) => { _error = e.Error; _finished.TrySetResult(false); Failed?.Invoke(e.Error ?? ""); };
        _rec.Record(OutputPath);
    }

    public void Pause() => _rec?.Pause();
    public void Resume() => _rec?.Resume();

    /// <summary>Stops and waits for the container to be finalized; false if it failed.</summary>
    public async Task<bool> StopAsync()
    {
        if (_rec is null || _finished is null) return false;
        try { _rec.Stop(); } catch (Exception ex) { _error = ex.Message; return false; }
        // Waits at most 30 seconds for finalization; a timeout counts as failure even if the file
        // is written later.
        var done = await Task.WhenAny(_finished.Task, Task.Delay(TimeSpan.FromSeconds(30)));
        if (done != _finished.Task || !_finished.Task.Result) return false;
        // A zero-length file is treated as a failed recording.
        try { return new FileInfo(OutputPath).Length > 0; } catch { return false; }
    }

    public string? LastError => _error;

    public void DeleteFile()
    {
        try { File.Delete(OutputPath); } catch { }
    }

    public void Dispose()
    {
        try { _rec?.Dispose(); } catch { }
        _rec = null;
    }

    private static long Area(Rectangle r) => r.IsEmpty ? 0 : (long)r.Width * r.Height;
}
