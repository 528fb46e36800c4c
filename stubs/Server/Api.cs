// Stand-in for the content API (http://api.video.example/) and the update check
// (http://update.video.example/update/check_winphone.php), answering from catalog.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Stubs
{
    public static partial class Server
    {
        static JsonObject _catalog;
        static List<JsonObject> _media;
        static readonly Dictionary<string, (JsonObject media, JsonObject episode)> _hashes = new Dictionary<string, (JsonObject, JsonObject)>();
        static readonly System.Collections.Concurrent.ConcurrentDictionary<string, bool> _images = new System.Collections.Concurrent.ConcurrentDictionary<string, bool>();
        static readonly string[] Micro = { "entertainments", "sport" };
        static readonly (string query, string field)[] Filters =
            { ("cate", "cates"), ("region", "region"), ("rdate", "year"), ("karma", "karma"), ("clarity", "clarity"),
              ("hotrank", "hotrank"), ("udate", "updated"), ("date", "date") };

        static void LoadCatalog(string file)
        {
            _catalog = JsonNode.Parse(File.ReadAllText(file)).AsObject();
            _media = _catalog["media"].AsArray().Select(n => n.AsObject()).ToList();
            foreach (var m in _media)
            {
                Img("/poster/" + S(m, "mid") + ".png");
                Img("/picture/" + S(m, "mid") + ".png");
                if (S(m, "hashid") != null) _hashes[S(m, "hashid")] = (m, null);
                foreach (var e in Episodes(m).SelectMany(l => l.Value))
                {
                    _hashes[S(e, "hashid")] = (m, e);
                    Img("/still/" + S(e, "hashid") + ".png");
                }
            }
            foreach (var mid in _catalog["focus"].AsArray()) Img("/focus/" + mid + ".png");
            foreach (var p in _catalog["pictures"].AsObject())
                foreach (var pic in p.Value.AsArray()) PicUrls(p.Key, pic.AsObject());
            foreach (var c in _catalog["comments"].AsObject().SelectMany(p => p.Value.AsArray())) UserPic(c.AsObject());
        }

        static string S(JsonObject o, string key) { return o[key] == null ? null : o[key].ToString(); }
        static JsonArray L(JsonObject o, string key) { return new JsonArray((o[key] as JsonArray ?? new JsonArray()).Select(n => (JsonNode)n.ToString()).ToArray()); }
        static long Plays(JsonObject m, string period) { return (long)m["plays"][period]; }
        static double Num(string s) { double d; return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : double.NaN; }
        static IEnumerable<JsonObject> Channel(string type) { return _media.Where(m => S(m, "mtype") == type); }
        static JsonObject Find(string mid) { return _media.FirstOrDefault(m => S(m, "mid") == mid); }

        /// <summary>The episode lists of a media: its language lists, or "fsps" for a variety show.</summary>
        static IEnumerable<KeyValuePair<string, List<JsonObject>>> Episodes(JsonObject m)
        {
            if (m["langs"] != null)
                foreach (var l in m["langs"].AsObject()) yield return new KeyValuePair<string, List<JsonObject>>(l.Key, l.Value.AsArray().Select(n => n.AsObject()).ToList());
            if (m["episodes"] != null)
                yield return new KeyValuePair<string, List<JsonObject>>("fsps", m["episodes"].AsArray().Select(n => n.AsObject()).ToList());
        }

        static string Img(string path) { _images[Uri.UnescapeDataString(path)] = true; return "http://img.video.example" + path; }
        static string UserPic(JsonObject c) { return Img("/user/" + Uri.EscapeDataString(S(c, "uname")) + ".png"); }
        static JsonObject PicUrls(string mid, JsonObject pic)
        {
            var o = new JsonObject();
            foreach (var size in new[] { "cut", "small", "middle", "large" })
                o[size + "_pic"] = Img("/pic/" + mid + "/" + S(pic, "name") + "_" + size + ".png");
            return o;
        }

        static Task Err(HttpContext ctx, string info) { return Json(ctx, new JsonObject { ["result"] = "error", ["errinfo"] = info }); }
        static Task Ok(HttpContext ctx, JsonNode data) { return Json(ctx, new JsonObject { ["result"] = "ok", ["data"] = data }); }

        static int Int(HttpContext ctx, string name)
        {
            int v;
            return int.TryParse(Q(ctx, name), out v) ? v : -1;
        }

        static JsonObject Paged<T>(List<T> all, int page, int size, string listName, Func<T, JsonNode> item)
        {
            return new JsonObject
            {
                ["num"] = all.Count.ToString(),
                ["pagenum"] = ((all.Count + size - 1) / size).ToString(),
                [listName] = new JsonArray(all.Skip((page - 1) * size).Take(size).Select(item).ToArray())
            };
        }

        static Task Api(HttpContext ctx, string path)
        {
            switch (path)
            {
                case "/": return Home(ctx);
                case "/list/": return List(ctx, "type", false);
                case "/video/": return List(ctx, "videotype", true);
                case "/list/tags": return Tags(ctx, "type", false);
                case "/video/tags": return Tags(ctx, "videotype", true);
                case "/media/": return Detail(ctx);
                case "/search/": return Search(ctx);
                case "/search/tip": return Tip(ctx);
                case "/rank": return Rank(ctx);
                case "/picture/": return Pictures(ctx);
                case "/vote/": return Comments(ctx);
            }
            ctx.Response.StatusCode = 404;
            return Err(ctx, "no such interface " + path);
        }

        static Task Home(HttpContext ctx)
        {
            switch (Q(ctx, "src"))
            {
                case "focus":
                    return Ok(ctx, new JsonArray(_catalog["focus"].AsArray().Select(mid => (JsonNode)new JsonObject
                        { ["mid"] = mid.ToString(), ["image"] = Img("/focus/" + mid + ".png") }).ToArray()));
                case "media":
                    return Ok(ctx, new JsonArray(_catalog["channels"].AsArray().Select(c => (JsonNode)new JsonObject
                    {
                        ["type_title"] = S(c.AsObject(), "title"),
                        ["media_list"] = new JsonArray(Channel(S(c.AsObject(), "type")).OrderByDescending(m => Plays(m, "all")).Take(4).Select(Item).ToArray())
                    }).ToArray()));
                case null: return Err(ctx, "missing parameter src");
            }
            return Err(ctx, "unknown src " + Q(ctx, "src"));
        }

        static JsonNode Item(JsonObject m)
        {
            var item = new JsonObject
            {
                ["mid"] = S(m, "mid"), ["name"] = S(m, "name"), ["pic"] = Img("/poster/" + S(m, "mid") + ".png"),
                ["tinf"] = S(m, "karma"), ["vinf"] = Info(m)
            };
            if (Micro.Contains(S(m, "mtype")))
            {
                item["purl"] = "http://media.video.example/play/" + S(m, "hashid");
                item["mpurl"] = "http://dispatch.video.example/mp4play?hash=" + S(m, "hashid");
            }
            return item;
        }

        /// <summary>The line under a title: the episode count, the latest show, or the year or date.</summary>
        static string Info(JsonObject m)
        {
            var lists = Episodes(m).ToList();
            if (m["episodes"] != null) return "更新至" + S(lists[0].Value.Last(), "taskname");
            if (lists.Count > 0) return "共" + lists.Max(l => l.Value.Count) + "集";
            return S(m, "date") ?? S(m, "year");
        }

        static bool Matches(JsonObject m, string query, string field, string key)
        {
            if (query == "karma") return Num(S(m, "karma")) >= Num(key);
            if (query == "hotrank")
                return Channel(S(m, "mtype")).OrderByDescending(x => Plays(x, "all")).Take((int)Num(key)).Contains(m);
            if (m[field] is JsonArray) return m[field].AsArray().Any(v => v.ToString() == key);
            string value = S(m, field);
            if (value == null) return false;
            var range = key.Split('-');
            if (range.Length == 2 && !double.IsNaN(Num(value)) && !double.IsNaN(Num(range[0])) && !double.IsNaN(Num(range[1])))
                return Num(value) >= Num(range[0]) && Num(value) <= Num(range[1]);
            return value.StartsWith(key, StringComparison.Ordinal);
        }

        static Task List(HttpContext ctx, string typeName, bool micro)
        {
            string type = Q(ctx, typeName);
            if (string.IsNullOrEmpty(type)) return Err(ctx, "missing parameter " + typeName);
            if (Micro.Contains(type) != micro || !_catalog["channels"].AsArray().Any(c => S(c.AsObject(), "type") == type))
                return Err(ctx, "unknown " + typeName + " " + type);
            int page = Int(ctx, "page"), size = Int(ctx, "pagesize");
            if (page < 1 || size < 1) return Err(ctx, "bad parameter page or pagesize");
            IEnumerable<JsonObject> found = Channel(type);
            foreach (var f in Filters)
            {
                string key = Q(ctx, f.query);
                if (!string.IsNullOrEmpty(key)) found = found.Where(m => Matches(m, f.query, f.field, key)).ToList();
            }
            switch (Q(ctx, "order") ?? "")
            {
                case "": case "pl": found = found.OrderByDescending(m => Plays(m, "all")); break;
                case "mo": found = found.OrderByDescending(m => S(m, "updated")); break;
                case "ka": found = found.OrderByDescending(m => Num(S(m, "karma"))); break;
                case "re": found = found.OrderByDescending(m => S(m, "year")).ThenByDescending(m => S(m, "updated")); break;
                default: return Err(ctx, "unknown order " + Q(ctx, "order"));
            }
            return Ok(ctx, Paged(found.ToList(), page, size, "lists", Item));
        }

        static Task Tags(HttpContext ctx, string typeName, bool micro)
        {
            string type = Q(ctx, typeName);
            if (string.IsNullOrEmpty(type)) return Err(ctx, "missing parameter " + typeName);
            var tags = _catalog["tags"][type];
            if (tags == null || Micro.Contains(type) != micro) return Err(ctx, "unknown " + typeName + " " + type);
            return Ok(ctx, tags.DeepClone());
        }

        static JsonObject Episode(JsonObject m, JsonObject e)
        {
            string h = e == null ? S(m, "hashid") : S(e, "hashid");
            var o = new JsonObject
            {
                ["mid"] = S(m, "mid"), ["medianame"] = S(m, "name"), ["hashid"] = h,
                ["fsp"] = "http://dispatch.video.example/fsp?hash=" + h,
                ["purl"] = "http://media.video.example/play/" + h,
                ["mpurl"] = "http://dispatch.video.example/mp4play?hash=" + h,
                ["durl"] = "http://dispatch.video.example/mp4down?hash=" + h
            };
            if (e != null)
            {
                o["plots"] = S(e, "plots");
                o["taskname"] = S(e, "taskname");
                o["picurl"] = Img("/still/" + h + ".png");
            }
            return o;
        }

        static Task Detail(HttpContext ctx)
        {
            string mid = Q(ctx, "mid");
            if (string.IsNullOrEmpty(mid)) return Err(ctx, "missing parameter mid");
            var m = Find(mid);
            if (m == null) return Err(ctx, "no media " + mid);
            JsonObject pinfos;
            if (m["langs"] != null)
            {
                var content = new JsonObject();
                foreach (var l in Episodes(m))
                    content[l.Key] = new JsonObject { ["uinfo"] = "共" + l.Value.Count + "集", ["fsps"] = new JsonArray(l.Value.Select(e => (JsonNode)Episode(m, e)).ToArray()) };
                pinfos = new JsonObject { ["sort"] = new JsonArray(content.Select(p => (JsonNode)p.Key).ToArray()), ["content"] = content };
            }
            else if (m["episodes"] != null)
                pinfos = new JsonObject { ["uinfo"] = Info(m), ["fsps"] = new JsonArray(Episodes(m).First().Value.Select(e => (JsonNode)Episode(m, e)).ToArray()) };
            else
                pinfos = Episode(m, null);
            return Ok(ctx, new JsonObject
            {
                ["mid"] = mid, ["mtype"] = S(m, "mtype"), ["name"] = S(m, "name"), ["name_en"] = S(m, "name_en"), ["name_ot"] = L(m, "name_ot"),
                ["picture"] = Img("/picture/" + mid + ".png"), ["poster"] = Img("/poster/" + mid + ".png"),
                ["karma"] = S(m, "karma"), ["votenum"] = S(m, "votenum"), ["lactor"] = L(m, "lactor"), ["compere"] = L(m, "compere"),
                ["director"] = L(m, "director"), ["cates"] = L(m, "cates"), ["rinfo"] = S(m, "year") + " / " + S(m, "region"),
                ["plots"] = S(m, "plots"), ["behind"] = S(m, "behind"), ["pinfos"] = pinfos,
                ["stars"] = Math.Round(Num(S(m, "karma")) / 2).ToString(CultureInfo.InvariantCulture)
            });
        }

        static IEnumerable<string> Staff(JsonObject m)
        {
            return new[] { "lactor", "director", "compere" }.SelectMany(k => L(m, k).Select(n => n.ToString()));
        }

        static Task Search(HttpContext ctx)
        {
            string key = Q(ctx, "key"), type = Q(ctx, "type") ?? "all";
            if (string.IsNullOrEmpty(key)) return Err(ctx, "missing parameter key");
            int page = Int(ctx, "page"), size = Int(ctx, "pagesize");
            if (page < 1 || size < 1) return Err(ctx, "bad parameter page or pagesize");
            Func<string, bool> hit = s => s != null && s.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0;
            IEnumerable<JsonObject> found;
            if (type == "staff") found = _media.Where(m => Staff(m).Any(hit));
            // A title tip's type "movie" names a title of any channel, so it looks in every channel, as "all" does.
            else if (type == "all" || Channel(type).Any())
                found = _media.Where(m => (type == "all" || type == "movie" || S(m, "mtype") == type)
                                          && (hit(S(m, "name")) || hit(S(m, "name_en")) || L(m, "name_ot").Any(n => hit(n.ToString()))));
            else return Err(ctx, "unknown type " + type);
            return Ok(ctx, Paged(found.OrderByDescending(m => Plays(m, "all")).ToList(), page, size, "lists", m => new JsonObject
            {
                ["mid"] = S(m, "mid"), ["mtype"] = S(m, "mtype"), ["cname"] = S(m, "name"), ["ename"] = S(m, "name_en"), ["oname"] = L(m, "name_ot"),
                ["picture"] = Img("/picture/" + S(m, "mid") + ".png"), ["poster"] = Img("/poster/" + S(m, "mid") + ".png"),
                ["karma"] = S(m, "karma"), ["votenum"] = S(m, "votenum"), ["totalplaynum"] = Plays(m, "all").ToString(), ["year"] = S(m, "year"),
                ["compere"] = L(m, "compere"), ["lactor"] = L(m, "lactor"), ["director"] = L(m, "director"), ["country"] = S(m, "region"),
                ["plots"] = S(m, "plots"), ["vinf"] = Info(m), ["rtime"] = S(m, "updated"), ["cates"] = L(m, "cates")
            }));
        }

        static Task Tip(HttpContext ctx)
        {
            string key = Q(ctx, "key") ?? string.Empty;
            int size = Int(ctx, "size");
            // No key asks for the popular keywords: every title matches, and no staff.
            Func<string, bool> prefix = s => s != null && s.StartsWith(key, StringComparison.OrdinalIgnoreCase);
            var titles = _media.Where(m => prefix(S(m, "name")) || prefix(S(m, "name_en"))).OrderByDescending(m => Plays(m, "all"))
                .Select(m => new JsonObject { ["type"] = "movie", ["key"] = S(m, "name"), ["extra"] = new JsonArray(S(m, "mtype"), S(m, "year")) });
            var staff = _media.SelectMany(Staff).Where(n => key.Length > 0 && prefix(n)).Distinct()
                .Select(n => new JsonObject { ["type"] = "staff", ["key"] = n, ["extra"] = new JsonArray(_media.Where(m => Staff(m).Contains(n)).Select(m => (JsonNode)S(m, "name")).ToArray()) });
            return Ok(ctx, new JsonArray(titles.Concat(staff).Take(size < 1 ? 8 : size).ToArray()));
        }

        static Task Rank(HttpContext ctx)
        {
            string type = Q(ctx, "mtype"), rank = Q(ctx, "rank");
            if (string.IsNullOrEmpty(type) || !Channel(type).Any()) return Err(ctx, "unknown mtype " + type);
            if (rank != "day" && rank != "week" && rank != "all") return Err(ctx, "unknown rank " + rank);
            var list = Channel(type).OrderByDescending(m => Plays(m, rank)).ToList();
            // The trend compares the place in this period with the place in the next longer one.
            var longer = rank == "all" ? list : Channel(type).OrderByDescending(m => Plays(m, rank == "day" ? "week" : "all")).ToList();
            return Ok(ctx, new JsonArray(list.Select((m, i) => (JsonNode)new JsonObject
            {
                ["name"] = S(m, "name"), ["mediaid"] = S(m, "mid"), ["watch_num"] = Plays(m, rank).ToString(),
                ["trend"] = Math.Sign(longer.IndexOf(m) - i).ToString()
            }).ToArray()));
        }

        static Task Pictures(HttpContext ctx)
        {
            string id = Q(ctx, "id"), type = Q(ctx, "pictype");
            if (string.IsNullOrEmpty(id)) return Err(ctx, "missing parameter id");
            if (Find(id) == null) return Err(ctx, "no media " + id);
            if (type != "poster" && type != "still" && type != "mediaall") return Err(ctx, "unknown pictype " + type);
            int page = Int(ctx, "page"), size = Int(ctx, "pagesize");
            if (page < 1 || size < 1) return Err(ctx, "bad parameter page or pagesize");
            var pics = (_catalog["pictures"][id] as JsonArray ?? new JsonArray()).Select(n => n.AsObject())
                .Where(p => type == "mediaall" || S(p, "type") == type).ToList();
            return Ok(ctx, Paged(pics, page, size, "content", p => PicUrls(id, p)));
        }

        static Task Comments(HttpContext ctx)
        {
            string id = Q(ctx, "id");
            if (Q(ctx, "votetype") != "mediawonder") return Err(ctx, "unknown votetype " + Q(ctx, "votetype"));
            if (string.IsNullOrEmpty(id)) return Err(ctx, "missing parameter id");
            if (Find(id) == null) return Err(ctx, "no media " + id);
            int page = Int(ctx, "page"), size = Int(ctx, "pagesize");
            if (page < 1 || size < 1) return Err(ctx, "bad parameter page or pagesize");
            var comments = (_catalog["comments"][id] as JsonArray ?? new JsonArray()).Select(n => n.AsObject())
                .OrderByDescending(c => S(c, "ctime")).ToList();
            return Ok(ctx, Paged(comments, page, size, "content", c => new JsonObject
            {
                ["uhpic"] = UserPic(c), ["uname"] = S(c, "uname"), ["score"] = S(c, "score"), ["ctime"] = S(c, "ctime"),
                ["content"] = S(c, "content"), ["stars"] = Math.Round(Num(S(c, "score")) / 2).ToString(CultureInfo.InvariantCulture)
            }));
        }

        static Task UpdateCheck(HttpContext ctx, string path)
        {
            Version mine;
            if (path != "/update/check_winphone.php") return Text(ctx, "not found", 404);
            if (!Version.TryParse(Q(ctx, "v"), out mine)) return Text(ctx, "missing or bad parameter v", 400);
            var latest = _catalog["latest"].AsObject();
            bool newer = Version.Parse(S(latest, "version")) > mine;
            return Json(ctx, new JsonObject
            {
                ["flag"] = !newer ? "" : mine < Version.Parse(S(latest, "force_below")) ? "force" : "prompt",
                ["version"] = S(latest, "version"),
                ["url"] = newer ? Uri.EscapeDataString(S(latest, "url")) : ""
            });
        }
    }
}
