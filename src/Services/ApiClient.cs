/*
 * Wraps the server's HTTP API under the "/api/v1" prefix for device registration, file uploads,
 * account lookup, browser login codes, token refresh, update checks, installer download and login.
 * The access, refresh and device tokens live in the shared _settings.Data, and each change to them
 * is persisted with Save. Authenticated requests send a Bearer access token when one exists,
 * otherwise the device token header. On a 401, most calls run RefreshTokensAsync once and, only if
 * it succeeds, rebuild and resend the request once. Most failures become false or null, while
 * upload failures are parsed into an UploadResult.
 */
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace Calvotec.Services;

/// <summary>Podsumowanie miejsca w schowku: liczba upominków i łączna liczba bajtów (plan Free).</summary>
public record StorageInfo(int Count, long Bytes, long UsedBytes, long QuotaBytes);

/// <summary>Konto zalogowane w aplikacji: e-mail, czy plan PRO jest aktywny.</summary>
public record AccountInfo(string? Email, bool IsPro, DateTime? ActiveUntil);

/// <summary>Wynik wysyłki: link przy sukcesie, inaczej treść błędu, jego kod i stan schowka.</summary>
public record UploadResult(bool Success, string? Url, string? Error, string? Code = null, StorageInfo? Storage = null);

/// <summary>Odpowiedź sprawdzenia aktualizacji: najnowsza wersja, czy nowsza od tej, link do instalatora.</summary>
public record UpdateInfo(string? LatestVersion, bool UpdateAvailable, string? SetupUrl);

public class ApiClient
{
    /// <summary>
    /// Used for ordinary calls. The 15-minute client below is used for uploads with a "video/"
    /// content type and for installer downloads.
    /// </summary>
    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(60) };
    private readonly HttpClient _httpLong = new() { Timeout = TimeSpan.FromMinutes(15) };
    private readonly SettingsService _settings;

    public ApiClient(SettingsService settings) => _settings = settings;

    /// <summary>
    /// A trailing slash on ServerUrl is trimmed, so the path "/me" becomes ServerUrl + "/api/v1/me"
    /// with exactly one slash at the join.
    /// </summary>
    private string ApiUrl(string path) => _settings.Data.ServerUrl.TrimEnd('/') + "/api/v1" + path;

    /// <summary>
    /// Posts with no body and no auth. A missing "deviceToken" property throws inside the try, so
    /// any network, status or shape problem returns false and leaves the saved token unchanged.
    /// </summary>
    public async Task<bool> RegisterDeviceAsync()
    {
        try
        {
            var res = await _http.PostAsync(ApiUrl("/devices/register"), content: null);
            if (!res.IsSuccessStatusCode) return false;
            var json = await res.Content.ReadFromJsonAsync<JsonElement>();
            _settings.Data.DeviceToken = json.GetProperty("deviceToken").GetString();
            _settings.Save();
            return true;
        }
        catch { return false; }
    }

    public Task<UploadResult> UploadAsync(string pngPath) => UploadFileAsync(pngPath, "image/png");

    /// <summary>
    /// Unlike the other calls, this has no catch, so a missing file, a network error or a success
    /// body without "slug" or "shortId" throws to the caller.
    /// </summary>
    public async Task<UploadResult> UploadFileAsync(string path, string contentType, bool freeUp = false)
    {
        var url = ApiUrl("/gifts");
        if (freeUp) url += "?freeUp=true";
        var res = await SendUploadAsync(path, contentType, url);

        // 401 = wygasł access token → odśwież i ponów
        if (res.StatusCode == System.Net.HttpStatusCode.Unauthorized && await RefreshTokensAsync())
        {
            // The request is rebuilt from the path, not resent. A sent HttpRequestMessage cannot
            // be sent again, and the first file stream has already been disposed. The retry picks
            // up the refreshed access token.
            res = await SendUploadAsync(path, contentType, url);
        }

        // The returned link is ServerUrl + "/i/" + shortId. The slug is only written to the log.
        if (res.IsSuccessStatusCode)
        {
            var json = await res.Content.ReadFromJsonAsync<JsonElement>();
            Log($"upload OK → {json.GetProperty("slug").GetString()}");
            // link do bezpośredniej grafiki
            return new UploadResult(true, $"{_settings.Data.ServerUrl.TrimEnd('/')}/i/{json.GetProperty("shortId").GetString()}", null);
        }
        // The body is read here for the log and read again in ParseErrorAsync.
        Log($"upload FAIL HTTP {(int)res.StatusCode} {await res.Content.ReadAsStringAsync()}");
        return await ParseErrorAsync(res);
    }

    /// <summary>
    /// Sends the file as the multipart field "file" under its own file name. The access token wins
    /// over the device token, and a request with neither goes out without auth. The form and the
    /// file stream are disposed when this method returns.
    /// </summary>
    private async Task<HttpResponseMessage> SendUploadAsync(string path, string contentType, string url)
    {
        using var form = new MultipartFormDataContent();
        await using var fs = File.OpenRead(path);
        var sc = new StreamContent(fs);
        sc.Headers.ContentType = new MediaTypeHeaderValue(contentType);
        form.Add(sc, "file", Path.GetFileName(path));

        using var req = new HttpRequestMessage(HttpMethod.Post, url) { Content = form };
        if (!string.IsNullOrEmpty(_settings.Data.AccessToken))
            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _settings.Data.AccessToken);
        else if (!string.IsNullOrEmpty(_settings.Data.DeviceToken))
            req.Headers.Add("X-Device-Token", _settings.Data.DeviceToken);

        return await (contentType.StartsWith("video/") ? _httpLong : _http).SendAsync(req);
    }

    /// <summary>Log diagnostyczny w %APPDATA%/Calvotec/calvotec.log.</summary>
    private static readonly string LogPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Calvotec", "calvotec.log");

    /// <summary>
    /// AppendAllText does not create the Calvotec folder. Any exception, including a missing
    /// folder, is swallowed, so logging can never fail a caller.
    /// </summary>
    private static void Log(string message)
    {
        try { File.AppendAllText(LogPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}\n"); }
        catch { }
    }

    /// <summary>
    /// The raw body always becomes Error. If the body is non-JSON or not a JSON object, the catch
    /// leaves both code and storage null. If it parses as an object, storage is always created,
    /// with 0 for every absent number.
    /// </summary>
    private static async Task<UploadResult> ParseErrorAsync(HttpResponseMessage res)
    {
        var body = await res.Content.ReadAsStringAsync();
        string? code = null;
        StorageInfo? storage = null;
        try
        {
            using var doc = JsonDocument.Parse(body);
            var root = doc.RootElement;
            if (root.TryGetProperty("code", out var c) && c.ValueKind == JsonValueKind.String)
                code = c.GetString();
            storage = new StorageInfo(
                (int)Num("count"), Num("bytes"), Num("usedBytes"), Num("quotaBytes"));
            // Gives 0 when the property is missing or is not an integer that fits in a long, for
            // example 1.5.
            long Num(string n) => root.TryGetProperty(n, out var e) && e.TryGetInt64(out var v) ? v : 0;
        }
        catch { }
        // A 413 whose body gave no code, such as an HTML error page, still yields code
        // "FILE_TOO_LARGE", with storage null.
        if (code == null && res.StatusCode == System.Net.HttpStatusCode.RequestEntityTooLarge)
            code = "FILE_TOO_LARGE";
        return new UploadResult(false, null, body, code, storage);
    }

    /// <summary>Plan konta z serwera: true = PRO, false = Free, null = nieznane (brak łącza / nie zalogowano).</summary>
    public async Task<bool?> GetIsProAsync() => (await GetAccountAsync())?.IsPro;

    /// <summary>Dane konta z serwera (GET /me); null gdy brak łącza/autoryzacji.</summary>
    public async Task<AccountInfo?> GetAccountAsync()
    {
        // Without an access token, returns null and makes no request.
        if (string.IsNullOrEmpty(_settings.Data.AccessToken)) return null;
        try
        {
            var res = await SendMeAsync();
            if (res.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                if (!await RefreshTokensAsync()) return null;
                res = await SendMeAsync();
            }
            if (!res.IsSuccessStatusCode) return null;
            var json = await res.Content.ReadFromJsonAsync<JsonElement>();
            // GetString throws for non-string values, and the catch then turns the whole result
            // into null.
            var email = json.TryGetProperty("email", out var em) ? em.GetString() : null;
            var isPro = false;
            DateTime? until = null;
            if (json.TryGetProperty("subscription", out var sub))
            {
                // A missing subscription leaves IsPro false. A non-boolean isPro throws, and the
                // whole result becomes null.
                if (sub.TryGetProperty("isPro", out var p)) isPro = p.GetBoolean();
                // Parsing uses the current culture. An unparseable or non-string date leaves
                // ActiveUntil null without failing the call.
                if (sub.TryGetProperty("activeUntil", out var au) && au.ValueKind == JsonValueKind.String
                    && DateTime.TryParse(au.GetString(), out var d)) until = d;
            }
            return new AccountInfo(email, isPro, until);
        }
        catch { return null; }
    }

    /// <summary>Jednorazowy kod do przeglądarki (POST /auth/web-login); null gdy nieudane.</summary>
    public async Task<string?> CreateWebLoginCodeAsync()
    {
        // Follows the same token check, one-time refresh and retry as GetAccountAsync. It returns
        // null when there is no "code" property.
        if (string.IsNullOrEmpty(_settings.Data.AccessToken)) return null;
        try
        {
            var res = await SendWebLoginAsync();
            if (res.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                if (!await RefreshTokensAsync()) return null;
                res = await SendWebLoginAsync();
            }
            if (!res.IsSuccessStatusCode) return null;
            var json = await res.Content.ReadFromJsonAsync<JsonElement>();
            return json.TryGetProperty("code", out var c) ? c.GetString() : null;
        }
        catch { return null; }
    }

    /// <summary>
    /// A fresh request is built on each call because it cannot be resent. The token is read at call
    /// time, so the retry after a refresh uses the new one.
    /// </summary>
    private Task<HttpResponseMessage> SendWebLoginAsync()
    {
        var req = new HttpRequestMessage(HttpMethod.Post, ApiUrl("/auth/web-login"));
        req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _settings.Data.AccessToken);
        return _http.SendAsync(req);
    }

    private Task<HttpResponseMessage> SendMeAsync()
    {
        var req = new HttpRequestMessage(HttpMethod.Get, ApiUrl("/me"));
        req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _settings.Data.AccessToken);
        return _http.SendAsync(req);
    }

    /// <summary>Obraca refresh token na nową parę. false gdy sesja wygasła (401).</summary>
    public async Task<bool> RefreshTokensAsync()
    {
        // Without a refresh token, returns false at once.
        var refresh = _settings.Data.RefreshToken;
        if (string.IsNullOrEmpty(refresh)) return false;
        try
        {
            var res = await _http.PostAsJsonAsync(ApiUrl("/auth/refresh"), new { refreshToken = refresh });
            // A 401 means the refresh token was rejected, so both tokens are cleared and saved,
            // logging the user out. The device token is kept.
            if (res.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                _settings.Data.AccessToken = _settings.Data.RefreshToken = null;
                _settings.Save();
                return false;
            }
            // Other failures, including network exceptions, keep the stored tokens so a later call
            // can try again.
            if (!res.IsSuccessStatusCode) return false;
            var json = await res.Content.ReadFromJsonAsync<JsonElement>();
            // Both tokens are replaced together, because the server returns a new refresh token
            // along with the access token.
            _settings.Data.AccessToken = json.GetProperty("accessToken").GetString();
            _settings.Data.RefreshToken = json.GetProperty("refreshToken").GetString();
            _settings.Save();
            return true;
        }
        catch { return false; }
    }

    public async Task<UpdateInfo?> CheckUpdateAsync(string version)
    {
        // Needs at least one token. Otherwise it returns null without a request.
        if (string.IsNullOrEmpty(_settings.Data.AccessToken)
            && string.IsNullOrEmpty(_settings.Data.DeviceToken)) return null;
        try
        {
            var req = new HttpRequestMessage(HttpMethod.Post, ApiUrl("/updates/check"))
            { Content = JsonContent.Create(new { version }) };
            AddAuth(req);
            var res = await _http.SendAsync(req);
            // Only access-token auth is refreshed and retried. A 401 under the device token alone
            // just returns null.
            if (res.StatusCode == System.Net.HttpStatusCode.Unauthorized
                && !string.IsNullOrEmpty(_settings.Data.AccessToken)
                && await RefreshTokensAsync())
            {
                req = new HttpRequestMessage(HttpMethod.Post, ApiUrl("/updates/check"))
                { Content = JsonContent.Create(new { version }) };
                AddAuth(req);
                res = await _http.SendAsync(req);
            }
            if (!res.IsSuccessStatusCode) return null;
            var json = await res.Content.ReadFromJsonAsync<JsonElement>();
            var latest = json.TryGetProperty("latestVersion", out var lv)
                         && lv.ValueKind == JsonValueKind.String ? lv.GetString() : null;
            // A non-boolean value throws, and the catch then makes the whole result null.
            var available = json.TryGetProperty("updateAvailable", out var ua) && ua.GetBoolean();
            var url = json.TryGetProperty("setupUrl", out var su) && su.ValueKind == JsonValueKind.String
                      ? su.GetString() : null;
            // A relative setupUrl such as "/setup.exe" becomes ServerUrl + "/setup.exe". Both http
            // and https URLs, in any letter case, are kept as they are.
            if (url != null && !url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                url = _settings.Data.ServerUrl.TrimEnd('/') + url;
            return new UpdateInfo(latest, available, url);
        }
        catch { return null; }
    }

    /// <summary>Pobiera instalator do pliku, raportując postęp 0–100.</summary>
    public async Task<(bool Ok, string? Error)> DownloadSetupAsync(
        string url, string destPath, IProgress<int>? progress)
    {
        try
        {
            // Sends no auth header. ResponseHeadersRead lets the body be streamed to disk instead
            // of buffered in memory.
            using var res = await _httpLong.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
            if (!res.IsSuccessStatusCode) return (false, $"HTTP {(int)res.StatusCode}");
            // Without a Content-Length, total stays -1 and no progress is reported.
            var total = res.Content.Headers.ContentLength ?? -1L;
            await using var src = await res.Content.ReadAsStreamAsync();
            // FileMode.Create overwrites any existing file at destPath.
            await using var dst = new FileStream(destPath, FileMode.Create, FileAccess.Write, FileShare.None);
            var buf = new byte[81920];
            long read = 0; int n;
            while ((n = await src.ReadAsync(buf)) > 0)
            {
                await dst.WriteAsync(buf.AsMemory(0, n));
                read += n;
                // For example, with total 200000 and read 81920, progress reports 40. Progress
                // reaches 100 when the last chunk is written.
                if (total > 0) progress?.Report((int)(read * 100 / total));
            }
            return (true, null);
        }
        catch (Exception ex) { return (false, ex.Message); }
    }

    /// <summary>
    /// Uses the same precedence as SendUploadAsync: a Bearer access token when present, else the
    /// device token header, else no auth.
    /// </summary>
    private void AddAuth(HttpRequestMessage req)
    {
        if (!string.IsNullOrEmpty(_settings.Data.AccessToken))
            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _settings.Data.AccessToken);
        else if (!string.IsNullOrEmpty(_settings.Data.DeviceToken))
            req.Headers.Add("X-Device-Token", _settings.Data.DeviceToken);
    }

    /// <summary>
    /// The device token, possibly null, is sent with the credentials. On any failure, it returns
    /// false and leaves the stored tokens untouched.
    /// </summary>
    public async Task<bool> LoginAsync(string email, string password)
    {
        try
        {
            var res = await _http.PostAsJsonAsync(ApiUrl("/auth/login"),
                new { email, password, deviceToken = _settings.Data.DeviceToken });
            if (!res.IsSuccessStatusCode) return false;
            var json = await res.Content.ReadFromJsonAsync<JsonElement>();
            _settings.Data.AccessToken = json.GetProperty("accessToken").GetString();
            _settings.Data.RefreshToken = json.GetProperty("refreshToken").GetString();
            _settings.Save();
            return true;
        }
        catch { return false; }
    }
}
