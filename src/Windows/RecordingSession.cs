/*
 * Runs one screen-recording session at a time, from region pick to upload. Begin shows the picker
 * modally, then the frame and control bar; the bar's events drive start, pause, stop and cancel,
 * while frame drags make the bar follow the region. During recording a 250 ms timer counts down
 * from a stopwatch that halts while paused, and reaching zero ends the session like Stop.
 * FinishAsync and OnFailed close both windows, clear Current and then delete, upload or report the
 * output, with _finishing letting only the first of them act.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows;
using System.Windows.Threading;
using Calvotec.Services;

namespace Calvotec.Windows;

/// <summary>Free-form screen recording: the user lays out their own frame, which
/// stays where it is. Ends on user stop, the 5-min cap, or cancel.</summary>
public sealed class RecordingSession
{
    /// <summary>
    /// Set by Begin and cleared by Close; while it is non-null, Begin does nothing.
    /// </summary>
    public static RecordingSession? Current { get; private set; }

    private readonly RecordingFrameWindow _frame;
    private readonly RecordingBarWindow _bar;
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromMilliseconds(250) };
    private readonly Stopwatch _clock = new();

    private RecordingService? _svc;
    private bool _recording;
    private bool _finishing;

    private RecordingSession(Rectangle region)
    {
        _frame = new RecordingFrameWindow(region);
        _bar = new RecordingBarWindow(region);

        // The frame ignores drags once Lock runs, so the bar follows the region only before
        // recording starts.
        _frame.RegionChanged += () => _bar.FollowRegion(_frame.Region);
        _bar.RecordClicked += StartRecording;
        _bar.StopClicked += () => _ = FinishAsync(upload: true);
        _bar.PauseToggled += OnPause;
        // Before recording, Cancel only closes the windows; afterwards it stops and deletes the
        // output.
        _bar.CancelClicked += () => { if (_recording) _ = FinishAsync(upload: false); else Close(); };

        _timer.Tick += (_, _) => OnTick();
    }

    public static void Begin()
    {
        if (Current is not null) return;

        var picker = new CaptureOverlayWindow(CaptureService.CaptureVirtualScreen(), videoMode: true);
        picker.ShowDialog();
        // Dismissing the picker without a region creates no session.
        if (picker.SelectedRegion is not { } region) return;

        var session = new RecordingSession(region);
        Current = session;
        session._frame.Show();
        session._bar.Show();
        session._bar.Activate();
    }

    public void Abort()
    {
        _timer.Stop();
        if (_svc is not null)
        {
            // Dispose errors are swallowed so the file is still deleted and the windows closed.
            try { _svc.Dispose(); } catch { }
            _svc.DeleteFile();
        }
        Close();
    }

    private void StartRecording()
    {
        (bool sys, string? sysDev) = _bar.SystemAudio;
        (bool mic, string? micDev) = _bar.Microphone;

        var svc = new RecordingService();
        // Failures are marshalled to the UI dispatcher and tagged with this service, so OnFailed
        // can drop reports from a service that is no longer current.
        svc.Failed += err => System.Windows.Application.Current.Dispatcher.BeginInvoke(() => OnFailed(svc, err));

        try
        {
            svc.Start(_frame.Region, sys, sysDev, mic, micDev);
        }
        catch (Exception ex)
        {
            // On a start error _svc is never set, so any later Failed from this service is ignored
            // by OnFailed.
            svc.Dispose();
            Close();
            MessageBox.Show(ex.Message, Strings.Current.RecFailed, MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        _svc = svc;
        _recording = true;
        _frame.Lock();
        _bar.SetRecording();
        // The five-minute cap that OnTick counts down from.
        _bar.SetRemaining(RecordingService.MaxSeconds);
        _clock.Restart();
        _timer.Start();
    }

    private void OnPause(bool paused)
    {
        if (_svc is null) return;
        // Stopping the stopwatch during pause keeps paused time off the countdown.
        if (paused) { _svc.Pause(); _clock.Stop(); }
        else { _svc.Resume(); _clock.Start(); }
        _frame.SetPaused(paused);
    }

    private void OnTick()
    {
        // Elapsed seconds are truncated, so after 10.9 s the bar shows MaxSeconds minus 10.
        int remaining = RecordingService.MaxSeconds - (int)_clock.Elapsed.TotalSeconds;
        _bar.SetRemaining(remaining);
        // FinishAsync sets _finishing and stops the timer before its first await, so this finishes
        // the session at most once.
        if (remaining <= 0) _ = FinishAsync(upload: true);
    }

    private async System.Threading.Tasks.Task FinishAsync(bool upload)
    {
        if (_finishing || _svc is null) return;
        _finishing = true;
        _timer.Stop();
        _clock.Stop();

        var svc = _svc;
        // Windows close and Current clears before the stop is awaited, so Begin can open a new
        // session meanwhile.
        Close();

        bool ok = await svc.StopAsync();
        try
        {
            if (!upload)
            {
                svc.DeleteFile();
                return;
            }
            if (!ok)
            {
                MessageBox.Show(svc.LastError ?? "", Strings.Current.RecFailed, MessageBoxButton.OK, MessageBoxImage.Error);
                svc.DeleteFile();
                return;
            }
            await VideoUploader.UploadAsync(svc.OutputPath);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, Strings.Current.UploadFailed, MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            svc.Dispose();
        }
    }

    private void OnFailed(RecordingService svc, string error)
    {
        if (_svc != svc || _finishing) return;   // not the session we asked about
        _finishing = true;
        _timer.Stop();
        Close();
        svc.DeleteFile();
        svc.Dispose();
        MessageBox.Show(error, Strings.Current.RecFailed, MessageBoxButton.OK, MessageBoxImage.Error);
    }

    private void Close()
    {
        // Only this session clears Current, so a late Close leaves a newer session registered;
        // window close errors are ignored.
        if (Current == this) Current = null;
        try { _bar.Close(); } catch { }
        try { _frame.Close(); } catch { }
    }
}
