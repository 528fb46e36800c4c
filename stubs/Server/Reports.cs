// Stand-in for the statistics server (http://stat.mediastats.example/ecom_mobile/<action>), the log upload
// (http://service-log.example/app/index.php?type=ub|crash), the upload switch (http://update.example/app/config/)
// and the feedback form (http://feedback.example/api/zeus_feedback). Each keeps what it received in Records.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Stubs
{
    public static partial class Server
    {
        static Dictionary<string, string> Query(HttpContext ctx)
        {
            return ctx.Request.Query.ToDictionary(p => p.Key, p => p.Value.ToString());
        }

        static Task Stat(HttpContext ctx, string path)
        {
            if (!path.StartsWith("/ecom_mobile/") || path.Length == "/ecom_mobile/".Length) return Text(ctx, "not found", 404);
            Keep(ctx, Query(ctx));
            return Text(ctx, "");
        }

        static Task Switch(HttpContext ctx, string path)
        {
            if (path != "/app/config/") return Text(ctx, "not found", 404);
            var values = Query(ctx);
            Keep(ctx, values);
            bool asked = new[] { "client", "ver", "mac" }.All(k => values.ContainsKey(k) && values[k] != "");
            return Text(ctx, asked ? "1" : "0");
        }

        /// <summary>Answers "1" when the multipart body holds a zip file that opens, else "0".</summary>
        static async Task LogUpload(HttpContext ctx, string path)
        {
            string type = Q(ctx, "type") ?? "";
            string ct = ctx.Request.ContentType ?? "";
            int at = ct.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (path != "/app/index.php" || !HttpMethods.IsPost(ctx.Request.Method)) { await Text(ctx, "not found", 404); return; }
            var body = new MemoryStream();
            await ctx.Request.Body.CopyToAsync(body);
            var values = new Dictionary<string, string> { ["type"] = type };
            byte[] b = body.ToArray();
            bool opened = false;
            if (at >= 0 && (type.Equals("ub", StringComparison.OrdinalIgnoreCase) || type.Equals("crash", StringComparison.OrdinalIgnoreCase)))
            {
                byte[] delimiter = Encoding.ASCII.GetBytes("\r\n--" + ct.Substring(at + 9).Trim('"'));
                int start = b.AsSpan().IndexOf(delimiter.AsSpan(2));
                int head = start < 0 ? -1 : b.AsSpan(start).IndexOf("\r\n\r\n"u8);
                int end = head < 0 ? -1 : b.AsSpan(start + head + 4).IndexOf(delimiter);
                if (end >= 0)
                {
                    string header = Encoding.UTF8.GetString(b, start, head);
                    int name = header.IndexOf("filename=\"");
                    values["file"] = name < 0 ? "" : header.Substring(name + 10, header.IndexOf('"', name + 10) - name - 10);
                    try
                    {
                        using (var zip = new ZipArchive(new MemoryStream(b, start + head + 4, end), ZipArchiveMode.Read))
                            foreach (var entry in zip.Entries)
                                using (var reader = new StreamReader(entry.Open()))
                                    values[entry.FullName] = reader.ReadToEnd();
                        opened = true;
                    }
                    catch (InvalidDataException) { }
                }
            }
            Keep(ctx, values);
            await Text(ctx, opened ? "1" : "0");
        }

        static async Task Feedback(HttpContext ctx, string path)
        {
            if (path != "/api/zeus_feedback" || !ctx.Request.HasFormContentType) { await Text(ctx, "not found", 404); return; }
            var form = await ctx.Request.ReadFormAsync();
            var values = form.ToDictionary(p => p.Key, p => p.Value.ToString());
            Keep(ctx, values);
            var missing = new[] { "cli", "type", "askDescription", "contact-value", "ver" }.Where(k => !values.ContainsKey(k) || values[k] == "").ToList();
            await Text(ctx, missing.Count == 0 ? "ok" : "fail: missing " + string.Join(",", missing));
        }
    }
}
