// Stand-in for the Downloader package's DownloadConfiguration: only the members this installer uses.
using System;
using System.Net;

namespace Downloader
{
    public class DownloadConfiguration
    {
        /// <summary>Size in bytes of each block read from the response.</summary>
        public int BufferBlockSize { get; set; } = 8192;

        /// <summary>How many times a failed download is tried again.</summary>
        public int MaxTryAgainOnFailover { get; set; }

        /// <summary>Kept for the callers; the file is always written as it arrives.</summary>
        public bool OnTheFlyDownload { get; set; }

        /// <summary>Time-out in milliseconds for the request and for each block read.</summary>
        public int Timeout { get; set; } = 1000;

        public RequestConfiguration RequestConfiguration { get; set; } = new RequestConfiguration();
    }

    public class RequestConfiguration
    {
        public string Accept { get; set; }
        public DecompressionMethods AutomaticDecompression { get; set; }
        public CookieContainer CookieContainer { get; set; }
        public WebHeaderCollection Headers { get; set; }
        public bool KeepAlive { get; set; }
        public Version ProtocolVersion { get; set; } = HttpVersion.Version11;
        public bool UseDefaultCredentials { get; set; }
        public string UserAgent { get; set; }
    }
}
