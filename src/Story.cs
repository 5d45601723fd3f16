using System;
using System.IO;
using System.Linq;
using Facebook;

namespace FeedBack
{
    public class Story
    {
		private string message;
		private string storyName;
		private string picture;
		private Uri link;
		private Uri source;
		private string caption;
		private string description;
        private string type;
		private JsonObject json;

        public string Message {
			get { return message; }
			set { message = value; }
		}

		public string StoryName {
			get { return storyName; }
			set { storyName = value; }
		}

		public string Picture {
			get { return picture; }
			set { picture = value; }
		}

		public Uri Link {
			get { return link; }
			set { link = value; }
		}

		public Uri Source {
			get { return source; }
			set { source = value; }
		}
		public string Caption {
			get { return caption; }
			set { caption = value; }
		}
		public string Description {
			get { return description; }
			set { description = value; }
		}

        public string Type {
            get { return type; }
            set { type = value; }
        }

		public JsonObject Json {
			get { return json; }
			set { json = value; }
		}

		/// <summary>
		/// Keys absent from the feed item leave their properties null; a "link" or "source" that is
		/// not an absolute URI makes the Uri constructor throw.
		/// </summary>
		public Story(JsonObject json)
		{
			Json = json;

            if (json.Keys.Contains("type"))
                Type = json["type"].ToString();

			if (json.Keys.Contains("message"))
				Message = json["message"].ToString();

			if (json.Keys.Contains("story"))
				StoryName = json["story"].ToString();

			if (json.Keys.Contains("picture"))
				Picture = json["picture"].ToString();

			if (json.Keys.Contains("link"))
				Link = new Uri(json["link"].ToString());

			if (json.Keys.Contains("source"))
				Source = new Uri(json["source"].ToString());

			if (json.Keys.Contains("caption"))
				Caption = json["caption"].ToString();

			if (json.Keys.Contains("description"))
				Description = json["description"].ToString();
		}


        // Returns a single-line filename candidate for the given string
        // If the string is longer than 100 characters it also
        // truncates it and puts three dots at its end to
        // indicate that.
        private static string CreateFileName(string candidate)
        {
            // Null or blank input is returned unchanged so the caller can fall back to another
            // source.
            if (string.IsNullOrWhiteSpace(candidate))
                return candidate;

            candidate = candidate.Replace('\n', ' ');
            candidate = candidate.Replace("  ", " ");
            // The result is at most 103 characters: 100 kept, trailing blanks trimmed, then "...".
            if (candidate.Length > 100)
            {
                candidate = candidate.Substring(0, 100).Trim() + "...";
            }

            return candidate;
        }

        /// <summary>
        /// Returns a candidate file name using an escaped version of this story's Message
        /// if found, or of its Description if found, or the given link's file name, uniquified
        /// based on its query string and with an appropriate extension
        /// </summary>
        /// <param name="link">The link for which to return a candidate filename</param>
        /// <returns></returns>
        public string CandidateFileName(Uri link)
        {
            var query = link.PathAndQuery;
            var start = query.LastIndexOf("/") + 1;
            var queryStart = query.IndexOf("?");
            var hash = "";

            // Without a '?' after the last '/', the whole last segment is used and no hash is
            // added. Example: "/v/clip.mp4?x=1" gives "clip.mp4" plus a hex suffix from "?x=1".
            if (queryStart < start)
                queryStart = query.Length;
            else
            {
                // The suffix keeps links that differ only in query string from sharing a name.
                hash = string.Format("_{0:X}", link.Query.GetHashCode());
            }

            query = query.Substring(start, queryStart - start);

            var extStart = query.LastIndexOf(".");
            var ext = "";
            // The extension keeps its leading dot; a segment without a dot gets none.
            if (extStart >= 0)
                ext = query.Substring(extStart);

            var fileName = CreateFileName(this.Message);
            if (string.IsNullOrWhiteSpace(fileName))
                fileName = CreateFileName(this.Description);

            // Post text wins; the link's own name is used only when Message and Description are
            // both blank.
            if (!string.IsNullOrWhiteSpace(fileName))
                query = fileName + hash + ext;
            else
                query = Path.GetFileNameWithoutExtension(query) + hash + ext;

            return query.RemoveIllegalPathCharacters();
        }
    }
}
