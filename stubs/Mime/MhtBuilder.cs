// Stand-in for the Mime page archiver, which can't be had here: MhtBuilder saves a page and the
// images that its src attributes name as one MHTML file (multipart/related, RFC 2557).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Mime
{
    /// <summary>
    /// Fetches the page, then every distinct src target resolved against the page address, and
    /// writes them all base64-encoded as parts of one multipart/related text file; a target that
    /// fails with a WebException is left out.
    /// </summary>
    public class MhtBuilder
    {
        public void Save(Uri url, string path)
        {
            using (var web = new WebClient())
            {
                var page = web.DownloadData(url);
                var boundary = "----=_NextPart_" + Guid.NewGuid().ToString("N");
                var mht = new StringBuilder("MIME-Version: 1.0\r\nContent-Type: multipart/related; type=\"text/html\"; boundary=\"" + boundary + "\"\r\n\r\n");
                AppendPart(mht, boundary, "text/html", url, page);

                var sources = Regex.Matches(Encoding.UTF8.GetString(page), "src\\s*=\\s*[\"']([^\"']+)[\"']", RegexOptions.IgnoreCase)
                    .Select(m => new Uri(url, WebUtility.HtmlDecode(m.Groups[1].Value))).Distinct();
                foreach (var source in sources)
                {
                    try
                    {
                        var data = web.DownloadData(source);
                        AppendPart(mht, boundary, web.ResponseHeaders?["Content-Type"] ?? "application/octet-stream", source, data);
                    }
                    catch (WebException)
                    {
                        // A missing image leaves the page without it.
                    }
                }
                mht.Append("--").Append(boundary).Append("--\r\n");
                File.WriteAllText(path, mht.ToString());
            }
        }

        static void AppendPart(StringBuilder mht, string boundary, string type, Uri location, byte[] data)
        {
            mht.Append("--").Append(boundary)
                .Append("\r\nContent-Type: ").Append(type)
                .Append("\r\nContent-Transfer-Encoding: base64\r\nContent-Location: ").Append(location.AbsoluteUri)
                .Append("\r\n\r\n").Append(Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks)).Append("\r\n\r\n");
        }
    }
}
