using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Tests
{
    /// <summary>
    /// Starts the Last.fm stand-in on a free loopback port, over a folder that holds three
    /// pictures of the artist "Cher": a.png 500 x 600, b.png 450 x 300 and c.png 200 x 200.
    /// </summary>
    public class LastFmStandIn : IDisposable
    {
        private Process process;
        private string apiRoot;

        public LastFmStandIn()
        {
            string pictures = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(pictures, "Cher"));
            WritePicture(pictures, "a.png", 500, 600);
            WritePicture(pictures, "b.png", 450, 300);
            WritePicture(pictures, "c.png", 200, 200);

            TcpListener portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            int port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
            portFinder.Stop();
            this.apiRoot = string.Format("http://127.0.0.1:{0}/", port);

            ProcessStartInfo startInfo = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LastFm.exe"), this.apiRoot, pictures));
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            this.process = Process.Start(startInfo);
            // The stand-in prints a line once it listens.
            this.process.StandardOutput.ReadLine();
        }

        /// <summary>
        /// The stand-in's address, to be set as the lookup's API root.
        /// </summary>
        public string ApiRoot
        {
            get
            {
                return this.apiRoot;
            }
        }

        /// <summary>
        /// The URL at which the stand-in serves one of Cher's pictures.
        /// </summary>
        public string UrlOf(string fileName)
        {
            return this.apiRoot + "images/Cher/" + fileName;
        }

        public void Dispose()
        {
            this.process.Kill();
            this.process.WaitForExit();
        }

        private static void WritePicture(string folder, string fileName, int width, int height)
        {
            using (Bitmap picture = new Bitmap(width, height))
            {
                picture.Save(Path.Combine(folder, "Cher", fileName), ImageFormat.Png);
            }
        }
    }
}
