/*
 * Runs SpacesService against a local Python stub of the storage and presign endpoints. SpacesStub
 * is an xUnit class fixture: it is built once for SpacesServiceTests, starts the stub and waits
 * until it answers, and kills it after the last test. Every test shares its SpacesService but gets
 * its own temporary folder. The tests cover a full upload and download round trip, the presign
 * endpoint's error for an empty session id, and the download of a key that was never uploaded.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using TeldeDor.FileSharing;
using Xunit;

namespace TeldeDor.Tests
{
    /// <summary>
    /// Runs stubs/spaces.py on two free ports for the tests of this class and stops it afterwards.
    /// </summary>
    public sealed class SpacesStub : IDisposable
    {
        /// <summary>
        /// The stub process, killed together with its children in Dispose.
        /// </summary>
        private readonly Process process;
        public SpacesService Service { get; }

        public SpacesStub()
        {
            // Climbs from the test output folder to the first ancestor holding stubs/spaces.py. If
            // none has it, GetDirectoryName reaches null and Path.Combine throws.
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "spaces.py"))) root = Path.GetDirectoryName(root);
            int s3Port = FreePort(), presignPort = FreePort();
            // The script takes the storage port first, then the presign port.
            process = Process.Start("python3", new[] { Path.Combine(root, "stubs", "spaces.py"), s3Port.ToString(), presignPort.ToString() });

            Uri presignUrl = new Uri($"http://127.0.0.1:{presignPort}/");
            // Uploads go under the /files/ path of the storage port.
            Service = new SpacesService(new Uri($"http://127.0.0.1:{s3Port}/files/"), presignUrl);

            // The stub creates its bucket before it serves the presign endpoint, so any answer there means both are up.
            using HttpClient client = new HttpClient();
            // Retries every 200 ms. The filter stops catching once the process has exited or 60
            // seconds have passed, so the constructor then throws and the tests fail.
            Stopwatch waited = Stopwatch.StartNew();
            while (true)
            {
                // GetAsync does not throw on an error status, so any HTTP answer ends the wait.
                // Wait wraps connection failures in AggregateException.
                try { client.GetAsync(presignUrl).Wait(); return; }
                catch (AggregateException) when (!process.HasExited && waited.Elapsed < TimeSpan.FromSeconds(60)) { Thread.Sleep(200); }
            }
        }

        /// <summary>
        /// Binding port 0 makes the system pick a free port, which is read back and released at
        /// once.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Kill(true) ends the whole process tree, not just python3.
            process.Kill(true);
            process.Dispose();
        }
    }

    public class SpacesServiceTests : IClassFixture<SpacesStub>, IDisposable
    {
        private readonly SpacesService service;
        private readonly DirectoryInfo folder = Directory.CreateTempSubdirectory("teldedor-");

        /// <summary>
        /// xUnit passes in the single shared fixture.
        /// </summary>
        public SpacesServiceTests(SpacesStub stub)
        {
            service = stub.Service;
        }

        public void Dispose()
        {
            folder.Delete(true);
        }

        [Fact]
        public async Task UploadedFileDownloadsWithTheSameBytesAndProgress()
        {
            // 5 MiB of bytes from a fixed seed, so every run uploads the same data.
            byte[] data = new byte[5 * 1024 * 1024];
            new Random(1).NextBytes(data);
            FileInfo file = new FileInfo(Path.Combine(folder.FullName, "data.bin"));
            File.WriteAllBytes(file.FullName, data);
            // A ConcurrentQueue's Enqueue serves as the progress callback, so progress reports
            // arriving on any thread are kept.
            ConcurrentQueue<UploadProgressEventArgs> uploadProgress = new ConcurrentQueue<UploadProgressEventArgs>();

            string key = await service.UploadFile(file, "session1", uploadProgress.Enqueue);

            // The key is the session id, a slash, and the file name.
            Assert.Equal("session1/data.bin", key);
            Assert.NotEmpty(uploadProgress);
            // Every upload report carries the file's total length.
            Assert.All(uploadProgress, e => Assert.Equal(data.Length, e.Length));

            FileInfo copy = new FileInfo(Path.Combine(folder.FullName, "copy.bin"));
            ConcurrentQueue<UploadProgressEventArgs> downloadProgress = new ConcurrentQueue<UploadProgressEventArgs>();
            await service.DownloadFile(key, copy, downloadProgress.Enqueue);

            Assert.Equal(data, File.ReadAllBytes(copy.FullName));
            Assert.NotEmpty(downloadProgress);
            // Download progress is a percentage between 0 and 100.
            Assert.All(downloadProgress, e => Assert.InRange(e.Progress, 0, 100));
        }

        [Fact]
        public async Task UploadWithoutSessionIdThrowsThePresignEndpointsMessage()
        {
            FileInfo file = new FileInfo(Path.Combine(folder.FullName, "a.txt"));
            File.WriteAllText(file.FullName, "a");

            // An empty session id with no progress callback must surface the presign endpoint's
            // own error text as InvalidOperationException.
            InvalidOperationException ex = await Assert.ThrowsAsync<InvalidOperationException>(() => service.UploadFile(file, "", null));

            Assert.Equal("fileName and sessionId are required", ex.Message);
        }

        [Fact]
        public async Task DownloadOfAKeyNeverUploadedThrows()
        {
            FileInfo target = new FileInfo(Path.Combine(folder.FullName, "missing.bin"));

            // A key that was never uploaded must fail with HttpRequestException.
            await Assert.ThrowsAsync<HttpRequestException>(() => service.DownloadFile("session1/missing.bin", target, null));
        }
    }
}
