using System;
using System.Linq;
using System.Windows.Forms;

namespace LookupExtensions
{
    /// <summary>
    /// Does the host program's part: lets the user pick an artist's pictures and prints the
    /// chosen ones.
    ///
    ///     LookupExample.exe API_ROOT ARTIST [KNOWN_URL ...]
    ///
    /// The Last.fm API key is taken from the environment variable LASTFM_API_KEY.
    /// </summary>
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            LastFmArtistLookup lookup = new LastFmArtistLookup(args[1], Environment.GetEnvironmentVariable("LASTFM_API_KEY") ?? string.Empty, args.Skip(2));
            lookup.ApiRoot = args[0];

            using (ImageSelectionForm form = new ImageSelectionForm(lookup))
            {
                if (form.ShowDialog() != DialogResult.OK)
                {
                    Console.WriteLine("Nothing was chosen.");
                    return;
                }
            }

            foreach (ImageData imageData in lookup.ArtistInfo.ImageDataList)
            {
                if (imageData.Use)
                {
                    Console.WriteLine("{0} x {1} {2}", imageData.OrgWidth, imageData.OrgHeight, imageData.ReferenceThumbnail);
                }
            }
        }
    }
}
