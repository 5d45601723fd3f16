using Mime;
using System;
using System.IO;
using System.Threading;

namespace FeedBack
{
    public class DefaultVideoDownloader : IDownloader
    {
        public void Download(Story story)
        {


            var inProgressFolder = Configuration.InProgressFolder;

            var candidateFileName = CandidateFileName(story);

            var path = Path.Combine(inProgressFolder, candidateFileName);

            inProgressFolder.EnsureDirectory();

            var web = new WebDownload();
            web.DownloadFileCompleted += (a, b) =>
            {
                // Success is reported only when the download neither failed nor was cancelled.
                if (Completed != null)
                    Completed(this, new StoryDownloadedEventArgs() { Filename = path, Story = story, Success = b.Error == null && !b.Cancelled });

            };

            // Blocks the calling thread until a file of the same name is gone, with no upper bound
            // on the wait.
            while (File.Exists(path))
            {
                Thread.Sleep(10 * 1000);

            }

            web.DownloadFileAsync(story.Source, path);



        }

        public event EventHandler<StoryDownloadedEventArgs> Completed;

        public string CandidateFileName(Story story)
        {
            return story.CandidateFileName(story.Source);
        }

        public void PostProcess(string storyDirectory, Story story)
        {
        }
    }
}
