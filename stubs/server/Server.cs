// Replacement for the program's web service (device registration, log-in, account, uploads with
// their storage quota, update checks, and the two web pages the tray opens), which cannot be had
// here. It serves only the endpoints the app calls, with the JSON names ApiClient reads, and keeps
// everything in memory. PRO cannot be bought from it.
//
// Start options (ASP.NET configuration, so `--name value`):
//   --urls http://127.0.0.1:5080                    loopback address to listen on
//   --accounts "a@b.c:secret:pro:2027-12-31;d@e.f:pw"  email:password[:pro[:PRO end date]], ';'-separated
//   --freeQuota BYTES  --proQuota BYTES  --maxUpload BYTES
//   --latestVersion 1.2.0  --setup path/to/installer.exe
using System.Globalization;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Http.Features;

namespace Calvotec.Server;

public static class Server
{
    public static Task Main(string[] args) => Build(args).RunAsync();

    /// <summary>The service built from its start options, ready to start.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = null);
        builder.Services.Configure<FormOptions>(f => f.MultipartBodyLengthLimit = long.MaxValue);
        var app = builder.Build();
        var store = new Store(app.Configuration);

        var api = app.MapGroup("/api/v1");

        api.MapPost("/devices/register", () => Results.Ok(new { deviceToken = store.RegisterDevice() }));

        api.MapPost("/auth/login", (LoginRequest r) =>
            store.Login(r.Email, r.Password) is { } s
                ? Results.Ok(new { accessToken = s.Access, refreshToken = s.Refresh })
                : Results.Unauthorized());

        api.MapPost("/auth/refresh", (RefreshRequest r) =>
            store.Refresh(r.RefreshToken) is { } s
                ? Results.Ok(new { accessToken = s.Access, refreshToken = s.Refresh })
                : Results.Unauthorized());

        api.MapGet("/me", (HttpContext ctx) =>
            store.AccountOf(ctx.Request) is { } a
                ? Results.Ok(new { email = a.Email, subscription = new { isPro = a.IsPro, activeUntil = a.Until?.ToString("yyyy-MM-dd") } })
                : Results.Unauthorized());

        api.MapPost("/auth/web-login", (HttpContext ctx) =>
            store.AccountOf(ctx.Request) is { } a ? Results.Ok(new { code = store.NewWebCode(a.Email) }) : Results.Unauthorized());

        // The browser is logged in by a one-time code from /auth/web-login.
        app.MapGet("/dashboard", (string? code) => Page("My screenshots", store.TakeWebCode(code) is { } a
            ? $"<p>{Html(a.Email)}</p><ul>{string.Concat(store.GiftsOf("account:" + a.Email).Select(g => $"<li><a href=\"/i/{g.ShortId}\">{g.ShortId}</a></li>"))}</ul>"
            : NotLoggedIn));

        app.MapGet("/pro", (string? code) => Page("PRO", store.TakeWebCode(code) is { } a
            ? $"<p>{Html(a.Email)}: {(a.IsPro ? "PRO" + (a.Until is { } u ? " until " + u.ToString("yyyy-MM-dd") : "") : "Free")}</p><p>PRO cannot be bought here.</p>"
            : NotLoggedIn));

        api.MapPost("/gifts", async (HttpContext ctx) =>
        {
            if (store.OwnerOf(ctx.Request) is not { } owner) return Results.Unauthorized();
            var form = await ctx.Request.ReadFormAsync();
            if (form.Files["file"] is not { } file) return Results.BadRequest(new { code = "NO_FILE" });
            if (file.Length > store.MaxUpload)
                return Results.Json(new { code = "FILE_TOO_LARGE" }, statusCode: StatusCodes.Status413PayloadTooLarge);
            using var ms = new MemoryStream();
            await file.CopyToAsync(ms);
            bool freeUp = ctx.Request.Query["freeUp"] == "true";
            return store.Upload(owner, ms.ToArray(), file.ContentType, freeUp);
        });

        app.MapGet("/i/{shortId}", (string shortId) =>
            store.Find(shortId) is { } g ? Results.File(g.Data, g.ContentType) : Results.NotFound());

        api.MapPost("/updates/check", (HttpContext ctx, CheckRequest r) =>
        {
            if (store.OwnerOf(ctx.Request) is null) return Results.Unauthorized();
            var setup = store.SetupPath is { } p ? "/downloads/" + Path.GetFileName(p) : null;
            return Results.Ok(new { latestVersion = store.LatestVersion, updateAvailable = Store.IsNewer(store.LatestVersion, r.Version), setupUrl = setup });
        });

        app.MapGet("/downloads/{file}", (string file) =>
            store.SetupPath is { } p && file == Path.GetFileName(p) && File.Exists(p)
                ? Results.File(Path.GetFullPath(p), "application/octet-stream")
                : Results.NotFound());

        return app;
    }

    private const string NotLoggedIn = "<p>This browser is not logged in.</p>";

    private static string Html(string text) => System.Net.WebUtility.HtmlEncode(text);

    private static IResult Page(string title, string body) =>
        Results.Content($"<!doctype html><title>{title}</title><h1>{title}</h1>{body}", "text/html");

    private record LoginRequest(string? Email, string? Password, string? DeviceToken);
    private record RefreshRequest(string? RefreshToken);
    private record CheckRequest(string? Version);
}

internal record Account(string Email, string Password, bool Pro, DateTime? Until)
{
    public bool IsPro => Pro && (Until is null || Until >= DateTime.UtcNow.Date);
}

internal record Session(string Email, string Access, string Refresh);

internal record Gift(string ShortId, string Owner, byte[] Data, string ContentType);

/// <summary>Accounts, sessions, devices and uploaded files, behind one lock.</summary>
internal class Store
{
    private readonly object _gate = new();
    private readonly Dictionary<string, Account> _accounts = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _devices = new();
    private readonly Dictionary<string, Session> _byAccess = new();
    private readonly Dictionary<string, Session> _byRefresh = new();
    /// <summary>One-time web log-in codes and the e-mail each names.</summary>
    private readonly Dictionary<string, string> _webCodes = new();
    /// <summary>Oldest first.</summary>
    private readonly List<Gift> _gifts = new();
    private readonly long _freeQuota, _proQuota;

    public long MaxUpload { get; }
    public string LatestVersion { get; }
    public string? SetupPath { get; }

    public Store(IConfiguration cfg)
    {
        foreach (var entry in (cfg["accounts"] ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var f = entry.Split(':');
            DateTime? until = f.Length > 3 ? DateTime.Parse(f[3], CultureInfo.InvariantCulture) : null;
            _accounts[f[0]] = new Account(f[0], f[1], f.Length > 2 && f[2] == "pro", until);
        }
        _freeQuota = cfg.GetValue("freeQuota", 1L << 30);
        _proQuota = cfg.GetValue("proQuota", 10L << 30);
        MaxUpload = cfg.GetValue("maxUpload", 200L << 20);
        LatestVersion = cfg["latestVersion"] ?? "1.0.0";
        SetupPath = cfg["setup"];
    }

    public static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

    public string RegisterDevice()
    {
        var token = NewToken();
        lock (_gate) _devices.Add(token);
        return token;
    }

    public Session? Login(string? email, string? password)
    {
        lock (_gate)
            return email is not null && _accounts.TryGetValue(email, out var a) && a.Password == password ? Issue(a.Email) : null;
    }

    /// <summary>A new pair for a known refresh token; the old pair stops working.</summary>
    public Session? Refresh(string? refresh)
    {
        lock (_gate)
        {
            if (refresh is null || !_byRefresh.Remove(refresh, out var old)) return null;
            _byAccess.Remove(old.Access);
            return Issue(old.Email);
        }
    }

    private Session Issue(string email)
    {
        var s = new Session(email, NewToken(), NewToken());
        _byAccess[s.Access] = s;
        _byRefresh[s.Refresh] = s;
        return s;
    }

    public string NewWebCode(string email)
    {
        var code = NewToken();
        lock (_gate) _webCodes[code] = email;
        return code;
    }

    /// <summary>The account a web log-in code names; the code is spent.</summary>
    public Account? TakeWebCode(string? code)
    {
        lock (_gate)
            return code is not null && _webCodes.Remove(code, out var email) ? _accounts[email] : null;
    }

    public Account? AccountOf(HttpRequest req)
    {
        var auth = req.Headers.Authorization.ToString();
        if (!auth.StartsWith("Bearer ")) return null;
        lock (_gate)
            return _byAccess.TryGetValue(auth["Bearer ".Length..], out var s) ? _accounts[s.Email] : null;
    }

    /// <summary>Who an upload or update check is for: a logged-in account (Bearer) or a device.</summary>
    public string? OwnerOf(HttpRequest req)
    {
        if (req.Headers.Authorization.Count > 0)
            return AccountOf(req) is { } a ? "account:" + a.Email : null;
        var device = req.Headers["X-Device-Token"].ToString();
        lock (_gate)
            return _devices.Contains(device) ? "device:" + device : null;
    }

    /// <summary>
    /// Stores the file when it fits the owner's quota. Otherwise the answer names the oldest
    /// files that would have to go; with <paramref name="freeUp"/> a free account's oldest files
    /// are deleted to make room.
    /// </summary>
    public IResult Upload(string owner, byte[] data, string contentType, bool freeUp)
    {
        lock (_gate)
        {
            var mine = GiftsOf(owner);
            long used = mine.Sum(g => (long)g.Data.Length);
            bool pro = owner.StartsWith("account:") && _accounts[owner["account:".Length..]].IsPro;
            long quota = pro ? _proQuota : _freeQuota;
            if (used + data.Length > quota)
            {
                int count = 0;
                long bytes = 0;
                while (count < mine.Count && used - bytes + data.Length > quota) bytes += mine[count++].Data.Length;
                if (!freeUp || pro || used - bytes + data.Length > quota)
                    return Results.Json(new { code = "STORAGE_FULL", count, bytes, usedBytes = used, quotaBytes = quota },
                        statusCode: StatusCodes.Status507InsufficientStorage);
                foreach (var g in mine.Take(count)) _gifts.Remove(g);
            }
            var gift = new Gift(NewToken()[..8], owner, data, contentType);
            _gifts.Add(gift);
            return Results.Ok(new { slug = NewToken(), shortId = gift.ShortId });
        }
    }

    public List<Gift> GiftsOf(string owner)
    {
        lock (_gate) return _gifts.Where(g => g.Owner == owner).ToList();
    }

    public Gift? Find(string shortId)
    {
        lock (_gate) return _gifts.FirstOrDefault(g => g.ShortId == shortId);
    }

    /// <summary>Compares up to four dot-separated numbers; anything unreadable is not newer.</summary>
    public static bool IsNewer(string latest, string? current)
    {
        int[]? Parse(string? v)
        {
            var parts = (v ?? "").Split('.');
            var n = new int[4];
            if (parts.Length > 4) return null;
            for (int i = 0; i < parts.Length; i++)
                if (!int.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out n[i])) return null;
            return n;
        }
        if (Parse(latest) is not { } l || Parse(current) is not { } c) return false;
        for (int i = 0; i < 4; i++)
            if (l[i] != c[i]) return l[i] > c[i];
        return false;
    }
}
