/*
 * Tests HttpClientSync against an HttpListener on the loopback address that the class starts
 * itself. Each test gets its own instance, so it gets its own listener, port and request counter.
 * Serve answers every path with Body, except /missing, which gets a 404 with no body. The tests
 * check the returned text and stream, the reported length, the file written and how many requests
 * were made. They also check that a 404 throws without touching an existing file and that the
 * header check tells 200 from 404.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Launcher.HelpClasses;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// HttpClientSync against a server on this machine: any path answers Body, /missing answers 404.
    /// The server counts the requests it receives.
    /// </summary>
    public class HttpClientSyncTests : IDisposable
    {
        private const string Body = "set realmlist logon.game-server.example";

        private readonly HttpListener listener = new HttpListener();
        private readonly string baseUrl;
        private int requests;

        public HttpClientSyncTests()
        {
            // Binding port 0 lets the system choose a free port; the probe is then stopped so the
            // HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            baseUrl = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            // Serve keeps answering in the background until Dispose closes the listener.
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Once Dispose closes the listener, GetContextAsync throws; returning ends the
                    // loop quietly instead of faulting the task.
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                // Serve runs on a pool thread while the test reads the count, so the increment is
                // atomic.
                Interlocked.Increment(ref requests);

                if (context.Request.Url.AbsolutePath == "/missing")
                {
                    context.Response.StatusCode = 404;
                }
                else
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(Body);
                    // The length is set so that the client can report it;
                    // GetString_ReturnsBodyAndSetsContentLength expects the UTF-8 byte count.
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        [Fact]
        public void GetString_ReturnsBodyAndSetsContentLength()
        {
            HttpClientSync client = new HttpClientSync(baseUrl + "v4/realmlist.txt");

            Assert.Equal(Body, client.GetString());
            Assert.Equal(Encoding.UTF8.GetByteCount(Body), client.ContentLength);
        }

        [Fact]
        public void GetStream_ReadsBody()
        {
            using (StreamReader reader = new StreamReader(new HttpClientSync(baseUrl + "downloads/Client.zip").GetStream()))
            {
                Assert.Equal(Body, reader.ReadToEnd());
            }
        }

        [Fact]
        public void DownloadToFile_WritesBodyWithOneRequest()
        {
            string path = Path.GetTempFileName();
            try
            {
                new HttpClientSync(baseUrl + "v4/patches.xml").DownloadToFile(path);

                Assert.Equal(Body, File.ReadAllText(path));
                // Exactly one request shows that DownloadToFile fetched the file without any
                // separate request first.
                Assert.Equal(1, requests);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void DownloadToFile_On404_ThrowsUnwrappedAndLeavesFile()
        {
            string path = Path.GetTempFileName();
            try
            {
                // This earlier content must still be there after the failed download.
                File.WriteAllText(path, "old patches");

                Assert.Throws<HttpRequestException>(() => new HttpClientSync(baseUrl + "missing").DownloadToFile(path));
                Assert.Equal("old patches", File.ReadAllText(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void IsHeadersOK_TrueOn200_FalseOn404()
        {
            Assert.True(new HttpClientSync(baseUrl + "v4/conntest.txt").IsHeadersOK());
            Assert.False(new HttpClientSync(baseUrl + "missing").IsHeadersOK());
        }
    }
}
