using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using Facebook;

namespace FeedBack
{
    public class StoryProcessedEventArgs
    {
        public JsonObject Story;
    }

    public class StoryProcessor
    {
        public event EventHandler <VideoInProgressUpdatedEventArgs> VideoInProgressUpdated;

        public int StoryInProgress { get; private set; }

        public void Process(JsonObject json)
        {
            var story = new Story(json);
#if DEBUG
            Debug.WriteLine(string.Format("type: {0}", story.Type));
            Debug.WriteLine(string.Format("message: {0}", story.Message));
            Debug.WriteLine(string.Format("link: {0}", story.Link));
            Debug.WriteLine(string.Format("source: {0}", story.Source));
            Debug.WriteLine(string.Format("updated_time: {0}", story.Json["updated_time"]));
            Debug.WriteLine("-------------------------------");
#endif
            if (DateTime.Parse(story.Json["created_time"] as string) <= Configuration.ProcessFileUntil)
            {
                if (Configuration.DownloadVideo && 
                    (
                        story.Type == "video" ||
                        story.Type == "link" && 
                        story.Link != null && 
                             (
                                story.Link.DnsSafeHost.Contains("youtube.com")
                                || story.Link.DnsSafeHost.Contains("youtu.be")
                             )
                    )
                )
                {
                    var downloaderFactory = new DownloaderFactory();
                    IDownloader downloader = downloaderFactory.Create(story);
                    Download(story, downloader);
                }
                else if (Configuration.DownloadLink && story.Type == "link" ||
                    Configuration.DownloadPhoto && story.Type == "photo")
                {
                    var linkDownloader = new DefaultLinkDownloader();
                    Download(story, linkDownloader);
                }
                else if (Configuration.DownloadStatus && story.Type == "status")
                {
                    var statusDownloader = new DefaultStatusDownloader();
                    Download(story, statusDownloader);
                }
            }
        }

        private void Download(Story story, IDownloader downloader)
        {
            string filename = downloader.CandidateFileName(story);
            if (filename != null)
            {
                string backup = StoryDirectory(story);
                var fullname = Path.Combine(backup, Path.GetFileNameWithoutExtension(filename) + ".json");
                var miniName = Path.GetFileNameWithoutExtension(filename);
                if (!File.Exists(fullname) && miniName.Length > 40)
                {
                    miniName = miniName.Substring(0, miniName.Length - 20);
                    var dirName = Path.GetDirectoryName(fullname);
                    if (Directory.Exists(dirName) && 
                        Directory.GetFiles(dirName, miniName + "*.*").Any() && 
                        !Configuration.Overwrite)
                        return;
                }

                if (!File.Exists(fullname) || Configuration.Overwrite)
                {
                    if (File.Exists(fullname) && DateTime.UtcNow.Subtract(File.GetLastWriteTimeUtc(fullname)).TotalHours < 2)
                        return;

                    downloader.Completed += downloader_Completed;
                    StoryInProgress += 1;
                    OnVideoInProgressUpdated();
                    downloader.Download(story);
                }
            }
        }

        private void OnVideoInProgressUpdated()
        {
            var handler = VideoInProgressUpdated;
            if (handler != null)
            {
                handler(this, new VideoInProgressUpdatedEventArgs { 
                Count = StoryInProgress});
            }
        }

        private void downloader_Completed(object sender, StoryDownloadedEventArgs e)
        {
            StoryInProgress -= 1;
            OnVideoInProgressUpdated();

            if (e.Success)
            {
                var story = e.Story;

                var backup = StoryDirectory(story);
                backup.EnsureDirectory();

                var createTime = DateTime.Parse(story.Json["created_time"] as string);
                for (int i = 0; i < 3; ++i)
                {
                    try
                    {
                        var jsonFileName = Path.GetFileNameWithoutExtension(e.Filename) + ".json";
                        if (File.Exists(Path.Combine(backup, jsonFileName)) && Configuration.Overwrite)
                        {
                            // remove all existing files
                            foreach (var oldFile in Directory.GetFiles(backup, Path.GetFileNameWithoutExtension(e.Filename) + ".*"))
                                File.Delete(oldFile);
                        }
                        File.SetCreationTimeUtc(e.Filename, createTime);
                        File.Move(e.Filename, Path.Combine(backup, Path.GetFileName(e.Filename)));
                        // move successfully

                        var downloader = sender as IDownloader;
                        downloader.PostProcess(backup, story);

                        // save json file
                        story.Json["backup"] = Path.GetFileName(e.Filename);
                        var fullName = Path.Combine(backup, jsonFileName);
                        File.WriteAllText(fullName, story.Json.ToString());
                        File.SetCreationTimeUtc(fullName, createTime);
                    }
                    catch
                    {
                        System.Threading.Thread.Sleep(10000);
                        continue;
                    }
                    break;
                }
            }
        }

        #region Path
        private static string StoryDirectory(Story story)
        {
            var createTime = DateTime.Parse(story.Json["created_time"] as string).ToLocalTime();

            var uri = story.Source ?? story.Link;
            if (uri != null && 
                (
                    uri.DnsSafeHost.Contains("youtube.com") 
                    || uri.DnsSafeHost.Contains("youtu.be")
                )
            )
            {
                return Path.Combine(Configuration.BackupFolder, createTime.ToString("yyyyMMdd"), uri.DnsSafeHost);
            }

            var fromName = story.Json.Get("from")["name"].ToString();

            var storyTags = story.Json.Get("story_tags");
            string storeTag = null;
            if (storyTags != null)
            {
                var firstKey = storyTags.Keys.First();
                if (storyTags.Keys.Count > 1)
                    firstKey = storyTags.Keys.First(o => o != "0");
                storeTag = storyTags.GetArray(firstKey).First()["name"].ToString();
            }
            else
            {
                storeTag = fromName;
            }

            var folder = Path.Combine(Configuration.BackupFolder, createTime.ToString("yyyyMMdd"), storeTag.RemoveIllegalPathCharacters());
            return folder;
        }

        #endregion
    }

    public static class TypeConversionExtensions
    {
        public static int ToInt(this object value)
        {
            var result = 0;

            int.TryParse(Convert.ToString(value), out result);

            return result;
        }

        public static DateTime ToDateTime(this object value)
        {
            var result = DateTime.Now;
            DateTime parsed;

            if (DateTime.TryParse(value as string, out parsed))
                result = parsed;

            return result;
        }
    }
}
