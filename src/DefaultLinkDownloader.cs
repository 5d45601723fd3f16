/*
 * Saves a story's link as an MHT archive on a thread-pool thread, in the in-progress folder under
 * the story's candidate name with an .mht extension, and raises Completed with the outcome.
 * PostProcess fetches the story's picture into the given story directory as a .jpg with the same
 * base name.
 */
using Facebook;
using Mime;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace FeedBack
{
    public class DefaultLinkDownloader : IDownloader
    {
        public event EventHandler<StoryDownloadedEventArgs> Completed;
        public void Download(Story story)
        {
            var inProgressFolder = Configuration.InProgressFolder;
            var candidateFileName = CandidateFileName(story);

            var path = Path.Combine(inProgressFolder, candidateFileName);
            inProgressFolder.EnsureDirectory();
            var i = 0;

            // Download returns at once; Completed fires later from the pool thread in every case,
            // with Success false when the host is skipped, is left out of a non-empty process
            // list, or the save fails.
            ThreadPool.QueueUserWorkItem(x =>
            {
                bool download = false;
                if (!Configuration.SkipDomains.Contains(story.Link.DnsSafeHost))
                {
                    if (!Configuration.ProcessDomains.Any() || Configuration.ProcessDomains.Contains(story.Link.DnsSafeHost))
                    {//Either there no process domain.. or it contains it... so.. should we download.. no skipping happened so far
                        // Waits for an older file of the same name to be moved away, sleeping 10
                        // seconds per check: i goes 0 to 4 before the break, so at most five
                        // sleeps, about 50 seconds, and then saving proceeds anyway.
                        while (File.Exists(path))
                        {
                            Thread.Sleep(10 * 1000);
                            if (i++ > 3) break;
                        }

                        try
                        {
                            var builder = new MhtBuilder();
                            builder.Save(story.Link, path);
                            // An empty or missing result is not counted and is deleted so no
                            // zero-length archive is left; any exception, including a bad
                            // created_time, leaves download false.
                            if (File.Exists(path) && new FileInfo(path).Length > 0)
                            {
                                var createdDate = DateTime.Parse(story.Json["created_time"] as string);
                                File.SetCreationTimeUtc(path, createdDate);
                                download = true;
                            }
                            else
                            {
                                File.Delete(path);
                            }
                        }
                        catch { }

                    }
                }

                if (Completed != null)
                    Completed(this, new StoryDownloadedEventArgs() { Filename = path, Story = story, Success = download });


            });
        }

        public string CandidateFileName(Story story)
        {
            return Path.GetFileNameWithoutExtension(story.CandidateFileName(story.Link)) + ".mht";
        }

        public void PostProcess(string storyDirectory, Story story)
        {

            if (!string.IsNullOrWhiteSpace(story.Picture))
            {
                var candidateFileName = CandidateFileName(story);
                var imageCandidateName = Path.GetFileNameWithoutExtension(candidateFileName) + ".jpg";
                var imagePath = Path.Combine(storyDirectory, imageCandidateName);
                var web = new WebDownload();
                web.DownloadFileCompleted += (a, b) =>
                {
                    try
                    {
                        var createdDate = DateTime.Parse(story.Json["created_time"] as string);
                        File.SetCreationTimeUtc(imagePath, createdDate);
                    }
                    catch { }
                };
                web.DownloadFileAsync(new Uri(story.Picture), imagePath);
            }


        }
    }
}
