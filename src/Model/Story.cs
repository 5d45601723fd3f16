/*
 * Holds one feed post as plain mutable properties, and can fill them from a Facebook JsonObject.
 * The parameterless constructor leaves every property at its default so callers can set values
 * themselves. The JSON constructor reads each property from a single key, walking into nested
 * objects with Get and converting counts and timestamps with ToInt and ToDateTime.
 */
using System;
using System.Linq;
using Facebook;
namespace FeedBack.Model
{
    public class Story
    {
        /// <summary>
        /// Numeric Id is not assigned by the JSON constructor, so it stays 0 unless a caller sets
        /// it.
        /// </summary>
        private int id;
        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        private string type;
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Filled from "status_type", a separate key from the one behind Type.
        /// </summary>
        private string statusType;
        public string StatusType
        {
            get { return statusType; }
            set { statusType = value; }
        }
        private int likeCount;
        public int LikeCount
        {
            get { return likeCount; }
            set { likeCount = value; }
        }

        private int sharedCount;
        public int SharedCount
        {
            get { return sharedCount; }
            set { sharedCount = value; }
        }

        private int commentCount;
        public int CommentCount
        {
            get { return commentCount; }
            set { commentCount = value; }
        }

        private string message;
        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        private string description;
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        private string storyText;
        public string StoryText
        {
            get { return storyText; }
            set { storyText = value; }
        }
        /// <summary>
        /// Like UpdatedTime, this is produced by ToDateTime from the raw JSON value rather than
        /// read as a string.
        /// </summary>
        private DateTime createdTime;
        public DateTime CreatedTime
        {
            get { return createdTime; }
            set { createdTime = value; }
        }

        private DateTime updatedTime;
        public DateTime UpdatedTime
        {
            get { return updatedTime; }
            set { updatedTime = value; }
        }

        private string author;
        public string Author
        {
            get { return author; }
            set { author = value; }
        }

        private string link;
        public string Link
        {
            get { return link; }
            set { link = value; }
        }

        private string source;
        public string Source
        {
            get { return source; }
            set { source = value; }
        }

        private string picture;
        public string Picture
        {
            get { return picture; }
            set { picture = value; }
        }

        private string thumbnail;
        public string Thumbnail
        {
            get { return thumbnail; }
            set { thumbnail = value; }
        }

        /// <summary>
        /// Holds the post's "id" from the JSON as a string, separate from the numeric Id property.
        /// </summary>
        private string storyId;
        public string StoryId
        {
            get { return storyId; }
            set { storyId = value; }
        }

        private string objectId;
        public string ObjectId
        {
            get { return objectId; }
            set { objectId = value; }
        }

        private string caption;
        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        /// <summary>
        /// Leaves strings null, counts at 0, and both timestamps at default(DateTime), which is
        /// DateTime.MinValue.
        /// </summary>
        public Story()
        {

        }
        /// <summary>
        /// Each assignment reads its own key and none depends on another, so their order can change
        /// freely. The key names are those of the Graph API post object.
        /// </summary>
        public Story(JsonObject json)
        {
            // The author name is nested inside the "from" object rather than held in a top-level
            // key.
            Author = json.Get("from").Get<string>("name");
            // Counts come from the flat "_count" keys and go through ToInt, so they arrive as int
            // rather than as a JSON number.
            CommentCount = json["comment_count"].ToInt();
            CreatedTime = json["created_time"].ToDateTime();
            Description = json.Get<string>("description");
            LikeCount = json["like_count"].ToInt();
            Link = json.Get<string>("link");
            Message = json.Get<string>("message");
            ObjectId = json.Get<string>("object_id");
            Picture = json.Get<string>("picture");
            // Read from the count inside "shares", unlike the "_count" keys used for likes and
            // comments.
            SharedCount = json.Get("shares").Get<object>("count").ToInt();
            Source = json.Get<string>("source");
            StatusType = json.Get<string>("status_type");
            StoryId = json.Get<string>("id");
            StoryText = json.Get<string>("story");
            Thumbnail = json.Get<string>("");
            Type = json.Get<string>("type");
            // Converted the same way as created_time.
            UpdatedTime = json["updated_time"].ToDateTime();
            Caption = json.Get<string>("caption");
        }
    }

}
