using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FeedBack.Tests
{
    /// <summary>
    /// Writes a Graph folder for the stand-in FacebookClient, and empties the backup folder that
    /// all tests share.
    /// </summary>
    class Graph
    {
        /// <summary>
        /// A new GUID per instance keeps each test's Graph files apart from every other test's.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "feedback-graph-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Resetting Limit and Overwrite here means a test must change them after creating its
        /// Graph.
        /// </summary>
        public Graph()
        {
            if (Directory.Exists(Configuration.BackupFolder))
                Directory.Delete(Configuration.BackupFolder, true);
            Configuration.Limit = 25;
            Configuration.Overwrite = false;
        }

        public Graph Node(string path, string id)
        {
            // The name equals the id, so Node("me", "100000000000001") makes Get("me") answer with
            // that number as both id and name.
            return Write(path, "{\"id\":\"" + id + "\",\"name\":\"" + id + "\"}");
        }

        public Graph Connection(string path, params string[] posts)
        {
            return Write(path, "{\"data\":[" + string.Join(",", posts) + "]}");
        }

        Graph Write(string path, string json)
        {
            var file = Path.Combine(folder, path + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, json);
            return this;
        }

        public FacebookClient Client()
        {
            Environment.SetEnvironmentVariable("FACEBOOK_GRAPH_FOLDER", folder);
            return new FacebookClient("token");
        }

        public static string Post(string id, string author, string type, string fields = "")
        {
            return "{\"id\":\"" + id + "\",\"from\":{\"id\":\"1\",\"name\":\"" + author + "\"},\"type\":\"" + type +
                "\",\"created_time\":\"2026-12-01T10:00:00+0000\",\"updated_time\":\"2026-12-01T10:00:00+0000\"" + fields + "}";
        }

        public static string Status(string id, string author, string message)
        {
            return Post(id, author, "status", ",\"message\":\"" + message + "\"");
        }

        /// <summary>
        /// The folder of a story created at 2026-12-01T10:00:00Z, as StoryProcessor names it.
        /// </summary>
        public static string StoryFolder(string name)
        {
            // The creation time is converted to local time before formatting, so the date part
            // depends on the machine's zone; at UTC+14 the fixed 10:00 UTC time falls on the next
            // day.
            return Path.Combine(Configuration.BackupFolder, new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString("yyyyMMdd"), name);
        }

        public static IEnumerable<string> SavedPages()
        {
            return Directory.GetFiles(Path.Combine(Configuration.BackupFolder, "json"), "*.json", SearchOption.AllDirectories)
                .Select(Path.GetFileName).OrderBy(o => o);
        }
    }
}
