/*
 * Downloads the video behind a story's YouTube link with YoutubeExtractor and reports the outcome
 * through Completed. Download resolves the stream list, and DownloadVideo picks an MP4 stream,
 * saves it under the in-progress folder and keeps that target in the path field. OnComplete
 * reports that path, the story and a success flag. CandidateFileName resolves the URL separately
 * so a caller can predict the file name before downloading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using YoutubeExtractor;

namespace FeedBack
{
    internal class YouTubeDownloader : IDownloader
    {
        /// <summary>
        /// Shared by DownloadVideo and OnComplete; it stays unset, or keeps an earlier call's
        /// value, when resolution fails before a stream is chosen.
        /// </summary>
        private string path;

        public void Download(Story story)
        {
            var url = (story.Source ?? story.Link).ToString();
            // Passing false leaves signatures encrypted; only the stream finally chosen is
            // decrypted.
            var videoInfos = DownloadUrlResolver.GetDownloadUrls(url, false);

            if (videoInfos == null)
            {
                OnComplete(story, false);
                return;
            }

            DownloadVideo(videoInfos, story);
        }

        private void DownloadVideo(IEnumerable<VideoInfo> videoInfos, Story story)
        {
            // This takes MP4 streams of at most 720 lines, highest first. If none match, the
            // failure is reported through Completed.
            IOrderedEnumerable<VideoInfo> videos = from info in videoInfos
                           where info.VideoType == VideoType.Mp4 && info.Resolution <= 720
                           orderby info.Resolution descending
                           select info;

            VideoInfo video = videos.FirstOrDefault();
            if (video == null)
            {
                OnComplete(story, false);
                return;
            }
            if (video.RequiresDecryption)
            {
                DownloadUrlResolver.DecryptDownloadUrl(video);
            }

            string saveToFolder = Configuration.InProgressFolder;
            if (!System.IO.Directory.Exists(saveToFolder))
                System.IO.Directory.CreateDirectory(saveToFolder);

            // For a title "My Clip" with no illegal characters and extension ".mp4", this gives
            // "My Clip.mp4" inside the in-progress folder.
            path = System.IO.Path.Combine(saveToFolder, video.Title.RemoveIllegalPathCharacters() + video.VideoExtension);
            var videoDownloader = new VideoDownloader(video, path);

            long length = 0;
            int unchanged = 0;
            // When a file with this name already exists, its size is checked every ten seconds.
            // The download starts only after ten checks in total found the size equal to the
            // previous one, so at least about a hundred seconds pass.
            while (System.IO.File.Exists(path) && unchanged < 10)
            {
                System.IO.FileStream s = null;
                try
                {
                    s = System.IO.File.OpenRead(path);
                    if (length == s.Length)
                    {
                        ++unchanged;
                    }
                    else
                    {
                        length = s.Length;
                    }
                    s.Close();
                }
                catch
                {
                    if (s != null)
                        s.Close();
                }
                System.Threading.Thread.Sleep(10 * 1000);
            }

            // Subscribed before Execute so that a finish during Execute is reported as success.
            videoDownloader.DownloadFinished += (a, b) => OnComplete(story, true);

            try
            {
                videoDownloader.Execute();
            }
            catch
            {
                OnComplete(story, false);
            }
        }

        private void OnComplete(Story story, bool success)
        {
            var handler = Completed;
            if (handler != null)
            {
                handler(this, new StoryDownloadedEventArgs { 
                    Filename = path,
                    Story = story, 
                    Success = success});
            }
        }

        public event EventHandler<StoryDownloadedEventArgs> Completed;

        /// <summary>
        /// Picks the highest-resolution MP4 with no 720 cap. It returns null when no URLs or no MP4
        /// stream are found, and the story is then skipped.
        /// </summary>
        public string CandidateFileName(Story story)
        {
            var url = (story.Source ?? story.Link).ToString();
            var videoInfos = DownloadUrlResolver.GetDownloadUrls(url, false);

            if (videoInfos == null) return null;

            YoutubeExtractor.VideoInfo video = (from info in videoInfos
                                                orderby info.Resolution descending
                                                where info.VideoType == VideoType.Mp4
                                                select info).FirstOrDefault();
            if (video == null) return null;
            if (video.RequiresDecryption)
            {
                DownloadUrlResolver.DecryptDownloadUrl(video);
            }

            return video.Title.RemoveIllegalPathCharacters() + video.VideoExtension;
        }

        public void PostProcess(string storyDirectory, Story story)
        {
        }
    }
}
