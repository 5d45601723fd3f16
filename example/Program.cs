using System;
using Facebook;
using FeedBack;

namespace FeedBack.Example
{
    /// <summary>
    /// Backs up the signed-in user's home stream and feed, or with arguments the feeds of the
    /// given users or pages (ids or profile addresses).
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

            if (args.Length == 0)
                processor.Process();
            else
                processor.ProcessUsers(args);

            // Downloads end on pool threads after Process returns.
            Console.WriteLine("Press Enter when the downloads have ended.");
            Console.ReadLine();
        }
    }
}
