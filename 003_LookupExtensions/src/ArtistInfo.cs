using System;
using System.Collections.Generic;

namespace LookupExtensions
{
    /// <summary>
    /// What has been loaded about an artist so far.
    /// </summary>
    public class ArtistInfo
    {
        private List<ImageData> imageDataList = new List<ImageData>();

        /// <summary>
        /// Every picture loaded so far, shown or filtered out.
        /// </summary>
        public List<ImageData> ImageDataList
        {
            get
            {
                return this.imageDataList;
            }
        }

        /// <summary>
        /// The number of pictures in ImageDataList.
        /// </summary>
        public int ImageCount
        {
            get
            {
                return this.imageDataList.Count;
            }
        }
    }
}
