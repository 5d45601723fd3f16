/*
 * Picks YouTubeDownloader when the link host contains youtube.com or youtu.be, or the source host
 * contains youtube.com, and DefaultVideoDownloader for everything else, including stories with
 * neither.
 */
using System;
using System.Linq;

namespace FeedBack
{
    class DownloaderFactory
    {
        public IDownloader Create(Story story)
        {
            if (story.Link != null && (story.Link.DnsSafeHost.Contains("youtube.com") || story.Link.DnsSafeHost.Contains("youtu.be")) ||
                       (story.Source != null && story.Source.DnsSafeHost.Contains("youtube.com")))
            {

                return new YouTubeDownloader();

            }
            else
            {
                return new DefaultVideoDownloader();
            }

        }
    }
}
