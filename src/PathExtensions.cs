/*
 * Path string helpers: one deletes every character the platform rejects in file names or paths,
 * and the other creates a directory only if it is missing.
 */
using System.IO;
using System.Text.RegularExpressions;

namespace FeedBack
{
    public static class PathExtensions
    {
        public static string RemoveIllegalPathCharacters(this string path)
        {
            var regexSearch = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            // Escaping keeps those characters literal inside the regex class.
            var r = new Regex(string.Format("[{0}]", Regex.Escape(regexSearch)));
            return r.Replace(path, "");
        }
        public static void EnsureDirectory(this string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
    }
}
