// Stand-in for the Downloader package's DownloadService: downloads one file over HTTP, in blocks,
// reporting its progress and trying again after a time-out or a failed connection; an error answer fails at once.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Downloader
{
    public class DownloadProgressChangedEventArgs : EventArgs
    {
        public DownloadProgressChangedEventArgs(double progressPercentage)
        {
            ProgressPercentage = progressPercentage;
        }

        /// <summary>From 0 to 100.</summary>
        public double ProgressPercentage { get; }
    }

    public class DownloadService
    {
        private readonly DownloadConfiguration _configuration;

        public DownloadService(DownloadConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// This stub raises the event for the whole file as one block, with a percentage only; the
        /// Downloader package raises it for each chunk, with byte counts and speed too.
        /// </summary>
        public event EventHandler<DownloadProgressChangedEventArgs> ChunkDownloadProgressChanged;

        public Task DownloadFileTaskAsync(string url, string path)
        {
            return Task.Run(() =>
            {
                for (var attempt = 0; ; attempt++)
                {
                    try
                    {
                        DownloadOnce(url, path);
                        return;
                    }
                    catch (Exception e) when ((e is WebException || e is IOException) && attempt < _configuration.MaxTryAgainOnFailover
                        && (e as WebException)?.Status != WebExceptionStatus.ProtocolError)
                    {
                    }
                }
            });
        }

        /// <summary>
        /// Blocking reads, so that ReadWriteTimeout applies to each block.
        /// </summary>
        private void DownloadOnce(string url, string path)
        {
            var requestConfiguration = _configuration.RequestConfiguration;
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = _configuration.Timeout;
            request.ReadWriteTimeout = _configuration.Timeout;
            request.Accept = requestConfiguration.Accept;
            request.AutomaticDecompression = requestConfiguration.AutomaticDecompression;
            request.CookieContainer = requestConfiguration.CookieContainer;
            if (requestConfiguration.Headers != null)
                request.Headers.Add(requestConfiguration.Headers);
            request.KeepAlive = requestConfiguration.KeepAlive;
            request.ProtocolVersion = requestConfiguration.ProtocolVersion;
            request.UseDefaultCredentials = requestConfiguration.UseDefaultCredentials;
            request.UserAgent = requestConfiguration.UserAgent;

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var source = response.GetResponseStream())
            using (var target = File.Create(path))
            {
                var buffer = new byte[_configuration.BufferBlockSize];
                long received = 0;
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    target.Write(buffer, 0, read);
                    received += read;
                    if (response.ContentLength > 0)
                        OnProgress(Math.Min(99.99, 100.0 * received / response.ContentLength));
                }
            }

            OnProgress(100);
        }

        private void OnProgress(double percentage)
        {
            ChunkDownloadProgressChanged?.Invoke(this, new DownloadProgressChangedEventArgs(percentage));
        }
    }
}
