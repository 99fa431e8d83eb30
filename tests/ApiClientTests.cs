/*
 * Integration tests run ApiClient against the shared server from ServerFixture, whose start
 * options fix the figures asserted here: a 1000-byte free quota, a 5000-byte upload limit, latest
 * version 2.1.0 and a known installer. Each test starts with NewClient, which deletes
 * settings.json, so tokens never carry over between tests. The server's accounts, devices and
 * files do persist, which is why the quota test uses a freshly registered device.
 */
using System.Net;
using Calvotec.Services;
using Xunit;

namespace Calvotec.Tests;

public class ApiClientTests(ServerFixture server) : IClassFixture<ServerFixture>
{
    /// <summary>
    /// Fetches links and downloads directly, outside ApiClient, to check what the server actually
    /// serves.
    /// </summary>
    private static readonly HttpClient Http = new();

    /// <summary>
    /// Writes size bytes counting up from seed, wrapping at 256, to a uniquely named temp file, so
    /// each upload's content differs and can be compared byte for byte.
    /// </summary>
    private static string TempFile(int size, byte seed)
    {
        var path = Path.Combine(Path.GetTempPath(), $"calvotec-test-{Guid.NewGuid():N}.png");
        File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)(i + seed)).ToArray());
        return path;
    }

    [Fact]
    public async Task RegisteredDeviceUploadsAndTheLinkServesTheSameBytes()
    {
        var (settings, api) = server.NewClient();
        Assert.True(await api.RegisterDeviceAsync());
        Assert.False(string.IsNullOrEmpty(settings.Data.DeviceToken));
        var file = TempFile(200, 1);

        var r = await api.UploadAsync(file);

        Assert.True(r.Success, r.Error);
        Assert.StartsWith(server.Url + "/i/", r.Url);
        Assert.Equal(File.ReadAllBytes(file), await Http.GetByteArrayAsync(r.Url));
    }

    [Fact]
    public async Task LoginStoresBothTokensAndAWrongPasswordStoresNone()
    {
        var (settings, api) = server.NewClient();
        Assert.False(await api.LoginAsync(ServerFixture.FreeEmail, "wrong"));
        Assert.Null(settings.Data.AccessToken);
        Assert.Null(settings.Data.RefreshToken);

        Assert.True(await api.LoginAsync(ServerFixture.FreeEmail, ServerFixture.FreePassword));
        Assert.False(string.IsNullOrEmpty(settings.Data.AccessToken));
        Assert.False(string.IsNullOrEmpty(settings.Data.RefreshToken));
    }

    [Fact]
    public async Task StaleAccessTokenIsRefreshedAndTheUploadRetried()
    {
        var (settings, api) = server.NewClient();
        await api.LoginAsync(ServerFixture.FreeEmail, ServerFixture.FreePassword);
        var refresh = settings.Data.RefreshToken;
        // The server never issued this access token, so the upload's first request is refused. The
        // upload still succeeds and both tokens change, which shows ApiClient refreshed and
        // retried.
        settings.Data.AccessToken = "stale";

        var r = await api.UploadAsync(TempFile(100, 2));

        Assert.True(r.Success, r.Error);
        Assert.NotEqual("stale", settings.Data.AccessToken);
        Assert.NotEqual(refresh, settings.Data.RefreshToken);
    }

    [Fact]
    public async Task RefusedRefreshClearsBothTokens()
    {
        var (settings, api) = server.NewClient();
        await api.LoginAsync(ServerFixture.FreeEmail, ServerFixture.FreePassword);
        var refresh = settings.Data.RefreshToken;
        Assert.True(await api.RefreshTokensAsync());   // the old refresh token is spent
        // A bad access token paired with the already spent refresh token forces a refresh that the
        // server refuses.
        settings.Data.AccessToken = "stale";
        settings.Data.RefreshToken = refresh;

        Assert.Null(await api.GetAccountAsync());
        Assert.Null(settings.Data.AccessToken);
        Assert.Null(settings.Data.RefreshToken);
    }

    [Fact]
    public async Task AccountReadsBackAndIsProIsUnknownWhenLoggedOut()
    {
        var (_, api) = server.NewClient();
        // With no tokens stored, the PRO state is unknown (null) rather than false.
        Assert.Null(await api.GetIsProAsync());

        await api.LoginAsync(ServerFixture.ProEmail, ServerFixture.ProPassword);
        var account = await api.GetAccountAsync();

        // The expiry is the one given for this account in ServerFixture's account list.
        Assert.Equal(new AccountInfo(ServerFixture.ProEmail, true, new DateTime(2099, 12, 31)), account);
        Assert.True(await api.GetIsProAsync());
    }

    [Fact]
    public async Task WebLoginCodeForALoggedInAccount()
    {
        var (_, api) = server.NewClient();
        Assert.Null(await api.CreateWebLoginCodeAsync());

        await api.LoginAsync(ServerFixture.FreeEmail, ServerFixture.FreePassword);

        Assert.False(string.IsNullOrEmpty(await api.CreateWebLoginCodeAsync()));
    }

    [Fact]
    public async Task FullStorageReportsTheOldestFilesAndFreeUpDeletesThem()
    {
        var (_, api) = server.NewClient();
        await api.RegisterDeviceAsync();
        var oldest = await api.UploadFileAsync(TempFile(400, 3), "video/mp4");
        var newer = await api.UploadFileAsync(TempFile(400, 4), "video/mp4");
        var file = TempFile(400, 5);

        // Two 400-byte files use 800 of the 1000-byte quota, and another 400 would make 1200.
        // Dropping the oldest file (400) brings that to 800, so the server reports 1 file, 400
        // bytes, 800 used and a 1000 quota.
        var full = await api.UploadFileAsync(file, "video/mp4");

        Assert.False(full.Success);
        Assert.Equal("STORAGE_FULL", full.Code);
        Assert.Equal(new StorageInfo(1, 400, 800, 1000), full.Storage);

        // With freeUp, the device's oldest file is deleted to make room, so its link returns 404
        // while the newer one still serves.
        var freed = await api.UploadFileAsync(file, "video/mp4", freeUp: true);

        Assert.True(freed.Success, freed.Error);
        Assert.Equal(HttpStatusCode.NotFound, (await Http.GetAsync(oldest.Url)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Http.GetAsync(newer.Url)).StatusCode);
    }

    [Fact]
    public async Task TooLargeFileIsRefused()
    {
        var (_, api) = server.NewClient();
        await api.RegisterDeviceAsync();

        // 6000 bytes exceeds the 5000-byte upload limit, whatever the quota.
        var r = await api.UploadFileAsync(TempFile(6000, 6), "video/mp4");

        Assert.False(r.Success);
        Assert.Equal("FILE_TOO_LARGE", r.Code);
    }

    [Fact]
    public async Task UpdateCheckComparesVersionsAndTheInstallerDownloads()
    {
        var (_, api) = server.NewClient();
        Assert.Null(await api.CheckUpdateAsync("1.0.0"));   // no device token yet
        await api.RegisterDeviceAsync();

        // 2.0.9 is older than 2.1.0 because versions are compared number by number, not as text.
        // The setup URL is the installer's file name under /downloads/.
        var info = await api.CheckUpdateAsync("2.0.9");
        Assert.Equal(new UpdateInfo("2.1.0", true, server.Url + "/downloads/calvotec-setup.exe"), info);
        Assert.False((await api.CheckUpdateAsync("2.1.0"))!.UpdateAvailable);

        var dest = Path.Combine(Path.GetTempPath(), $"calvotec-setup-{Guid.NewGuid():N}.exe");
        var progress = new LastValue();
        Assert.Equal((true, (string?)null), await api.DownloadSetupAsync(info!.SetupUrl!, dest, progress));
        Assert.Equal(ServerFixture.Setup, File.ReadAllBytes(dest));
        Assert.Equal(100, progress.Value);

        // A missing file gives a failed pair carrying the status text instead of an exception.
        Assert.Equal((false, "HTTP 404"), await api.DownloadSetupAsync(info.SetupUrl + ".missing", dest, progress));
    }

    private sealed class LastValue : IProgress<int>
    {
        public int Value { get; private set; }
        public void Report(int value) => Value = value;
    }
}
