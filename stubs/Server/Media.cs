// Stand-in for the dispatch servers (http://dispatch.video.example/: fsp, mp4play, mp4down), the media server
// (http://media.video.example/: /play/<hash> redirects to /file/<hash>.mp4, served with Range) and the image
// server (http://img.video.example/: a drawn PNG for each picture the catalog names).
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Stubs
{
    public static partial class Server
    {
        static byte[] _file;

        /// <summary>media/sample.mp4, which every episode plays.</summary>
        static byte[] Sample()
        {
            string path = Path.Combine(Folder, "media", "sample.mp4");
            if (_file == null && File.Exists(path)) _file = File.ReadAllBytes(path);
            return _file;
        }

        /// <summary>The bit rate in kbit/s, from the duration in the file's mvhd box.</summary>
        static long Kbps(byte[] f)
        {
            int i = f.AsSpan().IndexOf("mvhd"u8);
            if (i < 0) return 0;
            int p = i + 8 + (f[i + 4] == 1 ? 16 : 8);
            long scale = BinaryPrimitives.ReadUInt32BigEndian(f.AsSpan(p));
            long duration = f[i + 4] == 1 ? (long)BinaryPrimitives.ReadUInt64BigEndian(f.AsSpan(p + 4)) : BinaryPrimitives.ReadUInt32BigEndian(f.AsSpan(p + 4));
            return duration == 0 ? 0 : f.Length * 8L * scale / duration / 1000;
        }

        static Task Dispatch(HttpContext ctx, string path)
        {
            string hash = Q(ctx, "hash");
            string error = string.IsNullOrEmpty(Q(ctx, "cli")) ? "missing parameter cli"
                         : hash == null || !_hashes.ContainsKey(hash) ? "no such file " + hash
                         : Sample() == null ? "file unavailable" : null;
            string url = "http://media.video.example/file/" + hash + ".mp4";
            var result = new JsonObject { ["result"] = error == null ? "ok" : "error" };
            switch (path)
            {
                case "/fsp":
                    if (error != null) result["errorinfo"] = error;
                    else result["data"] = new JsonArray(new JsonObject { ["name"] = "media.video.example", ["url"] = url });
                    break;
                case "/mp4play":
                    if (error != null) { result["errormsg"] = error; break; }
                    var ep = _hashes[hash];
                    result["client"] = new JsonObject { ["ip"] = ctx.Connection.RemoteIpAddress.ToString(), ["sp"] = "loopback", ["loc"] = "local" };
                    result["playlist"] = new JsonArray(new JsonObject
                    {
                        ["bits"] = Kbps(Sample()).ToString(), ["tname"] = ep.episode == null ? S(ep.media, "name") : S(ep.episode, "taskname"),
                        ["size"] = Sample().Length.ToString(), ["urls"] = new JsonArray(url)
                    });
                    break;
                case "/mp4down":
                    if (error != null) { result["errormsg"] = error; break; }
                    var item = _hashes[hash];
                    string name = S(item.media, "name") + (item.episode == null ? "" : " " + S(item.episode, "taskname"));
                    result["attr"] = new JsonObject { ["name"] = name + ".mp4", ["size"] = Sample().Length.ToString() };
                    result["urls"] = new JsonArray(url);
                    break;
                default:
                    return Text(ctx, "not found", 404);
            }
            return Json(ctx, result);
        }

        static async Task MediaFile(HttpContext ctx, string path)
        {
            var parts = path.Split('/');
            if (parts.Length == 3 && parts[1] == "play" && _hashes.ContainsKey(parts[2]))
            {
                ctx.Response.StatusCode = 302;
                // ?relative: the address as a relative reference
                ctx.Response.Headers.Location = (Q(ctx, "relative") == null ? "http://media.video.example" : "") + "/file/" + parts[2] + ".mp4";
                return;
            }
            if (MediaUnavailable)
            {
                await Text(ctx, "unavailable", 503);
                return;
            }
            byte[] f = Sample();
            if (parts.Length != 3 || parts[1] != "file" || !parts[2].EndsWith(".mp4") || !_hashes.ContainsKey(parts[2][..^4]) || f == null)
            {
                await Text(ctx, "not found", 404);
                return;
            }
            long first = 0, last = f.Length - 1;
            string range = ctx.Request.Headers.Range.ToString();
            ctx.Response.Headers.AcceptRanges = "bytes";
            ctx.Response.ContentType = "video/mp4";
            if (range.StartsWith("bytes=") && !range.Contains(','))
            {
                var r = range.Substring(6).Split('-');
                long a, b;
                bool hasA = long.TryParse(r[0], out a), hasB = long.TryParse(r.Length == 2 ? r[1] : "", out b);
                if (r.Length == 2 && (hasA || hasB))
                {
                    if (!hasA) { first = Math.Max(0, f.Length - b); }
                    else { first = a; if (hasB) last = Math.Min(b, f.Length - 1); }
                    if (first >= f.Length || first > last)
                    {
                        ctx.Response.StatusCode = 416;
                        ctx.Response.Headers.ContentRange = "bytes */" + f.Length;
                        return;
                    }
                    ctx.Response.StatusCode = 206;
                    ctx.Response.Headers.ContentRange = "bytes " + first + "-" + last + "/" + f.Length;
                }
            }
            ctx.Response.ContentLength = last - first + 1;
            if (!HttpMethods.IsHead(ctx.Request.Method))
                await ctx.Response.Body.WriteAsync(f, (int)first, (int)(last - first + 1));
        }

        static Task Image(HttpContext ctx, string path)
        {
            if (!_images.ContainsKey(path)) return Text(ctx, "not found", 404);
            string kind = path.Split('/')[1], variant = kind == "pic" ? path.Substring(path.LastIndexOf('_') + 1, path.Length - path.LastIndexOf('_') - 5) : kind;
            var size = variant switch
            {
                "poster" => (120, 160), "picture" => (320, 180), "focus" => (480, 240), "still" => (160, 90), "user" => (48, 48),
                "cut" => (100, 100), "small" => (160, 120), "middle" => (320, 240), _ => (640, 480)
            };
            ctx.Response.ContentType = "image/png";
            byte[] png = Png(size.Item1, size.Item2, path);
            ctx.Response.ContentLength = png.Length;
            return ctx.Response.Body.WriteAsync(png, 0, png.Length);
        }

        /// <summary>A PNG of one colour taken from the name, so each picture looks different.</summary>
        static byte[] Png(int w, int h, string name)
        {
            uint seed = name.Aggregate(2166136261u, (s, c) => (s ^ c) * 16777619u);
            var raw = new byte[(w * 3 + 1) * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int p = y * (w * 3 + 1) + 1 + x * 3;
                    raw[p] = (byte)seed; raw[p + 1] = (byte)(seed >> 8); raw[p + 2] = (byte)(seed >> 16);
                }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(ihdr, w);
            BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), h);
            ihdr[8] = 8; ihdr[9] = 2;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(head, data.Length);
            s.Write(head);
            byte[] body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(body);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
            }
            BinaryPrimitives.WriteUInt32BigEndian(head, ~crc);
            s.Write(head);
        }
    }
}
