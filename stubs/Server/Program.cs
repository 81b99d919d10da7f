// Stand-in of the company server SoldeTor logs in to: HTTPS on a loopback port, started from the console (Main) or in-process (StubServer.Start).
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace SoldeTor.StubServer
{
    public sealed class StubServer : IDisposable, IAsyncDisposable
    {
        public WebApplication App { get; private set; }
        public Store Store { get; private set; }
        public Phone Phone { get; private set; }
        public int Port { get; private set; }
        public X509Certificate2 Certificate { get; private set; }

        /// <summary>https://127.0.0.1:&lt;port&gt;/</summary>
        public string BaseUrl => $"https://127.0.0.1:{Port}/";
        /// <summary>The web-app URL the app is given at login.</summary>
        public string WebAppUrl => BaseUrl + "xphoneconnect/mobile/";
        public string WebClientApiUrl => BaseUrl + "WebClientApi";

        /// <summary>
        /// Starts the server on 127.0.0.1:<paramref name="port"/> (0 = a free port, see <see cref="Port"/>) with the data of
        /// <paramref name="dataFile"/>. The certificate comes from <paramref name="certDir"/> (server.crt/server.key, made by make-cert.sh),
        /// else $SOLDETOR_STUB_CERT_DIR, else stubs/Server/cert found above the working or program folder.
        /// </summary>
        public static StubServer Start(int port, string dataFile, string certDir = null, Action<string> log = null)
        {
            var server = new StubServer();
            server.Store = Store.Load(dataFile);
            server.Store.Log = log ?? (_ => { });
            server.Phone = new Phone(server.Store);
            server.Certificate = LoadCertificate(certDir, server.Store.Log);
            Sdp.Fingerprint = Sdp.Format(SHA256.HashData(server.Certificate.RawData));

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ApplicationName = typeof(StubServer).Assembly.GetName().Name, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, l => l.UseHttps(server.Certificate)));
            builder.Services.AddSingleton(server.Store);
            builder.Services.AddSingleton(server.Phone);
            // The app pings through REST and sends hub keep-alives only every 3 minutes, and drops the link after 8-12 s of silence.
            builder.Services.AddSignalR(o =>
            {
                o.KeepAliveInterval = TimeSpan.FromSeconds(4);
                o.ClientTimeoutInterval = TimeSpan.FromMinutes(10);
            });
            var app = server.App = builder.Build();
            server.Phone.Hub = app.Services.GetRequiredService<Microsoft.AspNetCore.SignalR.IHubContext<SoftphoneMobileHub>>();

            // The hub takes only connections with a token the WebClientApi issued.
            app.Use(async (ctx, next) =>
            {
                if (ctx.Request.Path.Value.Contains("/softphoneMobileHub", StringComparison.OrdinalIgnoreCase) && server.Store.TokenOf(ctx) == null)
                {
                    ctx.Response.StatusCode = 401;
                    return;
                }
                await next();
            });
            app.UseWebSockets();
            app.MapHub<SoftphoneMobileHub>("/softphoneMobileHub");
            app.MapHub<SoftphoneMobileHub>("/WebClientApi/softphoneMobileHub");
            WebAppApi.Map(app, server.Store, server.Phone);
            WebPages.Map(app, server.Store, server.Phone);
            EventObserverApi.Map(app, server.Store, server.Phone);
            Api.Map(app, server.Store, server.Phone);
            app.MapPost("/admin/command", async (HttpContext ctx) =>
            {
                if (ctx.Connection.RemoteIpAddress == null || !IPAddress.IsLoopback(ctx.Connection.RemoteIpAddress))
                {
                    return Results.StatusCode(403);
                }
                using var reader = new StreamReader(ctx.Request.Body);
                return Results.Text(server.Execute(await reader.ReadToEndAsync()) + "\n");
            });

            app.StartAsync().GetAwaiter().GetResult();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            server.Port = new Uri(address).Port;
            server.Store.Log($"listening on {server.BaseUrl} (web app {server.WebAppUrl})");
            return server;
        }

        /// <summary>Runs one tester command (see Admin) and returns its answer.</summary>
        public string Execute(string commandLine) => Admin.Execute(this, commandLine);

        static X509Certificate2 LoadCertificate(string certDir, Action<string> log)
        {
            var candidates = new List<string> { certDir, System.Environment.GetEnvironmentVariable("SOLDETOR_STUB_CERT_DIR") };
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    candidates.Add(Path.Combine(dir.FullName, "stubs", "Server", "cert"));
                    candidates.Add(Path.Combine(dir.FullName, "cert"));
                }
            }
            string found = candidates.FirstOrDefault(d => !string.IsNullOrEmpty(d) && File.Exists(Path.Combine(d, "server.crt")) && File.Exists(Path.Combine(d, "server.key")));
            if (found != null)
            {
                log("certificate " + Path.Combine(found, "server.crt"));
                return X509Certificate2.CreateFromPemFile(Path.Combine(found, "server.crt"), Path.Combine(found, "server.key"));
            }
            log("WARNING: no certificate found (run stubs/Server/make-cert.sh); using an untrusted temporary one");
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var san = new SubjectAlternativeNameBuilder();
            san.AddIpAddress(IPAddress.Loopback);
            san.AddDnsName("localhost");
            request.CertificateExtensions.Add(san.Build());
            using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
        }

        public void Dispose() => DisposeAsync().AsTask().GetAwaiter().GetResult();

        public async ValueTask DisposeAsync()
        {
            if (App != null)
            {
                await App.StopAsync();
                await App.DisposeAsync();
                App = null;
            }
        }
    }

    public static class Program
    {
        /// <summary>Usage: SoldeTor.StubServer &lt;port&gt; [data.json] [--cert &lt;dir&gt;]; then type commands (help).</summary>
        public static async Task<int> Main(string[] args)
        {
            var positional = new List<string>();
            string certDir = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--cert" && i + 1 < args.Length)
                {
                    certDir = args[++i];
                }
                else
                {
                    positional.Add(args[i]);
                }
            }
            if (positional.Count < 1 || !int.TryParse(positional[0], out int port))
            {
                Console.Error.WriteLine("usage: SoldeTor.StubServer <port> [data.json] [--cert <dir>]");
                return 2;
            }
            string dataFile = positional.Count > 1 ? positional[1] : Path.Combine(AppContext.BaseDirectory, "sample-data.json");
            await using var server = StubServer.Start(port, dataFile, certDir, line => Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {line}"));
            Console.WriteLine("type 'help' for the tester commands");
            var lifetime = server.App.Lifetime;
            _ = Task.Run(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.Trim() is "quit" or "exit")
                    {
                        lifetime.StopApplication();
                        return;
                    }
                    if (line.Trim().Length > 0)
                    {
                        Console.WriteLine(server.Execute(line));
                    }
                }
            });
            await server.App.WaitForShutdownAsync();
            return 0;
        }
    }
}
