/*
 * Downloads a feed page by page through FacebookClient on a thread-pool worker and hands each
 * page's "data" array to the enumerating thread through a concurrent queue. Download saves every
 * page's JSON to a timestamped backup folder and follows paging.next until there is no next link,
 * an entry older than threshold appears, or a request fails, then sets done. GetStories starts the
 * worker on first use, yields queued entries, stops at the first old one, and polls once a second
 * while the queue is empty. CompleteStatus records the reason when the threshold or an error ends
 * a run.
 */
using Facebook;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace FeedBack
{
    public class NetworkStoryParser : IStoryParser
    {
        string initPath;
        FacebookClient fb;

        DateTime threshold;

        public string CompleteStatus
        {
            get;
            private set;
        }

        /// <summary>
        /// Numbers the saved page files, three digits wide, and grows by one for each page saved.
        /// </summary>
        int pageNumber;

        /// <summary>
        /// Written by both threads and read in the consumer's loop, hence volatile.
        /// </summary>
        volatile bool done = false;

        bool started = false;

        ConcurrentQueue<JsonArray> queue = new ConcurrentQueue<JsonArray>();

        public NetworkStoryParser(FacebookClient fb, string initPath, DateTime threshold, int pageNumber)
        {
            this.initPath = initPath;
            this.fb = fb;
            this.threshold = threshold;
            this.pageNumber = pageNumber;
        }

        void Download()
        {
            JsonObject target = fb.Get(initPath) as JsonObject;
            JsonArray entries = target["data"] as JsonArray;
            
            // Example: with pageNumber 0, "me/feed?limit=25" becomes initPath "me/feed", basePath
            // "me", and first file "me_feed.000.json".
            int qdelim = initPath.IndexOf("?");
            if (qdelim >= 0)
            {
                initPath = initPath.Substring(0, qdelim);
            }
            int slash_idx = initPath.IndexOf("/");
            string basePath = initPath.Substring(0, slash_idx);
            
            string savePath = Path.Combine(Configuration.BackupFolder, "json", DateTime.Now.ToString("yyyyMMddHHmmss"));
            savePath.EnsureDirectory();
            File.WriteAllText(Path.Combine(savePath, string.Format("{1}.{0:000}.json", pageNumber++, initPath.Replace("/", "_").RemoveIllegalPathCharacters())), target.ToString());
            for (; ; )
            {
                    // The page is queued before the threshold check, so its newer entries still
                    // reach GetStories, which stops at the old entry itself.
                    queue.Enqueue(entries);

                    foreach (JsonObject x in entries)
                    {
                        if (DateTime.Parse(x["updated_time"] as string) < threshold)
                        {
                            CompleteStatus = "All feed entries downloaded";
                            done = true;
                            return;
                        }
                    }

                // Get returns null for a missing paging object, so that case also ends the
                // download, just as a missing next link does.
                if (target.Get("paging").Get<object>("next") == null)
                {
                    done = true;
                    break;
                }
                    var pagenav = target["paging"] as JsonObject;

                    var nexturi = new Uri(pagenav["next"].ToString());
                    // Only the next link's path and query are used, re-rooted at basePath; its
                    // host is dropped.
                    var next = nexturi.PathAndQuery;
                    next = basePath + next.Substring(next.IndexOf("/", 10));
                    // Makes up to ten tries. Each API error but the tenth waits 60 seconds before
                    // the next try; the tenth, like any other error, ends the download.
                    for (int k = 0; k < 10; k++)
                    {
                        try
                        {
                            target = fb.Get(next) as JsonObject;
                        }
                        catch (FacebookApiException ex)
                        {
                            if (k == 9)
                            {
                                CompleteStatus = ex.Message;
                                done = true;
                                return;
                            }
                            for (int j = 0; j < 60; ++j)
                            {
                                Thread.Sleep(1000);
                                Debug.WriteLine(string.Format("{0} seconds elapsed", j));
                            }
                            continue;
                        }
                        catch (Exception ex)
                        {
                            CompleteStatus = ex.Message;
                            done = true;
                            return;
                        }
                        break;
                    }
                    // Saved before the next pass queues its entries, so the backup holds every
                    // page fetched.
                    File.WriteAllText(Path.Combine(savePath, string.Format("{1}.{0:000}.json", pageNumber++, initPath.Replace("/", "_").RemoveIllegalPathCharacters())), target.ToString());
                    entries = target["data"] as JsonArray;
            }
        }

        public void Start()
        {
            if (!started)
            {
                ThreadPool.QueueUserWorkItem(x => Download());
                started = true;
            }
        }

        public IEnumerable<JsonObject> GetStories()
        {
            // Later calls find started set and don't launch a second download.
            Start();
            // Runs while the worker may still add pages or pages remain queued.
            while (!done || queue.Any())
            {
                if (queue.Any())
                {
                    queue.TryDequeue(out JsonArray entries);
                    foreach (JsonObject x in entries)
                    {
                        if (DateTime.Parse(x["updated_time"] as string) < threshold)
                        {
                            CompleteStatus = "All feed entries processed";
                            done = true;
                            // break ends only this page; pages already queued are still yielded
                            // before the loop sees an empty queue and exits.
                            break;
                        }
                        yield return x;
                    }
                }
                else
                    Thread.Sleep(1000);
            }
        }
    }
}
