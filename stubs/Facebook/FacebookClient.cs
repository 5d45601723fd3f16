// Stand-in for FacebookClient of the Facebook C# SDK. The Graph API and sign-in can't be had here,
// so Get answers from a folder of JSON files named by the environment variable
// FACEBOOK_GRAPH_FOLDER: a node <id> from <id>.json (else the entry with that id in any connection
// file), a connection <id>/<name> from <id>/<name>.json, paged by limit and offset.
using System;
using System.IO;
using System.Linq;
using System.Web;

namespace Facebook
{
    public class FacebookApiException : Exception
    {
        public FacebookApiException(string message) : base(message)
        {
        }
    }

    public class FacebookClient
    {
        readonly string folder = Environment.GetEnvironmentVariable("FACEBOOK_GRAPH_FOLDER") ?? "";

        public FacebookClient(string accessToken)
        {
        }

        public object DeserializeJson(string json, Type type)
        {
            return Json.Parse(json);
        }

        public object Get(string path)
        {
            var parts = path.Split('?');
            var query = HttpUtility.ParseQueryString(parts.Length > 1 ? parts[1] : "");
            var nodes = parts[0].Trim('/').Split('/');
            if (nodes.Length == 1)
                return Node(nodes[0]);
            if (nodes.Length != 2)
                throw new FacebookApiException("Unknown path " + path);

            var file = Path.Combine(folder, nodes[0], nodes[1] + ".json");
            if (!File.Exists(file))
                throw new FacebookApiException("Unknown connection " + parts[0]);
            var all = (JsonArray)Read(file)["data"];
            int limit = int.TryParse(query["limit"], out limit) ? limit : 25;
            int offset = int.TryParse(query["offset"], out offset) ? offset : 0;

            var page = new JsonObject();
            var data = new JsonArray();
            data.AddRange(all.Skip(offset).Take(limit));
            page["data"] = data;
            // As on Graph, the first page has no previous link and the last no next link.
            var paging = new JsonObject();
            if (offset > 0)
                paging["previous"] = PageLink(nodes, limit, Math.Max(0, offset - limit));
            if (offset + limit < all.Count)
                paging["next"] = PageLink(nodes, limit, offset + limit);
            if (paging.Count > 0)
                page["paging"] = paging;
            return page;
        }

        string PageLink(string[] nodes, int limit, int offset)
        {
            return string.Format("https://graph.facebook.com/v2.0/{0}/{1}?limit={2}&offset={3}",
                Node(nodes[0])["id"], nodes[1], limit, offset);
        }

        JsonObject Node(string id)
        {
            var file = Path.Combine(folder, id + ".json");
            if (File.Exists(file))
                return Read(file);
            var entry = Directory.GetDirectories(folder)
                .SelectMany(d => Directory.GetFiles(d, "*.json"))
                .SelectMany(f => (JsonArray)Read(f)["data"])
                .OfType<JsonObject>()
                .FirstOrDefault(o => Equals(o["id"], id));
            if (entry == null)
                throw new FacebookApiException("Unknown node " + id);
            return entry;
        }

        static JsonObject Read(string file)
        {
            return (JsonObject)Json.Parse(File.ReadAllText(file));
        }
    }
}
