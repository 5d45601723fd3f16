/*
 * A small HTTP server for tests that serves the files of its own temporary folder on a free
 * loopback port. The constructor chooses the port and starts listening. It then runs Serve on a
 * pool task that answers each request in turn. File writes content into the folder and returns the
 * same server, so calls can be chained. WaitFor polls the disk for files that downloads write in
 * the background.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace FeedBack.Tests
{
    /// <summary>
    /// Serves the files of a folder on 127.0.0.1; a missing file answers 404.
    /// </summary>
    class WebServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Each instance gets a fresh folder, so tests do not read each other's files.
        /// </summary>
        public readonly string Folder = Directory.CreateTempSubdirectory("feedback-web-").FullName;
        public readonly string Url;

        public WebServer()
        {
            // Port 0 lets the system choose a free port, and the probe is stopped so HttpListener
            // can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)probe.LocalEndpoint).Port);
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Serve);
        }

        public WebServer File(string name, string content)
        {
            System.IO.File.WriteAllText(Path.Combine(Folder, name), content);
            return this;
        }

        async Task Serve()
        {
            // Dispose closes the listener, which ends this loop: either IsListening turns false or
            // the pending wait fails.
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                // Maps the URL path to a file in Folder; for example, /page.html becomes
                // Folder/page.html.
                var file = Path.Combine(Folder, context.Request.Url.AbsolutePath.TrimStart('/'));
                if (System.IO.File.Exists(file))
                {
                    var data = System.IO.File.ReadAllBytes(file);
                    await context.Response.OutputStream.WriteAsync(data);
                }
                else
                    context.Response.StatusCode = 404;
                // Closing sends the file bytes, or an empty 404 when the file is absent.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        /// <summary>
        /// Downloads end on pool threads: waits for the file, up to 30 seconds.
        /// </summary>
        public static bool WaitFor(string file)
        {
            // 300 checks spaced 100 ms apart give the 30 second limit, and the loop stops early
            // once the file appears.
            for (int i = 0; i < 300 && !System.IO.File.Exists(file); i++)
                System.Threading.Thread.Sleep(100);
            return System.IO.File.Exists(file);
        }
    }
}
