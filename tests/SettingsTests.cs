/*
 * Two xUnit tests run settings through the real settings file: one writes legacy JSON directly and
 * checks how loading folds it, the other saves edits and reloads them.
 */
using Calvotec.Services;
using Xunit;

namespace Calvotec.Tests;

public class SettingsTests
{
    [Fact]
    public void LegacyUrlsFoldIntoServerUrl()
    {
        // File.WriteAllText throws if the folder is missing, so it is created first.
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFolder.SettingsFile)!);
        File.WriteAllText(ConfigFolder.SettingsFile,
            """{ "ApiBaseUrl": "https://api.example.com/", "WebBaseUrl": "https://web.example.com", "Hotkey": "F9" }""");

        var d = SettingsService.Load().Data;

        // The API URL, not the web one, becomes ServerUrl, with its trailing slash dropped.
        Assert.Equal("https://api.example.com", d.ServerUrl);
        Assert.Null(d.ApiBaseUrl);
        Assert.Null(d.WebBaseUrl);
        Assert.Equal("F9", d.Hotkey);
        Assert.True(d.Sounds);   // missing settings keep their defaults
    }

    [Fact]
    public void SavedSettingsLoadBack()
    {
        var s = SettingsService.Load();
        s.Data.RulerUnit = "custom";
        s.Data.RulerPxPerUnit = 37.5;
        // An empty string must round-trip as empty, not null or a default.
        s.Data.RecMicrophone = "";
        s.Save();

        var d = SettingsService.Load().Data;

        Assert.Equal("custom", d.RulerUnit);
        Assert.Equal(37.5, d.RulerPxPerUnit);
        Assert.Equal("", d.RecMicrophone);
    }
}
