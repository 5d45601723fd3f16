using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using static FeedBack.Tests.Graph;

namespace FeedBack.Tests
{
    public class FeedProcessorTests
    {
        [Fact]
        public void ProcessBacksUpHomeThenFeedPageByPage()
        {
            // 2_2 carries a place and a tag of Carol, and the later check finds its text under
            // Carol rather than its poster Bob, holding the place name, a blank line and the
            // message.
            var fb = new Graph().Node("me", "100000000000001")
                .Connection("me/home", Status("2_1", "Bob", "home one"),
                    Post("2_2", "Bob", "status", ",\"message\":\"at the cafe\",\"place\":{\"name\":\"Cafe\"},\"story_tags\":{\"0\":[{\"name\":\"Carol\"}]}"))
                .Connection("me/feed", Status("1_1", "Ann", "feed one"), Status("1_2", "Ann", "feed two"))
                .Client();
            // Set after new Graph(), whose constructor puts Limit back to 25; with one post a
            // page, each two-post connection takes two requests.
            Configuration.Limit = 1;
            var processor = new FeedProcessor(fb, DateTime.MinValue);
            var processed = new List<object>();
            processor.StoryProcessed += (sender, e) => processed.Add(e.Story["id"]);
            var completed = 0;
            processor.Completed += (sender, e) => completed++;

            processor.Process();

            // Home stories come before feed stories, each connection in post order.
            Assert.Equal(new object[] { "2_1", "2_2", "1_1", "1_2" }, processed);
            Assert.Equal(1, completed);
            Assert.Equal("All feed entries processed", processor.CompleteStatus);
            // With limit 1, offset 0 of two posts gets a next link and offset 1 none, so each
            // connection saves pages 000 and 001; the list is sorted by name, so feed pages come
            // first although home was fetched first.
            Assert.Equal(new[] { "me_feed.000.json", "me_feed.001.json", "me_home.000.json", "me_home.001.json" }, SavedPages());
            Assert.Equal("home one", File.ReadAllText(Path.Combine(StoryFolder("Bob"), "home one.txt")));
            Assert.Equal("Cafe\r\n\r\nat the cafe", File.ReadAllText(Path.Combine(StoryFolder("Carol"), "at the cafe.txt")));
            // A story's JSON names, in its backup field, the text file it was backed up to.
            Assert.Contains("\"backup\":\"feed two.txt\"", File.ReadAllText(Path.Combine(StoryFolder("Ann"), "feed two.json")));
        }

        [Fact]
        public void ProcessUsersSkipsBlankIdsAndMalformedAddresses()
        {
            var fb = new Graph().Node("100000000000002", "100000000000002").Node("100000000000003", "100000000000003")
                .Connection("100000000000002/feed", Status("2_1", "Bob", "by id"))
                .Connection("100000000000003/feed", Status("3_1", "Page", "by page address"))
                .Client();
            var processor = new FeedProcessor(fb, DateTime.MinValue);

            // Of the four arguments, the blank one and the address with no path are expected to
            // give no page, while the pages address yields its trailing id with the query dropped.
            processor.ProcessUsers(new[] { "100000000000002", " ", "https://www.facebook.com/", "https://www.facebook.com/pages/Page/100000000000003?ref=ts" });

            Assert.True(File.Exists(Path.Combine(StoryFolder("Bob"), "by id.json")));
            Assert.True(File.Exists(Path.Combine(StoryFolder("Page"), "by page address.json")));
            Assert.Equal(new[] { "100000000000002_feed.000.json", "100000000000003_feed.000.json" }, SavedPages());
        }
   
        [Fact]
        public void ProcessPathNumbersPagesFromTheGivenOne()
        {
            var fb = new Graph().Node("100000000000002", "100000000000002")
                .Connection("100000000000002/feed", Status("2_1", "Bob", "first"), Status("2_2", "Bob", "second"))
                .Client();
            Configuration.Limit = 1;

            // Starting at page 7 with one post a page numbers the two pages 007 and 008.
            new FeedProcessor(fb, DateTime.MinValue).Process("100000000000002/feed", 7);

            Assert.Equal(new[] { "100000000000002_feed.007.json", "100000000000002_feed.008.json" }, SavedPages());
            Assert.True(File.Exists(Path.Combine(StoryFolder("Bob"), "first.txt")));
            Assert.True(File.Exists(Path.Combine(StoryFolder("Bob"), "second.txt")));
        }

        [Fact]
        public void ProcessCompletesAnEmptyFeed()
        {
            var fb = new Graph().Node("100000000000002", "100000000000002").Connection("100000000000002/feed").Client();
            var processor = new FeedProcessor(fb, DateTime.MinValue);

            // A feed with no posts still saves its single empty page as 000 and reports
            // completion.
            processor.Process("100000000000002/feed", 0);

            Assert.Equal("All feed entries processed", processor.CompleteStatus);
            Assert.Equal(new[] { "100000000000002_feed.000.json" }, SavedPages());
        }

        [Fact]
        public void ProcessDeliversEachProgressUpdateOnce()
        {
            var fb = new Graph().Node("me", "100000000000001")
                .Connection("me/home", Status("2_1", "Bob", "home"))
                .Connection("me/feed", Status("1_1", "Ann", "feed"))
                .Client();
            var processor = new FeedProcessor(fb, DateTime.MinValue);
            var counts = new List<int>();
            processor.VideoInProgressUpdated += (sender, e) => counts.Add(e.Count);

            processor.Process();

            // One 1-then-0 pair for each of home and feed; a listener invoked twice per update
            // would add duplicates.
            Assert.Equal(new[] { 1, 0, 1, 0 }, counts);
        }

        [Fact]
        public void ProcessFileFeedReadsWholeFilesAndRecoversCutOffOnes()
        {
            // ProcessFileFeed reads saved files, so the Graph is built only for its client and for
            // emptying the backup folder.
            var fb = new Graph().Client();
            var whole = Path.GetTempFileName();
            File.WriteAllText(whole, "{\"data\":[" + Status("3_1", "Carol", "whole one") + "," + Status("3_2", "Carol", "whole two") + "]}");
            var cutPost = Post("4_2", "Dan", "status", ",\"message\":\"cut post\",\"status_type\":\"mobile_status_update\"");
            var cut = Path.GetTempFileName();
            // This file stops inside 4_2 just before its status_type value, after its message and
            // times, and the expected result still includes 4_2 with its text file.
            File.WriteAllText(cut, "{\"data\":[" + Status("4_1", "Dan", "before the cut") + "," + cutPost.Substring(0, cutPost.IndexOf("mobile")));
            var early = Status("5_2", "Eve", "cut after its time");
            var cutEarly = Path.GetTempFileName();
            // This file stops before 5_2's updated_time, and 5_2 is expected to be dropped while
            // 5_1 before it is kept.
            File.WriteAllText(cutEarly, "{\"data\":[" + Status("5_1", "Eve", "before an early cut") + "," + early.Substring(0, early.IndexOf(",\"updated_time\"")));
            var processor = new FeedProcessor(fb, DateTime.MinValue);
            var processed = new List<object>();
            processor.StoryProcessed += (sender, e) => processed.Add(e.Story["id"]);

            processor.ProcessFileFeed(new[] { whole, cut, cutEarly });

            Assert.Equal(new object[] { "3_1", "3_2", "4_1", "4_2", "5_1" }, processed);
            Assert.True(File.Exists(Path.Combine(StoryFolder("Carol"), "whole two.json")));
            Assert.True(File.Exists(Path.Combine(StoryFolder("Dan"), "before the cut.json")));
            Assert.Equal("cut post", File.ReadAllText(Path.Combine(StoryFolder("Dan"), "cut post.txt")));
        }
    }
}
