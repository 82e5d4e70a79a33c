/*
 * Holds the metadata of one track, such as title, artist, composer, conductor, orchestra, moods,
 * comment, language, CD index, rating and duration, as an object exposed to COM through
 * ITrackInfo. Every property is a plain get/set over a private field with no checks or conversion,
 * so callers fill an instance and read the same values back, in any order.
 */
using System;
using System.Runtime.InteropServices;

namespace LookupExtensions
{
    /// <summary>
    /// The fixed Guid gives the COM class a stable identifier, and ClassInterfaceType.None stops an
    /// automatic class interface from being generated, so COM callers reach the members only
    /// through the interfaces it implements, such as ITrackInfo.
    /// </summary>
    [Guid("257E5D9E-1812-4a00-9B73-E9C466FEDFB7"), 
    ClassInterface(ClassInterfaceType.None)]
    public class TrackInfo : ITrackInfo
    {
        /// <summary>
        /// Duration and rating start at zero, while string fields stay null until they are set.
        /// </summary>
        private int duration = 0;
        private int rating = 0;

        #region Public Properties

        private int cdIndex;
        /// <summary>
        /// Any int is stored, with no range check against the number of tracks.
        /// </summary>
        public int CdIndex
        {
            get
            {
                return this.cdIndex;
            }
            set
            {
                this.cdIndex = value;
            }
        }

        private string title;
        public string Title
        {
            get
            {
                return this.title;
            }
            set
            {
                this.title = value;
            }
        }
        private string artist;
        public string Artist
        {
            get
            {
                return this.artist;
            }
            set
            {
                this.artist = value;
            }
        }
        private string composer;
        public string Composer
        {
            get
            {
                return this.composer;
            }
            set
            {
                this.composer = value;
            }
        }
        private string conductor;
        public string Conductor
        {
            get
            {
                return this.conductor;
            }
            set
            {
                this.conductor = value;
            }
        }
        private string orchestra;
        public string Orchestra
        {
            get
            {
                return this.orchestra;
            }
            set
            {
                this.orchestra = value;
            }
        }
        private string moods;
        public string Moods
        {
            get
            {
                return this.moods;
            }
            set
            {
                this.moods = value;
            }
        }
        private string comment;
        public string Comment
        {
            get
            {
                return this.comment;
            }
            set
            {
                this.comment = value;
            }
        }
        private string language;
        public string Language
        {
            get
            {
                return this.language;
            }
            set
            {
                this.language = value;
            }
        }
        /// <summary>
        /// The setter accepts any int, including negatives, unchanged.
        /// </summary>
        public int Rating
        {
            get
            {
                return this.rating;
            }
            set
            {
                this.rating = value;
            }
        }
        public int Duration
        {
            get
            {
                return this.duration;
            }
            set
            {
                this.duration = value;
            }
        }
        #endregion
    }
}
