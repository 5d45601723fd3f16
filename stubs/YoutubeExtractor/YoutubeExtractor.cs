// Stand-in for YoutubeExtractor, which can't be had here, nor can the YouTube site: a video's
// formats are read from <video id>.json in the folder named by the environment variable
// YOUTUBE_FOLDER, as {"title":…,"formats":[{"type":"Mp4","resolution":720,"url":…},…]}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Web;

namespace YoutubeExtractor
{
    public enum VideoType
    {
        Mp4,
        WebM,
        Unknown
    }

    public class VideoInfo
    {
        public string Title { get; set; }
        public VideoType VideoType { get; set; }
        public int Resolution { get; set; }
        public string DownloadUrl { get; set; }
        public bool RequiresDecryption { get; set; }

        public string VideoExtension
        {
            get { return "." + VideoType.ToString().ToLowerInvariant(); }
        }
    }

    public static class DownloadUrlResolver
    {
        /// <summary>
        /// Returns null when the folder holds no formats for the video.
        /// </summary>
        public static IEnumerable<VideoInfo> GetDownloadUrls(string videoUrl, bool decryptSignature = true)
        {
            // decryptSignature is ignored here, while YoutubeExtractor decrypts signed URLs when
            // it is true.
            var uri = new Uri(videoUrl);
            var id = uri.Host.Contains("youtu.be") ? uri.AbsolutePath.Trim('/') : HttpUtility.ParseQueryString(uri.Query)["v"];
            var file = Path.Combine(Environment.GetEnvironmentVariable("YOUTUBE_FOLDER") ?? "", id + ".json");
            if (string.IsNullOrEmpty(id) || !File.Exists(file))
                return null;

            using (var document = JsonDocument.Parse(File.ReadAllText(file)))
            {
                var title = document.RootElement.GetProperty("title").GetString();
                return document.RootElement.GetProperty("formats").EnumerateArray().Select(format => new VideoInfo
                {
                    Title = title,
                    VideoType = Enum.TryParse(format.GetProperty("type").GetString(), out VideoType type) ? type : VideoType.Unknown,
                    Resolution = format.GetProperty("resolution").GetInt32(),
                    DownloadUrl = format.GetProperty("url").GetString()
                }).ToList();
            }
        }

        /// <summary>
        /// A stand-in's URLs need no decryption.
        /// </summary>
        public static void DecryptDownloadUrl(VideoInfo videoInfo)
        {
            videoInfo.RequiresDecryption = false;
        }
    }

    public class VideoDownloader
    {
        readonly VideoInfo video;
        readonly string savePath;

        public event EventHandler DownloadFinished;

        public VideoDownloader(VideoInfo video, string savePath)
        {
            this.video = video;
            this.savePath = savePath;
        }

        /// <summary>
        /// Unlike YoutubeExtractor, this raises no start or progress events, only DownloadFinished.
        /// </summary>
        public void Execute()
        {
            using (var web = new WebClient())
                web.DownloadFile(video.DownloadUrl, savePath);
            DownloadFinished?.Invoke(this, EventArgs.Empty);
        }
    }
}
