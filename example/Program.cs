using System;
using System.Configuration;
using System.Data.Common;
using System.Data.Entity.Core.EntityClient;
using System.IO;
using System.Linq;
using Facebook;
using FeedBack;
using FeedBack.Model;

namespace FeedBack.Example
{
    /// <summary>
    /// Backs up the signed-in user's home stream and feed, or with arguments the feeds of the
    /// given users or pages (ids or profile addresses), then imports the saved posts into the
    /// database.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            var fb = new FacebookClient(Environment.GetEnvironmentVariable("FACEBOOK_ACCESS_TOKEN"));
            var processor = new FeedProcessor(fb, DateTime.MinValue);
            processor.StoryProcessed += (sender, e) => Console.WriteLine("{0} {1}", e.Story["id"], e.Story["type"]);
            processor.VideoInProgressUpdated += (sender, e) => Console.WriteLine("in progress: {0}", e.Count);
            processor.Completed += (sender, e) => Console.WriteLine(processor.CompleteStatus);

            var start = DateTime.Now.ToString("yyyyMMddHHmmss");
            if (args.Length == 0)
                processor.Process();
            else
                processor.ProcessUsers(args);
            Import(fb, start);

            // Downloads end on pool threads after Process returns.
            Console.WriteLine("Press Enter when the downloads have ended.");
            Console.ReadLine();
        }

        /// <summary>
        /// Imports the pages saved since start, creating the database first if it doesn't exist.
        /// </summary>
        static void Import(FacebookClient fb, string start)
        {
            var files = Directory.GetDirectories(Path.Combine(Configuration.BackupFolder, "json"))
                .Where(o => string.CompareOrdinal(Path.GetFileName(o), start) >= 0)
                .SelectMany(o => Directory.GetFiles(o, "*.json"));
            var connection = new EntityConnectionStringBuilder(ConfigurationManager.ConnectionStrings["FeedBackEntities"].ConnectionString);
            var database = new DbConnectionStringBuilder { ConnectionString = connection.ProviderConnectionString }["data source"] as string;
            using (var context = new FeedBackEntities())
            {
                if (!File.Exists(database))
                    context.Database.ExecuteSqlCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Model", "FeedBackModel.sql")));

                var importer = new SqlImporter();
                importer.Import(importer.Augment(fb, new FileStoryParser(files, fb.DeserializeJson).GetStories()));
                Console.WriteLine("Stories in the database: {0}", context.Stories.Count());
            }
        }
    }
}
