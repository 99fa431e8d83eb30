using System;
using System.IO;
using System.Text.Json;

namespace Calvotec.Services;

/// <summary>Serialized to %APPDATA%\Calvotec\settings.json.</summary>
public class SettingsData
{
    public string ServerUrl { get; set; } = "https://calvotec.com";
    public string? DeviceToken { get; set; }
    public string? AccessToken { get; set; }
    public string? RefreshToken { get; set; }
    // Legacy separate URLs; folded into ServerUrl on load.
    public string? ApiBaseUrl { get; set; }
    public string? WebBaseUrl { get; set; }
    public string Hotkey { get; set; } = "PrintScreen";
    /// <summary>Folder the editor's Save dialog opens in; null = Pictures\Calvotec.</summary>
    public string? SaveFolder { get; set; }
    public string Language { get; set; } = "en";
    public bool RunAtStartup { get; set; } = true;
    public bool Sounds { get; set; } = true;
    public bool OpenInBrowser { get; set; } = true;
    public bool OpenVideoInBrowser { get; set; } = true;
    public string StrokeColor { get; set; } = "#F44336";
    public double StrokeThickness { get; set; } = 3;
    public bool StartupWarned { get; set; } = false;
    // Remembered recording audio choices.
    public string? RecSystemAudio { get; set; }
    public string? RecMicrophone { get; set; }
    public bool Rulers { get; set; } = false;
    // Remembered ruler measurement unit across capture sessions.
    public string RulerUnit { get; set; } = "px";
    // Precise ruler scale; null = not set.
    public double? RulerPxPerUnit { get; set; }
    // Custom unit name in the ruler menu.
    public string? RulerCustomName { get; set; }
    public bool CheckUpdatesOnStartup { get; set; } = true;
    /// <summary>Capture-bar launcher position; null = default placement.</summary>
    public int? LauncherX { get; set; }
    public int? LauncherY { get; set; }
    // Version whose update is pending.
    public string? PendingUpdateVersion { get; set; }
    // Version to announce once as installed.
    public string? UpdateInstalledNotice { get; set; }
}

/// <summary>
/// Loads/saves %APPDATA%\Calvotec\settings.json.
///
/// On first run the language is taken from the legacy registry value
/// HKCU\Software\Calvotec\Language when it is a supported code.
/// </summary>
public class SettingsService
{
    private static readonly string Dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Calvotec");
    private static readonly string FilePath = Path.Combine(Dir, "settings.json");

    public SettingsData Data { get; private set; } = new();

    public static SettingsService Load()
    {
        var s = new SettingsService();
        try
        {
            if (File.Exists(FilePath))
            {
                // Missing properties keep their initializer defaults, so older files gain new
                // settings with their default values.
                var loaded = JsonSerializer.Deserialize<SettingsData>(File.ReadAllText(FilePath));
                if (loaded is not null)
                {
                    // Older settings had separate API/web URLs; fold them into the server root.
                    if (loaded.ApiBaseUrl is not null || loaded.WebBaseUrl is not null)
                    { loaded.ServerUrl = (loaded.ApiBaseUrl ?? loaded.WebBaseUrl)!.TrimEnd('/'); loaded.ApiBaseUrl = loaded.WebBaseUrl = null; }
                    s.Data = loaded;
                }
            }
            else
            {
                // First run: legacy migration (HKCU Software\Calvotec\Language).
                using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Calvotec");
                var lang = key?.GetValue("Language") as string;
                // Only these language codes are accepted; any other registry value keeps the
                // default "en".
                if (lang is "en" or "ru" or "fr" or "de" or "zh" or "ja")
                    s.Data.Language = lang;
            }
        }
        // A file that cannot be read is kept beside it, so the next save does not overwrite it.
        catch { try { if (File.Exists(FilePath)) File.Copy(FilePath, FilePath + ".bak", true); } catch { } }
        return s;
    }

    public void Save()
    {
        Directory.CreateDirectory(Dir);
        // Unlike Load, errors here propagate to the caller.
        File.WriteAllText(FilePath, JsonSerializer.Serialize(Data, new JsonSerializerOptions { WriteIndented = true }));
    }
}
