using System;
using System.IO;
using System.Net;

namespace LookupExtensions
{
    /// <summary>
    /// Downloads files from the web.
    /// </summary>
    public class HttpRequestHelper
    {
        /// <summary>
        /// Downloads the picture at the given URL into memory.
        /// </summary>
        public MemoryStream SaveWebImage(string url)
        {
            using (WebClient client = new WebClient())
            {
                return new MemoryStream(client.DownloadData(url));
            }
        }
    }
}
