using System.Runtime.CompilerServices;
using Calvotec.Services;
using Microsoft.AspNetCore.Builder;
using Xunit;

// Every test shares one settings.json, as the app does, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Calvotec.Tests;

internal static class ConfigFolder
{
    /// <summary>SettingsService keeps settings.json under the application-data folder, which is
    /// XDG_CONFIG_HOME here: point it at a temporary folder before anything reads it.</summary>
    [ModuleInitializer]
    internal static void Isolate() =>
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("calvotec-config").FullName);

    public static string SettingsFile => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Calvotec", "settings.json");
}

/// <summary>The server replacement on a free loopback port, started once for all tests.</summary>
public sealed class ServerFixture : IAsyncLifetime
{
    public const string ProEmail = "pro@example.com", ProPassword = "pro-pass";
    public const string FreeEmail = "free@example.com", FreePassword = "free-pass";
    public static readonly byte[] Setup = Enumerable.Range(0, 300_000).Select(i => (byte)(i * 7)).ToArray();

    private WebApplication? _app;
    public string Url { get; private set; } = "";

    public async Task InitializeAsync()
    {
        var setup = Path.Combine(Directory.CreateTempSubdirectory("calvotec-setup").FullName, "calvotec-setup.exe");
        await File.WriteAllBytesAsync(setup, Setup);
        _app = Calvotec.Server.Server.Build(new[]
        {
            "--urls", "http://127.0.0.1:0",
            "--accounts", $"{ProEmail}:{ProPassword}:pro:2099-12-31;{FreeEmail}:{FreePassword}",
            "--freeQuota", "1000", "--maxUpload", "5000",
            "--latestVersion", "2.1.0", "--setup", setup,
            "--Logging:LogLevel:Default", "Warning",
        });
        await _app.StartAsync();
        Url = _app.Urls.First();
    }

    public async Task DisposeAsync()
    {
        if (_app is not null) await _app.DisposeAsync();
    }

    /// <summary>A fresh install: no settings file, then the client on the loaded settings as App
    /// builds it, pointed at this server.</summary>
    public (SettingsService Settings, ApiClient Api) NewClient()
    {
        if (File.Exists(ConfigFolder.SettingsFile)) File.Delete(ConfigFolder.SettingsFile);
        var settings = SettingsService.Load();
        settings.Data.ServerUrl = Url + "/";
        return (settings, new ApiClient(settings));
    }
}
