// Stand-in for Last.fm's web service, which is not reachable here. It serves, from a folder with
// one sub-folder of picture files per artist, the answer to method=artist.getimages in Last.fm's
// XML (as much of it as the lookup reads) and the picture files themselves.
//
//     mono LastFm.exe http://127.0.0.1:PORT/ PICTURES
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace LastFm
{
    class Program
    {
        private static string prefix;
        private static string picturesFolder;

        static void Main(string[] args)
        {
            prefix = args[0];
            picturesFolder = args[1];

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Listening on {0}", prefix);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context);
                }
                catch (Exception exception)
                {
                    Console.Error.WriteLine(exception);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            string[] path = context.Request.Url.AbsolutePath.Split('/');
            if (context.Request.QueryString["method"] == "artist.getimages")
            {
                context.Response.ContentType = "text/xml; charset=utf-8";
                WriteImages(context.Request.QueryString, context.Response.OutputStream);
            }
            else if (path.Length == 4 && path[1] == "images")
            {
                // /images/ARTIST/FILE
                string fileName = Path.Combine(picturesFolder, Path.GetFileName(Uri.UnescapeDataString(path[2])), Path.GetFileName(Uri.UnescapeDataString(path[3])));
                byte[] content = File.ReadAllBytes(fileName);
                context.Response.OutputStream.Write(content, 0, content.Length);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
        }

        /// <summary>
        /// Writes one page of an artist's pictures, the files sorted by name.
        /// </summary>
        private static void WriteImages(System.Collections.Specialized.NameValueCollection query, Stream output)
        {
            // The api_key parameter is never read here, while Last.fm answers a request with an
            // invalid key with an error instead of pictures.
            string artist = query["artist"];
            string artistFolder = Path.Combine(picturesFolder, Path.GetFileName(artist));
            int page = int.Parse(query["page"] ?? "1");
            int limit = int.Parse(query["limit"] ?? "50");

            using (XmlWriter writer = XmlWriter.Create(output, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                writer.WriteStartElement("lfm");
                if (!Directory.Exists(artistFolder))
                {
                    writer.WriteAttributeString("status", "failed");
                    writer.WriteStartElement("error");
                    writer.WriteAttributeString("code", "6");
                    writer.WriteString("The artist you supplied could not be found");
                    writer.WriteEndElement();
                }
                else
                {
                    writer.WriteAttributeString("status", "ok");
                    writer.WriteStartElement("images");
                    writer.WriteAttributeString("artist", artist);
                    string[] files = Directory.GetFiles(artistFolder);
                    Array.Sort(files, StringComparer.Ordinal);
                    for (int index = (page - 1) * limit; index < files.Length && index < page * limit; index++)
                    {
                        string url = prefix + "images/" + Uri.EscapeDataString(artist) + "/" + Uri.EscapeDataString(Path.GetFileName(files[index]));
                        using (Image picture = Image.FromFile(files[index]))
                        {
                            writer.WriteStartElement("image");
                            writer.WriteStartElement("sizes");
                            WriteSize(writer, "original", picture.Width, picture.Height, url);
                            // This entry claims 126 x 126 but gives the same URL as the original,
                            // so the whole picture file is served unscaled, not the small square
                            // copy that Last.fm serves.
                            WriteSize(writer, "largesquare", 126, 126, url);
                            writer.WriteEndElement();
                            writer.WriteEndElement();
                        }
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        private static void WriteSize(XmlWriter writer, string name, int width, int height, string url)
        {
            writer.WriteStartElement("size");
            writer.WriteAttributeString("name", name);
            writer.WriteAttributeString("width", width.ToString());
            writer.WriteAttributeString("height", height.ToString());
            writer.WriteString(url);
            writer.WriteEndElement();
        }
    }
}
