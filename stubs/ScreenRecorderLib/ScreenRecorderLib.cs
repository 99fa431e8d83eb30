// Plain stand-in for ScreenRecorderLib, the Windows screen recorder (a capture device and a
// hardware video encoder), which no registry here serves. It keeps only the members
// RecordingService uses and records no frames: Record creates the output file with an empty MP4
// header, Pause and Resume do nothing, and Stop closes the file and raises OnRecordingComplete.
namespace ScreenRecorderLib;

public abstract class RecordingSourceBase { }

public readonly record struct ScreenRect(double Left, double Top, double Width, double Height);

public class DisplayRecordingSource : RecordingSourceBase
{
    public DisplayRecordingSource(string deviceName) => DeviceName = deviceName;

    public string DeviceName { get; }
    public ScreenRect SourceRect { get; set; }

    /// <summary>The primary display.</summary>
    public static DisplayRecordingSource MainMonitor { get; } = new(@"\\.\DISPLAY1");
}

public abstract class AudioSourceBase
{
    /// <summary>Empty = the default device.</summary>
    public string DeviceName { get; set; } = "";
}

/// <summary>What an output device plays.</summary>
public class LoopbackAudioSource : AudioSourceBase { }

/// <summary>A microphone.</summary>
public class CaptureAudioSource : AudioSourceBase { }

public class SourceOptions
{
    public List<RecordingSourceBase> RecordingSources { get; set; } = new();
}

public class AudioOptions
{
    public bool IsAudioEnabled { get; set; }
    public List<AudioSourceBase> AudioSources { get; set; } = new();
}

public enum H264BitrateControlMode { Quality }

public enum H264Profile { Main }

public class H264VideoEncoder
{
    public H264BitrateControlMode BitrateMode { get; set; }
    public H264Profile EncoderProfile { get; set; }
}

public class VideoEncoderOptions
{
    public int Framerate { get; set; }
    public bool IsFixedFramerate { get; set; }
    public H264VideoEncoder? Encoder { get; set; }
    public int Quality { get; set; }
}

public class MouseOptions
{
    public bool IsMousePointerEnabled { get; set; }
}

public class RecorderOptions
{
    public SourceOptions? SourceOptions { get; set; }
    public AudioOptions? AudioOptions { get; set; }
    public VideoEncoderOptions? VideoEncoderOptions { get; set; }
    public MouseOptions? MouseOptions { get; set; }
}

public class RecordingFailedEventArgs(string? error) : EventArgs
{
    public string? Error { get; } = error;
}

public class Recorder : IDisposable
{
    /// <summary>An MP4 'ftyp' box: a valid container start with no tracks.</summary>
    private static readonly byte[] EmptyMp4 =
    {
        0, 0, 0, 0x18, (byte)'f', (byte)'t', (byte)'y', (byte)'p', (byte)'i', (byte)'s', (byte)'o', (byte)'m',
        0, 0, 2, 0, (byte)'i', (byte)'s', (byte)'o', (byte)'m', (byte)'m', (byte)'p', (byte)'4', (byte)'1',
    };

    private FileStream? _file;

    public event EventHandler? OnRecordingComplete;
    public event EventHandler<RecordingFailedEventArgs>? OnRecordingFailed;

    public static List<DisplayRecordingSource> GetDisplays() => new() { DisplayRecordingSource.MainMonitor };

    public static Recorder CreateRecorder(RecorderOptions options) => new();

    public void Record(string path)
    {
        try
        {
            _file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
            _file.Write(EmptyMp4);
        }
        catch (Exception ex)
        {
            OnRecordingFailed?.Invoke(this, new RecordingFailedEventArgs(ex.Message));
        }
    }

    /// <summary>No frames are taken, so there is nothing to hold back.</summary>
    public void Pause() { }

    public void Resume() { }

    public void Stop()
    {
        if (_file is null) return;
        _file.Dispose();
        _file = null;
        OnRecordingComplete?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose()
    {
        _file?.Dispose();
        _file = null;
    }
}
