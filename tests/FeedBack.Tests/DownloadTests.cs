using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xunit;
using static FeedBack.Tests.Graph;
using static FeedBack.Tests.WebServer;

namespace FeedBack.Tests
{
    public class DownloadTests
    {
        /// <summary>
        /// Gives the processor an empty home connection and a feed of the given comma-joined posts,
        /// so only the feed's stories are backed up.
        /// </summary>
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
                // Each post's message names its files, so "a page" gives a page.json, .mht and
                // .jpg, the .jpg coming from the picture field; the third post links to a host
                // under the reserved .invalid domain, and the last assertion requires that nothing
                // named after its message reaches Eve's folder.
                Process(Post("5_1", "Eve", "link", ",\"message\":\"a page\",\"link\":\"" + web.Url + "page.html\",\"picture\":\"" + web.Url + "picture.jpg\"") + "," +
                    Post("5_2", "Eve", "photo", ",\"message\":\"a photo\",\"link\":\"" + web.Url + "photo.html\"") + "," +
                    Post("5_3", "Eve", "link", ",\"message\":\"skipped\",\"link\":\"http://skipped.invalid/page.html\""));

                var folder = StoryFolder("Eve");
                Assert.True(WaitFor(Path.Combine(folder, "a page.json")));
                Assert.True(WaitFor(Path.Combine(folder, "a page.jpg")));
                Assert.True(WaitFor(Path.Combine(folder, "a photo.json")));
                // The archive must carry the page and the image its src attribute names as parts,
                // each with an absolute Content-Location built from the server address.
                var archive = File.ReadAllText(Path.Combine(folder, "a page.mht"));
                Assert.Contains("Content-Location: " + web.Url + "page.html", archive);
                Assert.Contains("Content-Location: " + web.Url + "image.png", archive);
                // The saved story JSON records the archive's file name in its backup field.
                Assert.Contains("\"backup\":\"a page.mht\"", File.ReadAllText(Path.Combine(folder, "a page.json")));
                Assert.True(File.Exists(Path.Combine(folder, "a photo.mht")));
                Assert.Empty(Directory.GetFiles(folder, "skipped*"));
            }
        }

        [Fact]
        public void VideoPostSavesItsSourceButNotOneOfTheSameNameThatFailed()
        {
            // Both posts share the message "a clip" and so one file name; the first source is not
            // served, so the test checks that the file left behind is the second post's download
            // and JSON.
            using (var web = new WebServer().File("clip.mp4", "video"))
            {
                // The failed download leaves its empty file in the in-progress folder.
                var processing = Task.Run(() => Process(Post("6_1", "Fay", "video", ",\"message\":\"a clip\",\"source\":\"" + web.Url + "gone.mp4\"") + "," +
                    Post("6_2", "Fay", "video", ",\"message\":\"a clip\",\"source\":\"" + web.Url + "clip.mp4\"")));

                // Process runs on a task so that a hang fails the test after two minutes instead
                // of blocking the run.
                Assert.True(processing.Wait(TimeSpan.FromMinutes(2)));
                var folder = StoryFolder("Fay");
                Assert.True(WaitFor(Path.Combine(folder, "a clip.json")));
                // The served body is the text "video", so equal content shows the file came from
                // clip.mp4.
                Assert.Equal("video", File.ReadAllText(Path.Combine(folder, "a clip.mp4")));
                Assert.Contains("\"id\":\"6_2\"", File.ReadAllText(Path.Combine(folder, "a clip.json")));
            }
        }

        [Fact]
        public void YouTubePostSavesTheBestMp4UpTo720Lines()
        {
            using (var web = new WebServer().File("v1080.mp4", "1080").File("v720.webm", "webm").File("v720.mp4", "720").File("v360.mp4", "360"))
            {
                // The formats cover the choice: an MP4 above 720 lines, a WebM at 720, an MP4 at
                // 720 and one at 360; the expected file holds "720", the body of v720.mp4.
                web.File("abc123.json", "{\"title\":\"Best clip\",\"formats\":[" +
                    "{\"type\":\"Mp4\",\"resolution\":1080,\"url\":\"" + web.Url + "v1080.mp4\"}," +
                    "{\"type\":\"WebM\",\"resolution\":720,\"url\":\"" + web.Url + "v720.webm\"}," +
                    "{\"type\":\"Mp4\",\"resolution\":720,\"url\":\"" + web.Url + "v720.mp4\"}," +
                    "{\"type\":\"Mp4\",\"resolution\":360,\"url\":\"" + web.Url + "v360.mp4\"}]}");
                // Three more videos offer nothing that is expected to be saved: only a 1080 MP4,
                // only a WebM, and a 720 MP4 whose URL the server does not serve.
                web.File("hd.json", "{\"title\":\"HD only\",\"formats\":[{\"type\":\"Mp4\",\"resolution\":1080,\"url\":\"" + web.Url + "v1080.mp4\"}]}");
                web.File("webm.json", "{\"title\":\"WebM only\",\"formats\":[{\"type\":\"WebM\",\"resolution\":720,\"url\":\"" + web.Url + "v720.webm\"}]}");
                web.File("gone.json", "{\"title\":\"Gone\",\"formats\":[{\"type\":\"Mp4\",\"resolution\":720,\"url\":\"" + web.Url + "gone.mp4\"}]}");
                Environment.SetEnvironmentVariable("YOUTUBE_FOLDER", web.Folder);
                var fb = new Graph().Node("me", "100000000000001").Connection("me/home").Connection("me/feed",
                    Post("7_1", "Gus", "link", ",\"message\":\"watch\",\"link\":\"https://www.youtube.com/watch?v=abc123\""),
                    Post("7_2", "Gus", "link", ",\"link\":\"https://www.youtube.com/watch?v=hd\""),
                    Post("7_3", "Gus", "link", ",\"link\":\"https://www.youtube.com/watch?v=webm\""),
                    Post("7_4", "Gus", "link", ",\"link\":\"https://youtu.be/gone\"")).Client();
                var processor = new FeedProcessor(fb, DateTime.MinValue);
                var counts = new List<int>();
                processor.VideoInProgressUpdated += (sender, e) => counts.Add(e.Count);

                processor.Process();

                // The stories are expected under a folder named for the video host rather than for
                // the poster, Gus.
                var folder = StoryFolder("www.youtube.com");
                Assert.True(WaitFor(Path.Combine(folder, "Best clip.json")));
                Assert.Equal("720", File.ReadAllText(Path.Combine(folder, "Best clip.mp4")));
                // Three pairs of 1 then 0 are expected, one more pair than
                // ProcessDeliversEachProgressUpdateOnce gets for a plain home and feed.
                Assert.Equal(new[] { 1, 0, 1, 0, 1, 0 }, counts);
                // Only Best clip leaves a story JSON here; the three other videos leave none.
                Assert.Single(Directory.GetFiles(folder, "*.json"));
            }
        }
    }
}
