/*
 * Downloads a file over HTTP into a local path and resumes from bytes already on disk.
 * StartDownload first sends a GET, reading only the headers, to learn the Content-Length, and
 * retries after a delay when that fails. It then sends a ranged GET from the resume offset, and
 * DownloadFileFromHttpResponseMessage passes the body to ProcessContentStream, which writes it
 * into the file. The URL, path, offset and total size are kept in fields shared by these calls, so
 * a failed read can call StartDownload again with no arguments and continue. Progress goes out
 * through the ProgressChanged event.
 */
namespace Renrevel.ServiceUpdater.Helper
{
    using System;
    using System.IO;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading;
    using System.Threading.Tasks;
    using Entities;
    using Serilog;

    public class DownloadManager : IDisposable
    {
        private readonly HttpClient _httpClient;

        private readonly HttpConnectionModel _connectionModel;

        private CancellationTokenSource _cancellationToken;

        private Uri _downloadUrl;

        private string _destinationFilePath;

        /// <summary>
        /// Resume offset in the destination file, in bytes; reset to 0 when the server sends the
        /// whole body.
        /// </summary>
        private long _fileSize;

        /// <summary>
        /// Content-Length from the probe request, or null when the server sends none.
        /// </summary>
        private long? _totalFileSize;

        private bool _isExist;

        /// <summary>
        /// Failed probe attempts counted by the retry loop; set back to 0 after a probe succeeds.
        /// </summary>
        private int _connections;

        /// <summary>
        /// Occurs when [progress changed] handler.
        /// </summary>
        public event ProgressChangedHandler ProgressChanged;

        public DownloadManager(HttpConnectionModel connectionModel)
        {
            // With no model given, the defaults of HttpConnectionModel supply the timeout, delay,
            // retry count and buffer size.
            _connectionModel = connectionModel ?? new HttpConnectionModel();
            _httpClient = new HttpClient { Timeout = TimeSpan.FromMilliseconds(_connectionModel.ConnectionTimeout)};
        }

        public void SetDownloadUrl(Uri downloadUrl)
        {
            // A null argument keeps the previous URL, so StartDownload() with no arguments reuses
            // it on a retry.
            _downloadUrl = downloadUrl ?? _downloadUrl;
        }

        public void SetDestinationPath(string destinationFilePath)
        {
            if (!string.IsNullOrEmpty(destinationFilePath))
            {
                _destinationFilePath = destinationFilePath;
            }
        }

        public async Task<bool> StartDownload(Uri downloadUrl = null, string destinationFilePath = null)
        {
            SetDownloadUrl(downloadUrl);
            SetDestinationPath(destinationFilePath);
            bool isConnect = false;

            do
            {
                try
                {
                    // Only the headers are read, and the response is disposed when the try block
                    // ends.
                    using var headResponse = await _httpClient.GetAsync(_downloadUrl,
                        HttpCompletionOption.ResponseHeadersRead);
                    headResponse.EnsureSuccessStatusCode();
                    _totalFileSize = headResponse.Content.Headers.ContentLength;
                    isConnect = true;
                    _connections = 0;
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                    _connections++;
                    // The loop runs while _connections is at most RepeatCount. With RepeatCount 2,
                    // three failures raise it to 3 and stop, so there are RepeatCount + 1 attempts
                    // when the count starts at 0.
                    await Task.Delay(TimeSpan.FromMilliseconds(_connectionModel.ConnectionDelay));
                }

            } while (!isConnect && _connections <= _connectionModel.RepeatCount);
            
            if (!isConnect)
            {
                Log.Error("StartDownload failed");
                return isConnect;
            }

            _isExist = File.Exists(_destinationFilePath);
            _fileSize = GetFileSize();

            var request = new HttpRequestMessage { RequestUri = _downloadUrl };
            // Requests bytes from the resume offset to the end; a reply that is not partial
            // content resets the write offset in ProcessContentStream to 0.
            request.Headers.Range = new RangeHeaderValue(_fileSize, null);
            using var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
            return await DownloadFileFromHttpResponseMessage(response);
        }

        private async Task<bool> DownloadFileFromHttpResponseMessage(HttpResponseMessage response)
        {
            Log.Information($"[{response.StatusCode}]: {response.RequestMessage}");
            if (!response.IsSuccessStatusCode)
            {
                // A failed ranged request counts as success only if the local size already equals
                // the known total. A null total never matches.
                return _fileSize == _totalFileSize;
            }
            // A non-206 success reply carries the whole body, so writing starts again at offset 0.
            if (response.StatusCode != System.Net.HttpStatusCode.PartialContent)
            {
                _fileSize = 0;
            }
            await using var contentStream = await response.Content.ReadAsStreamAsync();
            return await ProcessContentStream(_totalFileSize, contentStream);
        }

        private async Task<bool> ProcessContentStream(long? totalDownloadSize, Stream contentStream)
        {
            // A new source on each call, cancelled ConnectionTimeout milliseconds from here. This
            // limits how long the reads can run, and its firing sends control to the catch below.
            _cancellationToken = new CancellationTokenSource();
            _cancellationToken.CancelAfter(_connectionModel.ConnectionTimeout);
            var buffer = new byte[_connectionModel.BufferSize];
            var totalBytesRead = _fileSize;
            var isMoreToRead = true;
            var readCount = 0L;
            var fileOpenMode = FileMode.OpenOrCreate;
            await using var fileStream = new FileStream(_destinationFilePath, fileOpenMode,
                FileAccess.Write, FileShare.None, _connectionModel.BufferSize, FileOptions.Asynchronous);
            // The new stream starts at position 0, so seeking from Current lands at _fileSize.
            // OpenOrCreate keeps the existing bytes before that point.
            fileStream.Seek(_fileSize, SeekOrigin.Current);

            do
            {
                var bytesRead = 0;
                try
                {
                    bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length, _cancellationToken.Token);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    // The file is flushed and closed before StartDownload reopens it, because
                    // FileShare.None would block a second open of the same path. The nested call
                    // probes again, works out the offset from the file length, and its result is
                    // returned here.
                    await fileStream.FlushAsync();
                    fileStream.Close();
                    fileStream.Dispose();
                    var statusDownload = await StartDownload();
                    return statusDownload;
                }
               
                // A zero-byte read marks the end of the body. The final progress report is sent,
                // and continue ends the loop through its condition.
                if (bytesRead == 0)
                {
                    isMoreToRead = false;
                    TriggerProgressChanged(totalDownloadSize, totalBytesRead);
                    continue;
                }

                await fileStream.WriteAsync(buffer, 0, bytesRead);
                totalBytesRead += bytesRead;
                readCount += 1;

                // Progress is reported every 100 buffers. With a BufferSize of 8192, that is every
                // 819,200 bytes.
                if (readCount % 100 == 0)
                {
                    TriggerProgressChanged(totalDownloadSize, totalBytesRead);
                }
            }
            while (isMoreToRead);
            return true;
        }

        /// <summary>
        /// The byte count includes the resume offset and the total is the full Content-Length, so
        /// the percentage covers the whole file. For example, 512 of 2048 gives 25.
        /// </summary>
        private void TriggerProgressChanged(long? totalDownloadSize, long totalBytesRead)
        {
            if (ProgressChanged == null)
            {
                return;
            }

            double? progressPercentage = null;
            if (totalDownloadSize.HasValue)
            {
                progressPercentage =
                    Math.Round((double)totalBytesRead / totalDownloadSize.Value * 100d, 2);
            }

            ProgressChanged(totalDownloadSize, totalBytesRead, progressPercentage);
        }
        
        /// <summary>
        /// A length that is not a multiple of BufferSize loses one buffer, so the tail is fetched
        /// again. With 4096, a length of 10000 gives 5904, 3000 gives 0, and 8192 stays as it is.
        /// </summary>
        private long GetFileSize()
        {
            long? fileSize = null;
            if (_isExist)
            {
                fileSize = new FileInfo(_destinationFilePath)?.Length;
                if (fileSize % _connectionModel.BufferSize != 0)
                {
                    fileSize = fileSize - _connectionModel.BufferSize;
                    if (fileSize < 0)
                    {
                        fileSize = 0;
                    }
                }
            }
            return fileSize ?? 0;
        }

        public void Dispose()
        {
            _httpClient?.Dispose();
        }

        /// <summary>
        /// Progress changed handler
        /// </summary>
        /// <param name="totalFileSize">Total filesize.</param>
        /// <param name="totalBytesDownloaded">Total bytes dowloaded.</param>
        /// <param name="progressPercentage">Progress percentage.</param>
        public delegate void ProgressChangedHandler(long? totalFileSize, long totalBytesDownloaded,
            double? progressPercentage);
    }
}
