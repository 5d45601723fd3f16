/*
 * Imports story JSON into the entity model and can first add like and comment totals to each
 * story. Augment is lazy, so its requests run only as Import or another caller enumerates it.
 */
using System.Collections;
using System.Collections.Generic;

using Facebook;

using FeedBack.Model;

namespace FeedBack
{
    public class SqlImporter
    {
        public void Import(IEnumerable<JsonObject> stories)
        {
            using FeedBackEntities context = new FeedBackEntities();
            const int saveInterval = 100;

            int i = 0;
            foreach (var json in stories)
            {
                var story = new Model.Story(json);
                context.Stories.Add(story);

                if (i % saveInterval == 0)
                {
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Queries each story by id, asking for one comment and one like with summaries because
        /// only total_count is read, then writes both totals onto the same JSON object before
        /// yielding it.
        /// </summary>
        public IEnumerable<JsonObject> Augment(FacebookClient fb, IEnumerable<JsonObject> stories)
        {
            foreach (var json in stories)
            {
                var detail = fb.Get(string.Format("{0}?fields=comments.limit(1).summary(true),likes.limit(1).summary(true)", json["id"])) as JsonObject;
                json["like_count"] = detail.Get("likes").Get("summary").Get<int>("total_count");
                json["comment_count"] = detail.Get("comments").Get("summary").Get<int>("total_count");

                yield return json;
            }
        }
    }
}
