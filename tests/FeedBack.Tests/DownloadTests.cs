using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using static FeedBack.Tests.Graph;
using static FeedBack.Tests.WebServer;

namespace FeedBack.Tests
{
    public class DownloadTests
    {
        static void Process(string posts)
        {
            var fb = new Graph().Node("me", "100000000000001").Connection("me/home").Connection("me/feed", posts).Client();
            new FeedProcessor(fb, DateTime.MinValue).Process();
        }

        [Fact]
        public void LinkAndPhotoPostsSavePageArchiveAndPreviewUnlessSkipped()
        {
            using (var web = new WebServer().File("page.html", "<p>page</p><img src=\"image.png\">").File("image.png", "png")
                .File("photo.html", "<p>photo</p>").File("picture.jpg", "jpg"))
            {
                Process(Post("5_1", "Eve", "link", ",\"message\":\"a page\",\"link\":\"" + web.Url + "page.html\",\"picture\":\"" + web.Url + "picture.jpg\"") + "," +
                    Post("5_2", "Eve", "photo", ",\"message\":\"a photo\",\"link\":\"" + web.Url + "photo.html\"") + "," +
                    Post("5_3", "Eve", "link", ",\"message\":\"skipped\",\"link\":\"http://skipped.invalid/page.html\""));

                var folder = StoryFolder("Eve");
                Assert.True(WaitFor(Path.Combine(folder, "a page.json")));
                Assert.True(WaitFor(Path.Combine(folder, "a page.jpg")));
                Assert.True(WaitFor(Path.Combine(folder, "a photo.json")));
                var archive = File.ReadAllText(Path.Combine(folder, "a page.mht"));
                Assert.Contains("Content-Location: " + web.Url + "page.html", archive);
                Assert.Contains("Content-Location: " + web.Url + "image.png", archive);
                Assert.Contains("\"backup\":\"a page.mht\"", File.ReadAllText(Path.Combine(folder, "a page.json")));
                Assert.True(File.Exists(Path.Combine(folder, "a photo.mht")));
                Assert.Empty(Directory.GetFiles(folder, "skipped*"));
            }
        }

        [Fact]
        public void VideoPostSavesItsSourceButNotOneThatFails()
        {
            using (var web = new WebServer().File("clip.mp4", "video"))
            {
                Process(Post("6_1", "Fay", "video", ",\"message\":\"gone\",\"source\":\"" + web.Url + "gone.mp4\"") + "," +
                    Post("6_2", "Fay", "video", ",\"message\":\"a clip\",\"source\":\"" + web.Url + "clip.mp4\""));

                var folder = StoryFolder("Fay");
                Assert.True(WaitFor(Path.Combine(folder, "a clip.json")));
                Assert.Equal("video", File.ReadAllText(Path.Combine(folder, "a clip.mp4")));
                Assert.False(WaitFor(Path.Combine(folder, "gone.json"), 20));
            }
        }

        [Fact]
        public void YouTubePostSavesTheBestMp4UpTo720Lines()
        {
            using (var web = new WebServer().File("v1080.mp4", "1080").File("v720.webm", "webm").File("v720.mp4", "720").File("v360.mp4", "360"))
            {
                web.File("abc123.json", "{\"title\":\"Best clip\",\"formats\":[" +
                    "{\"type\":\"Mp4\",\"resolution\":1080,\"url\":\"" + web.Url + "v1080.mp4\"}," +
                    "{\"type\":\"WebM\",\"resolution\":720,\"url\":\"" + web.Url + "v720.webm\"}," +
                    "{\"type\":\"Mp4\",\"resolution\":720,\"url\":\"" + web.Url + "v720.mp4\"}," +
                    "{\"type\":\"Mp4\",\"resolution\":360,\"url\":\"" + web.Url + "v360.mp4\"}]}");
                Environment.SetEnvironmentVariable("YOUTUBE_FOLDER", web.Folder);

                Process(Post("7_1", "Gus", "link", ",\"message\":\"watch\",\"link\":\"https://www.youtube.com/watch?v=abc123\""));

                var folder = StoryFolder("www.youtube.com");
                Assert.True(WaitFor(Path.Combine(folder, "Best clip.json")));
                Assert.Equal("720", File.ReadAllText(Path.Combine(folder, "Best clip.mp4")));
            }
        }
    }
}
