/*
 * Tests for SqlImporter that turn Graph JSON stories into rows of the Stories table and read them
 * back through FeedBackEntities. xUnit builds a new class instance for each test, so the
 * constructor first creates the schema if feedback.db is absent and then empties Stories. Each
 * test therefore sees only its own rows. Rows returns them ordered by StoryId, so 1_1 is index 0
 * and 1_2 is index 1.
 */
using System;
using System.IO;
using System.Linq;
using Facebook;
using FeedBack.Model;
using Xunit;
using static FeedBack.Tests.Graph;

namespace FeedBack.Tests
{
    public class SqlImporterTests
    {
        static Model.Story[] Rows()
        {
            using (var context = new FeedBackEntities())
                return context.Stories.OrderBy(o => o.StoryId).ToArray();
        }

        public SqlImporterTests()
        {
            using (var context = new FeedBackEntities())
            {
                if (!File.Exists("feedback.db"))
                    context.Database.ExecuteSqlCommand(File.ReadAllText(Path.Combine("Model", "FeedBackModel.sql")));
                // Runs even when the schema script was just executed, so no rows from an earlier
                // test or run remain.
                context.Database.ExecuteSqlCommand("DELETE FROM Stories");
            }
        }

        [Fact]
        public void ImportStoresOneRowPerPost()
        {
            var fb = new Graph().Client();
            var stories = new[]
            {
                (JsonObject)fb.DeserializeJson(Status("1_1", "Ann", "first"), null),
                (JsonObject)fb.DeserializeJson(Post("1_2", "Bob", "link", ",\"link\":\"http://127.0.0.1/page\",\"shares\":{\"count\":5}"), null)
            };

            new SqlImporter().Import(stories);

            var rows = Rows();
            Assert.Equal(2, rows.Length);
            // Type comes out as "status" for the Status fixture even though that fixture is given
            // no type argument here.
            Assert.Equal(new[] { "Ann", "first", "status" }, new[] { rows[0].Author, rows[0].Message, rows[0].Type });
            Assert.Equal(new[] { "1_2", "Bob", "http://127.0.0.1/page" }, new[] { rows[1].StoryId, rows[1].Author, rows[1].Link });
            // The expected instant is converted to local time before comparing, because the row
            // holds CreatedTime in the machine's zone.
            Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc).ToLocalTime(), rows[0].CreatedTime);
            // The status has no shares field and is expected to store 0, while the link post's
            // shares count of 5 is carried over.
            Assert.Equal(new[] { 0, 5 }, new[] { rows[0].SharedCount, rows[1].SharedCount });
            // Besides distinct StoryIds, each row must get its own Id.
            Assert.NotEqual(rows[0].Id, rows[1].Id);
        }

        [Fact]
        public void AugmentAddsLikeAndCommentCounts()
        {
            var post = Post("1_1", "Ann", "status", ",\"message\":\"liked\",\"likes\":{\"summary\":{\"total_count\":7}},\"comments\":{\"summary\":{\"total_count\":3}}");
            // The 1/feed connection answers with the post whose summaries hold 7 likes and 3
            // comments; Augment is expected to add those totals to the plain status.
            var fb = new Graph().Connection("1/feed", post).Client();
            var importer = new SqlImporter();

            importer.Import(importer.Augment(fb, new[] { (JsonObject)fb.DeserializeJson(Status("1_1", "Ann", "liked"), null) }));

            var row = Rows().Single();
            Assert.Equal(7, row.LikeCount);
            Assert.Equal(3, row.CommentCount);
        }
    }
}
