/*
 * Holds the outcome for one Story as three plain settable values: the Story itself, a file name
 * and a success flag.
 */
using Facebook;

namespace FeedBack
{
    public class StoryDownloadedEventArgs
    {
        private string filename;
        private Story story;
        /// <summary>
        /// Starts as false until a caller assigns it.
        /// </summary>
        private bool success;

        public string Filename
        {
            get { return filename; }
            set { filename = value; }
        }

        public Story Story
        {
            get { return story; }
            set { story = value; }
        }

        public bool Success
        {
            get { return success; }
            set { success = value; }
        }
    }
}
