/*
 * Turns files into a stream of JSON entries: each file is deserialized whole and the objects in
 * its "data" array are yielded. When that fails, the raw text is scanned for objects that open
 * with an "id" field followed by "created_time", and each one is cut out and deserialized on its
 * own. RecoverStory does the scanning; each call appends at most one piece to a shared list and
 * returns where the next call should search. Work happens lazily as the caller enumerates, and
 * deserializer exceptions go to debug output.
 */
using System;
using System.Diagnostics;
using Facebook;
using System.Security.Cryptography;
using System.Dynamic;
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace FeedBack
{
    public class FileStoryParser : IStoryParser
    {
        IEnumerable<string> files;
        /// <summary>
        /// Called with the text and a null type; a result that isn't a JsonObject counts as a
        /// failure.
        /// </summary>
        Func<string, Type, object> deserializer;
        public FileStoryParser(IEnumerable<string> files, Func<string, Type, object> deserializer)
        {
            this.files = files;
            this.deserializer = deserializer;
        }

        public IEnumerable<JsonObject> GetStories()
        {
            foreach (string file in files)
            {
                JsonObject target = null;
                try
                {
                    // A throw or a non-JsonObject result both leave target null, which sends the
                    // whole file to recovery.
                    target = deserializer(File.ReadAllText(file), null) as JsonObject;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
                if (target != null)
                {
                    foreach (JsonObject entry in target["data"] as JsonArray)
                        yield return entry;
                }
                else
                {
                    // Recovery scans the raw text from the start and collects every piece before
                    // any is deserialized.
                    string text = File.ReadAllText(file);
                    int offset = 0;
                    var list = new List<string>();
                    // RecoverStory returns -1 when no further post can be found, so the loop ends
                    // only through that value.
                    while (true)
                    {
                        if (offset < 0)
                            break;
                        offset = RecoverStory(text, offset, list);
                    }
                    foreach (string str in list)
                    {
                        JsonObject entry = null;
                        try
                        {
                            // A piece that throws is skipped, so one damaged entry doesn't stop
                            // the rest of the file.
                            entry = deserializer(str, null) as JsonObject;
                        }
                        catch (Exception ex)
                        {
                            Debug.WriteLine(ex.Message);
                            continue;
                        }
                        yield return entry;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the next search index: just past an extracted object, s.Length after recovering
        /// a cut-off tail, created_time_idx + 1 to skip a match, or -1 to stop. A returned s.Length
        /// also stops the caller, because IndexOf from the end of the string finds nothing.
        /// </summary>
        static int RecoverStory(string s, int offset, List<string> stories)
        {
            int id_idx;
            int created_time_idx;
            int lbrace_count;
            bool escape, in_string;
            int i;
            int last_comma_idx;
            string story;

            id_idx = s.IndexOf("{\"id\":\"", offset);
            if (id_idx < 0)
                return -1;

            created_time_idx = s.IndexOf(",\"created_time\":\"", id_idx);
            if (created_time_idx < 0)
                return -1;

            // Depth is counted from offset, not from id_idx, so it is relative to where this
            // search began. Example: text starting {"id":"1","created_time":" with offset 0 sees
            // one '{' before any quote, giving depth 1.
            lbrace_count = 0;
            escape = false;
            in_string = false;
            for (i = offset; i < created_time_idx; ++i)
            {
                if (s[i] == '{')
                {
                    if (!in_string)
                        ++lbrace_count;
                }
                else if (s[i] == '}')
                {
                    if (!in_string)
                        --lbrace_count;
                }
                else if (s[i] == '\\')
                {
                    if (!escape)
                    {
                        // continue skips the reset at the bottom, so the flag still applies to the
                        // next character.
                        escape = true;
                        continue;
                    }
                }
                else if (s[i] == '"')
                {
                    if (!in_string)
                        in_string = true;
                    else if (!escape)
                        in_string = true;
                }
                if (escape)
                    escape = false;
            }
            
            if (lbrace_count == 1)
            {
                escape = false;
                in_string = false;
                last_comma_idx = 0;
                story = "";
                for (i = created_time_idx + 1; i < s.Length; ++i)
                {
                    if (s[i] == '{')
                    {
                        if (!in_string)
                            ++lbrace_count;
                    }
                    else if (s[i] == '}')
                    {
                        if (!in_string)
                            --lbrace_count;
                    }
                    else if (s[i] == ',')
                    {
                        if (!in_string)
                            last_comma_idx = i;
                    }
                    else if (s[i] == '\\')
                    {
                        if (in_string && !escape)
                        {
                            escape = true;
                            continue;
                        }
                    }
                    else if (s[i] == '"')
                    {
                        if (!in_string)
                            in_string = true;
                        else if (!escape)
                            in_string = false;
                    }
                    // Depth hits zero on the brace that closes the id object; the piece runs from
                    // its '{' to that brace inclusive.
                    if (lbrace_count == 0)
                    {
                        story = s.Substring(id_idx, i - id_idx + 1);
                        stories.Add(story);
                        return i + 1;
                    }
                    if (escape)
                        escape = false;
                }
                // With two braces still open, fill is "}}", so a cut-off post becomes a closed
                // object made of every field before its last comma. Without a comma after
                // created_time there is nothing to recover.
                if (last_comma_idx == 0)
                    return -1;
                // Depth never reached zero in the loop, so it is at least 1 here: one '}' for each
                // object still open.
                char[] fill = new char[lbrace_count];
                for (i = 0; i < fill.Length; ++i)
                    fill[i] = '}';
                story = s.Substring(id_idx, last_comma_idx - id_idx) + new string(fill);
                stories.Add(story);
                return s.Length;
            }
            else if (lbrace_count < 0)
            {
                // Depth below zero means more '}' than '{' were counted since offset; the next
                // search starts just past this match's created_time.
                return created_time_idx + 1;
            }
            // A depth of 0 or above 1 ends recovery for the rest of the file.
            return -1;
        }
    }
}
