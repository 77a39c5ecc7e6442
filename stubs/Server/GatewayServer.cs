// Replaces the operator's gateway, the IRIS offer engine and the version service: hosts
// GatewayState on Kestrel, HTTPS on 127.0.0.1 only (POST /gateway, /iris, /version), prints each
// request and reply, and is the server's Main (run until killed) or hosted in-process by tests.
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;

namespace StubServer;

public sealed class GatewayServer : IAsyncDisposable
{
    /// <summary>The app's own AppVersion (its resource table), the default newest version.</summary>
    public const double AppVersion = 2.0;

    readonly WebApplication app;
    readonly Action<string> log;

    public GatewayState State { get; }
    public IReadOnlyDictionary<string, User> Users => State.Users;
    /// <summary>A snapshot of the recorded transactions, oldest first.</summary>
    public IReadOnlyList<Transaction> Transactions => State.Transactions;
    /// <summary>What /version answers; can be changed while running.</summary>
    public double LatestVersion { get; set; }
    public int Port { get; }
    public string BaseUrl => $"https://127.0.0.1:{Port}";

    GatewayServer(WebApplication app, GatewayState state, double latestVersion, int port, Action<string> log)
    {
        this.app = app; State = state; LatestVersion = latestVersion; Port = port; this.log = log;
    }

    /// <summary>Loads the users and starts listening; log defaults to the console.</summary>
    public static async Task<GatewayServer> StartAsync(string usersCsvPath, string certPath, string keyPath,
        double latestVersion = AppVersion, int port = 8543, Action<string>? log = null)
    {
        log ??= Console.WriteLine;
        var state = new GatewayState(usersCsvPath, log);
        using var pem = X509Certificate2.CreateFromPemFile(certPath, keyPath);
        // Re-imported so the key is not ephemeral, which TLS on some platforms refuses.
        var cert = X509CertificateLoader.LoadPkcs12(pem.Export(X509ContentType.Pkcs12), null);
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, l => l.UseHttps(cert)));
        var app = builder.Build();
        var server = new GatewayServer(app, state, latestVersion, port, log);
        app.Run(server.Dispatch);
        await app.StartAsync();
        log($"Replacement server listening on {server.BaseUrl} (POST /gateway, /iris, /version)");
        return server;
    }

    async Task Dispatch(HttpContext ctx)
    {
        var path = ctx.Request.Path.Value ?? "";
        using var reader = new StreamReader(ctx.Request.Body, Encoding.UTF8);
        var body = await reader.ReadToEndAsync();
        var shown = body.ReplaceLineEndings(" ");
        string reply, kind = "text/plain; charset=utf-8";
        if (!HttpMethods.IsPost(ctx.Request.Method)) { ctx.Response.StatusCode = 405; return; }
        if (path.Equals("/gateway", StringComparison.OrdinalIgnoreCase) || path.StartsWith("/gateway&", StringComparison.OrdinalIgnoreCase))
        {
            // ListNames sends /gateway?SOURCE=IRIS&BONUS=..; a "/gateway&BONUS=.." path is read the same way.
            var query = GatewayState.ParseForm(ctx.Request.QueryString.HasValue ? ctx.Request.QueryString.Value![1..] : "");
            foreach (var kv in GatewayState.ParseForm(path["/gateway".Length..])) query[kv.Key] = kv.Value;
            log($"gateway <- {shown}{(query.Count > 0 ? "  [" + string.Join("&", query.Select(kv => kv.Key + "=" + kv.Value)) + "]" : "")}");
            reply = State.HandleGateway(body, query);
            log($"gateway -> {reply.Replace("\r", "\\r").Replace("\n", "\\n")}");
        }
        else if (path.Equals("/iris", StringComparison.OrdinalIgnoreCase))
        {
            log($"iris <- {shown}");
            reply = State.HandleIris(body);
            kind = "application/json; charset=utf-8";
            log($"iris -> {reply}");
        }
        else if (path.Equals("/version", StringComparison.OrdinalIgnoreCase))
        {
            log($"version <- {shown}");
            reply = JsonSerializer.Serialize(new { statusCode = 200, status = true, successMsg = "OK", dataObject = LatestVersion });
            kind = "application/json; charset=utf-8";
            log($"version -> {reply}");
        }
        else { ctx.Response.StatusCode = 404; return; }
        ctx.Response.ContentType = kind;
        await ctx.Response.WriteAsync(reply);
    }

    public Task StopAsync() => app.StopAsync();

    public async ValueTask DisposeAsync()
    {
        await app.StopAsync();
        await app.DisposeAsync();
    }

    /// <summary>--users FILE --cert PEM --key PEM (defaults: env SERVER_CERT, SERVER_KEY) --latest-version N --port N</summary>
    public static async Task<int> Main(string[] args)
    {
        string users = Path.Combine(AppContext.BaseDirectory, "users.csv");
        string? cert = Environment.GetEnvironmentVariable("SERVER_CERT"), key = Environment.GetEnvironmentVariable("SERVER_KEY");
        double latest = AppVersion;
        int port = 8543;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            var v = args[i + 1];
            switch (args[i])
            {
                case "--users": users = v; break;
                case "--cert": cert = v; break;
                case "--key": key = v; break;
                case "--latest-version": latest = double.Parse(v, System.Globalization.CultureInfo.InvariantCulture); break;
                case "--port": port = int.Parse(v); break;
                default: Console.Error.WriteLine($"Unknown option {args[i]}"); return 2;
            }
        }
        if (args.Length % 2 != 0) { Console.Error.WriteLine($"Option {args[^1]} needs a value"); return 2; }
        if (string.IsNullOrEmpty(cert) || string.IsNullOrEmpty(key))
        {
            Console.Error.WriteLine("No certificate: run `source stubs/Server/cert.sh` first or pass --cert and --key");
            return 2;
        }
        await using var server = await StartAsync(users, cert, key, latest, port);
        var stop = new TaskCompletionSource();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
        using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.TrySetResult(); });
        await stop.Task;
        return 0;
    }
}
