using System;
using System.Runtime.InteropServices;

namespace LookupExtensions
{
    /// <summary>
    /// Defines the interface through which COM clients reach a TrackInfo. Keep the Guid fixed once
    /// registered.
    /// </summary>
    [Guid("A9CDDBD0-1F57-4ea4-B4CF-294EC2883CF1")]
    public interface ITrackInfo
    {
        int CdIndex { get; set; }
        string Title { get; set; }
        string Artist { get; set; }
        string Composer { get; set; }
        string Conductor { get; set; }
        string Orchestra { get; set; }
        string Moods { get; set; }
        string Comment { get; set; }
        string Language { get; set; }
        int Rating { get; set; }
        int Duration { get; set; }
    }
}
