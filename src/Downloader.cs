/*
 * Contracts for downloaders, which report each result through Completed after Download, and for
 * parsers that yield raw story JSON objects.
 */
using System;
using System.Collections.Generic;

using Facebook;

namespace FeedBack
{
    public interface IDownloader
    {
        event EventHandler<StoryDownloadedEventArgs> Completed;

        void Download(Story story);

        string CandidateFileName(Story story);

        void PostProcess(string storyDirectory, Story story);
    }

    public interface IStoryParser
    {
        IEnumerable<JsonObject> GetStories();
    }
}
