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

            // Waits up to about 50 seconds for a file of the same name to be moved out, since a
            // failed download leaves its file behind, then downloads over it: i runs 0 to 4
            // before the break.
            var i = 0;
            while (File.Exists(path))
            {
                Thread.Sleep(10 * 1000);
                if (i++ > 3) break;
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
