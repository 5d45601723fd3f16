/*
 * Writes a status story's text, or its story name when there is no message, synchronously to a
 * .txt file in the in-progress folder and reports success at once; there is no post-processing
 * step.
 */
using Facebook;
using System;
using System.IO;
using System.Linq;

namespace FeedBack
{
    public class DefaultStatusDownloader : IDownloader
    {
        public event EventHandler<StoryDownloadedEventArgs> Completed;
        public void Download(Story story)
        {
            var inProgressFolder = Configuration.InProgressFolder;

            var candidateFileName = CandidateFileName(story);

            var file = Path.Combine(inProgressFolder, candidateFileName);

            inProgressFolder.EnsureDirectory();
            

            var text = (story.Message ?? story.StoryName).Replace("\n", "\r\n");

            var place = story.Json.Get("place");
            if (place != null)
            {
                // The place name goes first, then a blank line, then the text.
                text = string.Format("{1}\r\n\r\n{0}", text, place.Get<string>("name"));
            }

            File.WriteAllText(file, text);

            if (Completed != null)
            {
                Completed(this, new StoryDownloadedEventArgs() { Filename = file, Story = story, Success = true });
            }

        }

        public string CandidateFileName(Story story)
        {
            var filename = (story.Message ?? story.StoryName).RemoveIllegalPathCharacters();
            // Caps the name at 50 characters before adding .txt, e.g. a 120-character message
            // yields a 54-character file name.
            return filename.Substring(0, Math.Min(filename.Length, 50)) + ".txt";
        }

        public void PostProcess(string storyDirectory, Story story)
        {
        }
    }
}
