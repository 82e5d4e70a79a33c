using System;
using System.IO;

namespace LookupExtensions
{
    /// <summary>
    /// One of the artist's pictures on Last.fm.
    /// </summary>
    public class ImageData
    {
        private string referenceThumbnail;
        private int orgWidth;
        private int orgHeight;
        private bool knownPic;
        private bool use;
        private Stream imageStream;

        /// <summary>
        /// URL of the 126 x 126 thumbnail.
        /// </summary>
        public string ReferenceThumbnail
        {
            get
            {
                return this.referenceThumbnail;
            }
            set
            {
                this.referenceThumbnail = value;
            }
        }

        /// <summary>
        /// Width of the original picture.
        /// </summary>
        public int OrgWidth
        {
            get
            {
                return this.orgWidth;
            }
            set
            {
                this.orgWidth = value;
            }
        }

        /// <summary>
        /// Height of the original picture.
        /// </summary>
        public int OrgHeight
        {
            get
            {
                return this.orgHeight;
            }
            set
            {
                this.orgHeight = value;
            }
        }

        /// <summary>
        /// True when the picture is already in the collection.
        /// </summary>
        public bool KnownPic
        {
            get
            {
                return this.knownPic;
            }
            set
            {
                this.knownPic = value;
            }
        }

        /// <summary>
        /// True when the user ticked the picture to keep it.
        /// </summary>
        public bool Use
        {
            get
            {
                return this.use;
            }
            set
            {
                this.use = value;
            }
        }

        /// <summary>
        /// The loaded thumbnail.
        /// </summary>
        public Stream ImageStream
        {
            get
            {
                return this.imageStream;
            }
            set
            {
                this.imageStream = value;
            }
        }
    }
}
