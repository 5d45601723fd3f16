/*
 * Drives a feed download: each entry point builds a story parser (network paging, saved files, or
 * several users chained), ProcessFeed clears the in-progress folder and hands every story to one
 * shared StoryProcessor, throttling on its in-progress count, and each public entry then raises
 * Completed. Video progress from the StoryProcessor is forwarded through this class's own event.
 */
using Facebook;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace FeedBack
{
    public class FeedProcessor
    {

        #region events

        public event EventHandler<StoryProcessedEventArgs> StoryProcessed;
        public event EventHandler Completed;

        public event EventHandler<VideoInProgressUpdatedEventArgs> VideoInProgressUpdated;

        #endregion events

        public string CompleteStatus { get; private set; }
        StoryProcessor storyProcessor = new StoryProcessor();
        DateTime threshold;
        FacebookClient fb;
        public FeedProcessor(FacebookClient fb, DateTime threshold)
        {
            this.fb = fb;
            this.threshold = threshold;
            // Progress is handed on once, to whichever handlers the caller has at the time, so
            // calling several Process methods on one instance delivers each update once.
            storyProcessor.VideoInProgressUpdated += (sender, e) =>
            {
                if (VideoInProgressUpdated != null)
                    VideoInProgressUpdated(sender, e);
            };
        }
        public void Process()
        {
            // Home and feed each go through ProcessFeed, so the in-progress folder is cleared
            // again before the second stream, and Completed fires only once, after both.
            ProcessUser("me", "home");
            ProcessUser("me", "feed");
            OnCompleted();
        }


        private void ProcessUser(string userId, string streamName = "feed")
        {
            var networkstoryParser = CreateNetworkStoryParser(string.Format("{0}/{1}", userId, streamName));
            ProcessFeed(networkstoryParser);
        }

        public void Process(string initPath, int pageNumber)
        {
            var networkstoryParser = CreateNetworkStoryParser(initPath,pageNumber);
            ProcessFeed(networkstoryParser);
            OnCompleted();

 
        }

        NetworkStoryParser CreateNetworkStoryParser(string initPath, int pageNumber = 0)
        {
            // Adds the configured page size unless the path already has one, e.g. "me/feed"
            // becomes "me/feed?limit=25" and "x?since=1" becomes "x?since=1&limit=25".
            if (!initPath.Contains("limit="))
            {
                if (initPath.Contains("?"))
                {
                    initPath += "&limit=" + Configuration.Limit;
                }
                else
                {
                    initPath += "?limit=" + Configuration.Limit;
                }
            }

            var networkstoryParser = new NetworkStoryParser(fb, initPath, threshold, pageNumber);
            return networkstoryParser;
        }
        public void ProcessFileFeed(IEnumerable<string> files)
        {
            // Only the client's JSON deserializer is passed to the file parser.
            var fileStoryParser = new FileStoryParser(files, fb.DeserializeJson);
            ProcessFeed(fileStoryParser);
            OnCompleted();
        }

        private void ProcessFeed(IStoryParser parser)
        {
            PrepareWorkingFolder();
            foreach (var feed in parser.GetStories())
            {
                storyProcessor.Process(feed);
                if (StoryProcessed != null)
                    StoryProcessed(this, new StoryProcessedEventArgs { Story = feed });

                // Blocks the feed loop, polling once a second, while more stories are in progress
                // than ConcurrentDownload allows; the next story is taken once the count drops to
                // the limit or below.
                while (storyProcessor.StoryInProgress > Configuration.ConcurrentDownload)
                {
                    // Wait
                    Thread.Sleep(1000);
                }
            }

            // Set only after the parser is exhausted and never cleared, so it stays set across
            // later calls on the same instance.
            CompleteStatus = "All feed entries processed";


        }

        static void PrepareWorkingFolder()
        {

            if (Directory.Exists(Configuration.InProgressFolder))
            {
                // Leftovers from an earlier run are removed; files that cannot be deleted, such as
                // ones still open, are skipped silently.
                foreach (var file in Directory.GetFiles(Configuration.InProgressFolder))
                {

                    try
                    {
                        File.Delete(file);
                    }
                    catch { }
                }
            }
            else
                Configuration.InProgressFolder.EnsureDirectory();

        }


        private void OnCompleted()
        {
            if (Completed != null)
                Completed(this, new EventArgs());
        }

        public void ProcessUsers(IEnumerable<string> ids)
        {
            List<NetworkStoryParser> parsers = new List<NetworkStoryParser>();

            

            foreach (var id in ids.Where(o=>!string.IsNullOrWhiteSpace(o)))
            {
                var userId = id;

                //if we put a url as the argument, we need some work around to get the id out

                if (id.StartsWith("http://")|| id.StartsWith("https://"))
                {
                    try{
                        var url = new Uri(id);
                        var path = url.PathAndQuery;
                        if (path.Contains("?"))
                        {
                            path = path.Substring(0, path.IndexOf('?'));
                        }
                        var nodes = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                        if (nodes[0]=="pages")
                        {
                            userId = nodes[2];
                        }
                        else
                        {
                            userId = nodes[0];
                        }
                    }catch{
                        continue; // Wrong url given?! skip this.
                    }
                }


                // The id is looked up first, and a parser is made only when the response carries
                // an id field.
                if ((fb.Get(userId) as JsonObject).Get<string>("id") != null)
                {
                    var networkstoryParser = CreateNetworkStoryParser(string.Format("{0}/{1}", userId, "feed"));
                    // Each parser is started as soon as it is created, while ProcessFeed later
                    // reads them one after another through the composite.
                    networkstoryParser.Start();
                    parsers.Add(networkstoryParser);
                }
            }

            var compositStoryParser = new CompositStoryParser(parsers);
            ProcessFeed(compositStoryParser);
            OnCompleted();



        }
    }
}
