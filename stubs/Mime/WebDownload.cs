// Stand-in for WebDownload of the Mime page archiver, which can't be had here: a WebClient.
using System.Net;

namespace Mime
{
    public class WebDownload : WebClient
    {
    }
}
