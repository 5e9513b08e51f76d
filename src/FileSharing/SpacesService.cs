/*
 * Uploads files to and downloads them from an HTTP file-sharing host using presigned POST forms.
 * An upload first posts the file's name, size and session id to the presigned endpoint. It then
 * builds a multipart form from the returned fields, adds the file stream, posts the form to the
 * host and returns the key. During the post, a background task can poll the stream position and
 * feed an optional progress callback. Downloads stream an object from the host into a local file
 * in fixed-size chunks, reporting progress periodically. Every request goes through one static
 * HttpClient.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace TeldeDor.FileSharing
{

    /// <summary>
    /// Deserialized from the presigned endpoint's reply. GetFormdata turns each entry of fields
    /// into a plain string part of a new multipart form.
    /// </summary>
    internal class PresignedPayload
    {
        public string Url { get; set; }
        public Dictionary<string, string> fields { get; set; }

        public MultipartFormDataContent GetFormdata()
        {
            var content = new MultipartFormDataContent();
            foreach (var field in fields)
            {
                content.Add(new StringContent(field.Value), field.Key);
            }
            return content;
        }
    }

    public class SpacesService
    {

        private static readonly ILog log = LogManager.GetLogger("SpacesService");
        /// <summary>
        /// Shared by every instance and call, so connections are reused across uploads and
        /// downloads.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();
        /// <summary>
        /// Milliseconds between position polls in TrackProgress.
        /// </summary>
        private const int UPLOAD_PROGRESS_INTERVAL = 100;
        /// <summary>
        /// Bytes requested per read while downloading.
        /// </summary>
        private const int DOWNLOAD_BUFFER_SIZE = 8192;

        private readonly Uri presignedEndpoint;
        private readonly Uri filesharingHost;

        public SpacesService(Uri filesharingHost, Uri presignedEndpoint)
        {
            this.filesharingHost = filesharingHost;
            this.presignedEndpoint = presignedEndpoint;
        }

        public async Task<string> UploadFile(FileInfo file, string sessionId, Action<UploadProgressEventArgs> OnFileUploadProgress)
        {
            // The key is the session id, a slash and the file name, for example "abc/report.pdf".
            // It is also the file part's filename in the form and the value returned on success.
            string key = sessionId + "/" + file.Name;
            PresignedPayload presigned = await GetPresignedPayloadAsync(file, sessionId);

            // ReadWrite sharing lets the file be read even while another process has it open for
            // writing.
            using (Stream fileStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                MultipartFormDataContent formdata = presigned.GetFormdata();
                // The acl field is added after the presigned fields, and the file part goes last,
                // after all other form fields, as presigned POST uploads expect.
                formdata.Add(new StringContent("public-read"), "acl");
                formdata.Add(new StreamContent(fileStream), "file", key);

                bool keepTracking = true;
                Task tracker = Task.CompletedTask;
                if (OnFileUploadProgress != null)
                {
                    log.Info($"onFileUploadProgress was specified -> tracking upload progress");
                    // The lambda captures keepTracking, and the ref parameter points at that
                    // captured variable, so setting it to false after the post ends the polling
                    // loop.
                    tracker = new Task(() => TrackProgress(key, fileStream, OnFileUploadProgress, ref keepTracking));
                    tracker.Start();
                }
                // Sending the form reads fileStream and advances the Position that the tracker
                // samples.
                HttpResponseMessage resp = await httpClient.PostAsync(filesharingHost, formdata);
                keepTracking = false;
                // The tracker reads fileStream, so it must end before the using block disposes the
                // stream. WhenAny waits without rethrowing an exception from the callback.
                await Task.WhenAny(tracker);

                if (resp.IsSuccessStatusCode)
                {
                    log.Info($"{sessionId}: Successfully uploaded file '{file.Name}' to '{filesharingHost}' with key '{key}'");
                    return key;
                }
                else
                {
                    // A failed upload logs the response body and then throws it as the exception
                    // message.
                    string content = await resp.Content.ReadAsStringAsync();
                    log.Warn(content);
                    throw new InvalidOperationException(content);
                }
            }
        }

        /// <summary>
        /// Runs on its own task and reports only when the rounded percentage changes. For example,
        /// position 512 of 2048 gives 25.
        /// </summary>
        private void TrackProgress(string fileKey, Stream stream, Action<UploadProgressEventArgs> OnUploadProgress, ref bool keepTracking)
        {
            int lastProgress = -1;
            while (keepTracking)
            {
                int progress = (int)Math.Round(100 * ((double)stream.Position / stream.Length));
                if (progress != lastProgress)
                {
                    OnUploadProgress.Invoke(new UploadProgressEventArgs(fileKey, stream.Length, progress));
                }
                lastProgress = progress;
                Thread.Sleep(UPLOAD_PROGRESS_INTERVAL);
            }
        }

        private async Task<PresignedPayload> GetPresignedPayloadAsync(FileInfo file, string sessionId)
        {
            log.Debug($"{sessionId}: Trying to create presigned payload for {file.Name} with {file.Length} on endpoint {presignedEndpoint}");
            // The request body is JSON with the members fileName, fileSize and sessionId.
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(presignedEndpoint, new { fileName = file.Name, fileSize = file.Length, sessionId = sessionId });
            if (response.IsSuccessStatusCode)
            {
                // A success reply whose body is JSON null yields a null payload, which becomes an
                // exception below.
                PresignedPayload payload = await response.Content.ReadFromJsonAsync<PresignedPayload>();
                if (payload != null)
                {
                    log.Info(sessionId + ": Successfully retrieved presigned payload");
                    return payload;
                }
                else
                {
                    throw new InvalidOperationException("Could not get presigned POST payload");
                }
            }
            else
            {
                // A non-success reply throws, using the message taken from its error body.
                string message = await GetErrorMessageFromResponse(response);
                throw new InvalidOperationException(message);
            }

        }

        /// <summary>
        /// Takes the "message" property of a JSON error body; any other body is returned as it is.
        /// </summary>
        private static async Task<string> GetErrorMessageFromResponse(HttpResponseMessage response)
        {
            string content = await response.Content.ReadAsStringAsync();
            try
            {
                var json = JsonDocument.Parse(content);
                if (json.RootElement.TryGetProperty("message", out JsonElement message))
                {
                    return message.GetString();
                }
            }
            catch (JsonException)
            {
            }
            // Reached when the body is not valid JSON or has no message property.
            return content;
        }

        /// <summary>
        /// Resolves the key against the host URI using standard relative resolution: unless the
        /// host ends with a slash, the key replaces the host's last path segment.
        /// ResponseHeadersRead lets the body stream instead of being buffered, and fileInfo.Create
        /// replaces any existing file.
        /// </summary>
        public async Task DownloadFile(string s3FileKey, FileInfo fileInfo, Action<UploadProgressEventArgs> OnFileDownloadProgress)
        {
            Uri fileUri = new Uri(filesharingHost, s3FileKey);
            using (var response = await httpClient.GetAsync(fileUri, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();
                // The response must carry Content-Length, because .Value throws when the header is
                // absent.
                long length = response.Content.Headers.ContentLength.Value;
                using (Stream contentStream = await response.Content.ReadAsStreamAsync())
                {
                    using (Stream fileStream = fileInfo.Create())
                    {
                        long totalRead = 0L;
                        long totalReads = 0L;
                        byte[] buffer = new byte[DOWNLOAD_BUFFER_SIZE];
                        bool isMoreToRead = true;

                        do
                        {
                            int read = await contentStream.ReadAsync(buffer, 0, buffer.Length);
                            if (read == 0)
                            {
                                isMoreToRead = false;
                            }
                            else
                            {
                                await fileStream.WriteAsync(buffer, 0, read);

                                totalRead += read;
                                totalReads += 1;

                                // Progress is reported on every 20th chunk. If each read fills the
                                // buffer, 20 reads give 163,840 bytes, which is 10 percent of a
                                // 1,638,400-byte body.
                                if (totalReads % 20 == 0)
                                {
                                    if (OnFileDownloadProgress != null)
                                    {
                                        OnFileDownloadProgress.Invoke(new UploadProgressEventArgs(s3FileKey, totalRead, (int)Math.Round(100 * ((double)totalRead / length))));
                                    }
                                }
                            }
                        } while (isMoreToRead);
                    }
                }
            }
        }
    }
}
