/*
 * Holds a single settable integer Count, zero until assigned.
 */
using Facebook;

namespace FeedBack
{
    public class VideoInProgressUpdatedEventArgs
    {
        private int count;

        public int Count
        {
            get { return count; }
            set { count = value; }
        }
    }
}
