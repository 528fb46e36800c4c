// Stand-in for the servers the app talks to (content API, update check, dispatch, media, images, statistics,
// log upload, upload switch, feedback): one Kestrel program on 127.0.0.1, used as the HTTP proxy. Requests
// arrive in absolute form and are routed on their host.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Stubs
{
    /// <summary>What the statistics, log, switch and feedback servers received.</summary>
    public class Record
    {
        public string Host { get; set; }
        public string Path { get; set; }
        public Dictionary<string, string> Values { get; set; }
    }

    public static partial class Server
    {
        static readonly object _lock = new object();
        static WebApplication _app;
        static int _port;
        static readonly ConcurrentQueue<Record> _records = new ConcurrentQueue<Record>();
        static readonly JsonSerializerOptions _json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static IReadOnlyCollection<Record> Records { get { return _records; } }

        /// <summary>Held before every answer (a test uses it to cancel a request in flight).</summary>
        public static TimeSpan Delay { get; set; }

        /// <summary>While set, the media files answer 503 (a test fails a transfer with it).</summary>
        public static bool MediaUnavailable { get; set; }

        public static string Folder { get { return AppContext.BaseDirectory; } }

        /// <summary>Starts the server once per process on the given port (0: a free one) and returns its port.</summary>
        public static int Start(int port = 0)
        {
            lock (_lock)
            {
                if (_app != null) return _port;
                LoadCatalog(Path.Combine(Folder, "catalog.json"));
                var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = Folder });
                builder.Logging.ClearProviders();
                builder.WebHost.UseKestrel(o => o.Listen(IPAddress.Loopback, port));
                _app = builder.Build();
                _app.Run(Handle);
                _app.Start();
                var address = _app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
                _port = new Uri(address).Port;
                return _port;
            }
        }

        public static void Main(string[] args)
        {
            int port = Start(args.Length > 0 ? int.Parse(args[0]) : 8080);
            Console.WriteLine("Stand-in server: use http://127.0.0.1:" + port + " as the HTTP proxy. Ctrl+C stops it.");
            _app.WaitForShutdown();
        }

        static async Task Handle(HttpContext ctx)
        {
            if (Delay > TimeSpan.Zero)
            {
                try { await Task.Delay(Delay, ctx.RequestAborted); } catch (TaskCanceledException) { return; }
            }
            string path = ctx.Request.Path.Value ?? "/";
            switch (ctx.Request.Host.Host.ToLowerInvariant())
            {
                case "api.video.example": await Api(ctx, path); break;
                case "update.video.example": await UpdateCheck(ctx, path); break;
                case "dispatch.video.example": await Dispatch(ctx, path); break;
                case "media.video.example": await MediaFile(ctx, path); break;
                case "img.video.example": await Image(ctx, path); break;
                case "stat.mediastats.example": await Stat(ctx, path); break;
                case "service-log.example": await LogUpload(ctx, path); break;
                case "update.example": await Switch(ctx, path); break;
                case "feedback.example": await Feedback(ctx, path); break;
                default: await Text(ctx, "unknown host " + ctx.Request.Host.Host, 404); break;
            }
        }

        static string Q(HttpContext ctx, string name)
        {
            var v = ctx.Request.Query[name];
            return v.Count == 0 ? null : v.ToString();
        }

        static Task Text(HttpContext ctx, string text, int status = 200)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "text/plain; charset=utf-8";
            return ctx.Response.WriteAsync(text);
        }

        static Task Json(HttpContext ctx, JsonNode node)
        {
            ctx.Response.ContentType = "application/json; charset=utf-8";
            return ctx.Response.WriteAsync(node.ToJsonString(_json));
        }

        static void Keep(HttpContext ctx, Dictionary<string, string> values)
        {
            _records.Enqueue(new Record { Host = ctx.Request.Host.Host, Path = ctx.Request.Path.Value, Values = values });
        }
    }
}
