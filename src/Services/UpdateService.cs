using System.IO;
using Calvotec.Windows;

namespace Calvotec.Services;

// Prüft auf neue Versionen (Backend-Endpoint) und spielt bei Bedarf das
// Windows-Setup ein, silent mit Restart.
public class UpdateService
{
    private readonly ApiClient _api;
    private readonly SettingsService _settings;

    public UpdateService(ApiClient api, SettingsService settings)
    {
        _api = api;
        _settings = settings;
    }

    /// <summary>Versionsnummer dieses Builds — Prefix der ProductVersion
    /// ("1.0.X+sha").</summary>
    public static string CurrentVersion
    {
        get
        {
            var processPath = Environment.ProcessPath;
            var productVersion = processPath != null
                ? System.Diagnostics.FileVersionInfo.GetVersionInfo(processPath).ProductVersion
                : null;
            // ProductVersion wins, then the assembly version. "0.0.0" makes any parseable remote
            // version count as newer.
            var raw = productVersion ?? typeof(UpdateService).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";
            var plus = raw.IndexOf('+');
            // Drops build metadata after '+', so "1.0.7+3f2a" becomes "1.0.7".
            return (plus >= 0 ? raw[..plus] : raw).Trim();
        }
    }

    /// <summary>true, wenn <paramref name="remote"/> neuer ist als
    /// <paramref name="local"/>.</summary>
    public static bool IsNewer(string remote, string local)
    {
        var r = ParseVersion(remote);
        var l = ParseVersion(local);
        // An unparseable version on either side never counts as newer, so no update is offered.
        if (r == null || l == null) return false;
        for (int i = 0; i < 4; i++)
        {
            if (r[i] != l[i]) return r[i] > l[i];
        }
        return false;
    }

    private static int[]? ParseVersion(string? v)
    {
        if (string.IsNullOrWhiteSpace(v)) return null;
        var parts = v.Trim().Split('.');
        if (parts.Length > 4) return null;
        var result = new int[4];
        for (int i = 0; i < parts.Length; i++)
        {
            // The digit check rejects signs and spaces that int.TryParse would accept; TryParse
            // still fails on values beyond int range.
            if (parts[i].Length == 0 || !parts[i].All(char.IsDigit)
                || !int.TryParse(parts[i], out result[i])) return null;
        }
        return result;
    }

    /// <summary>Startup-Check: ist Updates-Prüfen aktiv UND ein Build verfügbar,
    /// fragt Calvotec nach — nur mit expliziter Bestätigung wird installiert.</summary>
    public async Task CheckOnStartupAsync()
    {
        if (!_settings.Data.CheckUpdatesOnStartup) return;

        var info = await _api.CheckUpdateAsync(CurrentVersion);
        if (info == null) return; // offline o.ä. — einfach still weitermachen

        // Cleared when no update is available, so a stale pending version does not survive.
        _settings.Data.PendingUpdateVersion = info.UpdateAvailable ? info.LatestVersion : null;
        _settings.Save();

        if (info.UpdateAvailable && info.LatestVersion != null)
        {
            await PromptAndInstallAsync(info);
        }
    }

    /// <summary>Manueller Check. Gibt Rückmeldung ob eine neue Version da ist.</summary>
    public async Task<UpdateCheckResult> CheckNowAsync()
    {
        var info = await _api.CheckUpdateAsync(CurrentVersion);
        if (info == null) return UpdateCheckResult.Failed;

        _settings.Data.PendingUpdateVersion = info.UpdateAvailable ? info.LatestVersion : null;
        _settings.Save();

        if (info.UpdateAvailable && info.LatestVersion != null)
        {
            await PromptAndInstallAsync(info);
            return UpdateCheckResult.UpdateFound;
        }
        return UpdateCheckResult.UpToDate;
    }

    private async Task PromptAndInstallAsync(UpdateInfo info)
    {
        var t = Strings.Current;
        var text = string.Format(t.UpdatesFoundText, info.LatestVersion, CurrentVersion);
        var result = System.Windows.MessageBox.Show(text,
            t.UpdatesFoundTitle, System.Windows.MessageBoxButton.YesNo,
            System.Windows.MessageBoxImage.Question);
        if (result != System.Windows.MessageBoxResult.Yes) return;
        await DownloadAndInstallAsync(info);
    }

    /// <summary>Frischt den Check auf und installiert direkt.</summary>
    public async Task InstallLatestAsync()
    {
        var info = await _api.CheckUpdateAsync(CurrentVersion);
        // Installs without a prompt; a failed check (null) does nothing.
        if (info is { UpdateAvailable: true })
            await DownloadAndInstallAsync(info);
    }

    private async Task DownloadAndInstallAsync(UpdateInfo info)
    {
        var t = Strings.Current;
        if (string.IsNullOrEmpty(info.SetupUrl)) return;
        var fileName = $"calvotec-setup-{info.LatestVersion}.exe";
        // LatestVersion comes from the server; a name with path separators or other invalid
        // characters would point outside the temp folder, so the install is dropped without a
        // message.
        if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) return;
        var dest = Path.Combine(Path.GetTempPath(), fileName);

        var win = new UpdateWindow();
        var progress = new Progress<int>(win.Report);
        win.Show();

        var (ok, error) = await _api.DownloadSetupAsync(info.SetupUrl, dest, progress);
        win.Close();

        if (!ok)
        {
            System.Windows.MessageBox.Show(
                string.IsNullOrEmpty(error) ? t.UpdatesFailed : t.UpdatesFailed + "\n" + error,
                t.UpdatesFoundTitle, System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Warning);
            return;
        }

        // Saved before the setup starts, because Shutdown ends the process right after.
        _settings.Data.UpdateInstalledNotice = info.LatestVersion;
        _settings.Data.PendingUpdateVersion = null;
        _settings.Save();

        // The setup runs without UI, closes the application and restarts it.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(dest,
            "/VERYSILENT /CLOSEAPPLICATIONS /RESTARTAPPLICATIONS")
        { UseShellExecute = true });
        System.Windows.Application.Current.Shutdown();
    }
}

public enum UpdateCheckResult { UpToDate, UpdateFound, Failed }
