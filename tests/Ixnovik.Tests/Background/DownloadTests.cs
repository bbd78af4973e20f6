/*
 * Tests that a download cut off partway leaves the received bytes on disk and later resumes from
 * them. A loopback TcpListener serves two connections in order. The first gets a 200 head
 * announcing the full length but only the first 100000 bytes. The second gets a 206 head with the
 * rest. The test starts the download and expects it to throw, checks the partial file, resumes,
 * then awaits the server task to inspect both raw request texts.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Cyroto.MvxPlugins.IO.Core;
using Cyroto.MvxPlugins.Net.Core;
using Ixnovik.Core.Background;
using Ixnovik.Tests.DataModel;
using Ixnovik.Tests.Plugins;
using Xunit;

namespace Ixnovik.Tests.Background
{
    /// <summary>
    /// Ixnovik.Core.Background's Download on the app's Net and IO plugins, against a loopback server whose first answer
    /// breaks off midway.
    /// </summary>
    [Collection("Database")]
    public class DownloadTests
    {
        /// <summary>Answers one request with the given head and body bytes, then closes cleanly.</summary>
        static string Answer(TcpListener listener, string head, byte[] body, int from, int count)
        {
            // Blocks until a client connects. Each call serves exactly one connection, so the two
            // calls in the server task take the first and second requests in order.
            using (var connection = listener.AcceptTcpClient())
            {
                var stream = connection.GetStream();
                var request = new StringBuilder();
                // Reads byte by byte until the blank line that ends the request head, so the
                // returned text holds the request line and headers only.
                while (!request.ToString().EndsWith("\r\n\r\n"))
                    request.Append((char)stream.ReadByte());
                var headBytes = Encoding.ASCII.GetBytes(head + "\r\nConnection: close\r\n\r\n");
                stream.Write(headBytes, 0, headBytes.Length);
                // In the first answer, count is smaller than the announced Content-Length, so the
                // client sees the stream end early.
                stream.Write(body, from, count);
                // Shutting down the send side ends the stream for the client right after the body
                // bytes.
                connection.Client.Shutdown(SocketShutdown.Send);
                return request.ToString();
            }
        }

        [Fact]
        public async Task A_cut_download_resumes_with_a_range_from_the_bytes_on_disk_and_completes()
        {
            PluginTests.Load<Cyroto.MvxPlugins.Net.PluginLoader, IHttpWebRequest>();
            PluginTests.Load<Cyroto.MvxPlugins.IO.PluginLoader, IFile>();
            // 300000 bytes in a repeating pattern, so a resumed file with misplaced or repeated
            // bytes would not equal it.
            var body = Enumerable.Range(0, 300000).Select(i => (byte)(i * 7)).ToArray();
            const int cut = 100000;
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var server = Task.Run(() => new[] {
                Answer(listener, $"HTTP/1.1 200 OK\r\nContent-Length: {body.Length}", body, 0, cut),
                Answer(listener, $"HTTP/1.1 206 Partial Content\r\nContent-Length: {body.Length - cut}", body, cut, body.Length - cut) });
            var path = Path.Combine(Database.Folder, "sync.bundle.gz");
            try
            {
                var download = new Download($"http://localhost:{port}/mobile/download/bundle/?username=ana&api_key=k", path);
                // The stream stops at 100000 of 300000 bytes, so Start must throw. FileSize must
                // still come from the announced length, and the 100000 received bytes must stay on
                // disk.
                Assert.ThrowsAny<Exception>(() => download.Start());
                Assert.Equal((false, body.Length, cut), (download.Completed, download.FileSize, new FileInfo(path).Length));

                download.Resume();
                var requests = await server;
                Assert.DoesNotContain("Range:", requests[0]);
                // Resume must ask for an open-ended range from byte 100000, matching the 200000
                // bytes of the 206 answer.
                Assert.Contains($"Range: bytes={cut}-\r\n", requests[1]);
                Assert.True(download.Completed);
                Assert.Equal(body, File.ReadAllBytes(path));
            }
            finally
            {
                // Stopping in finally frees the port even when an assert fails.
                listener.Stop();
            }
        }
    }
}
