using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;

namespace LookupExtensions
{
    /// <summary>
    /// Looks an artist up on Last.fm and keeps what ImageSelectionForm loads and its settings.
    /// </summary>
    public class LastFmArtistLookup
    {
        private string artistName;
        private string apiKey;
        private List<string> knownImageUrls;
        private string apiRoot = "http://ws.audioscrobbler.com/2.0/";
        private ArtistInfo artistInfo = new ArtistInfo();
        private HttpRequestHelper httpRequestHelper = new HttpRequestHelper();

        // The dialog's settings, restored when it loads and saved when it closes. The size is
        // near the dialog's designed size.
        private int formSettingFilter = 0;
        private int formSettingMinImageWidth = 400;
        private int formSettingMinImageHeight = 400;
        private int formSettingLeft = 0;
        private int formSettingTop = 0;
        private int formSettingWidth = 640;
        private int formSettingHeight = 485;
        private bool formSettingHideWhenInCollection = false;

        /// <summary>
        /// Creates the lookup for an artist.
        /// </summary>
        /// <param name="artistName">The artist's name</param>
        /// <param name="apiKey">The Last.fm API key</param>
        /// <param name="knownImageUrls">URLs of the original pictures that the collection already
        /// holds</param>
        public LastFmArtistLookup(string artistName, string apiKey, IEnumerable<string> knownImageUrls)
        {
            this.artistName = artistName;
            this.apiKey = apiKey;
            this.knownImageUrls = new List<string>(knownImageUrls);
        }

        /// <summary>
        /// Root URL of the Last.fm web service, to which the query string is appended.
        /// </summary>
        public string ApiRoot
        {
            get
            {
                return this.apiRoot;
            }
            set
            {
                this.apiRoot = value;
            }
        }

        public ArtistInfo ArtistInfo
        {
            get
            {
                return this.artistInfo;
            }
        }

        public HttpRequestHelper HttpRequestHelper
        {
            get
            {
                return this.httpRequestHelper;
            }
        }

        /// <summary>
        /// Index of the size filter: no filter, minimum width OR height, minimum width AND height.
        /// </summary>
        public int FormSettingFilter
        {
            get
            {
                return this.formSettingFilter;
            }
            set
            {
                this.formSettingFilter = value;
            }
        }

        /// <summary>
        /// Minimum width of the size filter.
        /// </summary>
        public int FormSettingMinImageWidth
        {
            get
            {
                return this.formSettingMinImageWidth;
            }
            set
            {
                this.formSettingMinImageWidth = value;
            }
        }

        /// <summary>
        /// Minimum height of the size filter.
        /// </summary>
        public int FormSettingMinImageHeight
        {
            get
            {
                return this.formSettingMinImageHeight;
            }
            set
            {
                this.formSettingMinImageHeight = value;
            }
        }

        /// <summary>
        /// Left edge of the dialog.
        /// </summary>
        public int FormSettingLeft
        {
            get
            {
                return this.formSettingLeft;
            }
            set
            {
                this.formSettingLeft = value;
            }
        }

        /// <summary>
        /// Top edge of the dialog.
        /// </summary>
        public int FormSettingTop
        {
            get
            {
                return this.formSettingTop;
            }
            set
            {
                this.formSettingTop = value;
            }
        }

        /// <summary>
        /// Width of the dialog.
        /// </summary>
        public int FormSettingWidth
        {
            get
            {
                return this.formSettingWidth;
            }
            set
            {
                this.formSettingWidth = value;
            }
        }

        /// <summary>
        /// Height of the dialog.
        /// </summary>
        public int FormSettingHeight
        {
            get
            {
                return this.formSettingHeight;
            }
            set
            {
                this.formSettingHeight = value;
            }
        }

        /// <summary>
        /// True when pictures already in the collection are hidden.
        /// </summary>
        public bool FormSettingHideWhenInCollection
        {
            get
            {
                return this.formSettingHideWhenInCollection;
            }
            set
            {
                this.formSettingHideWhenInCollection = value;
            }
        }

        /// <summary>
        /// Asks Last.fm for one page of the artist's pictures.
        /// </summary>
        /// <param name="page">The page, counted from 0</param>
        /// <param name="limit">The number of pictures on a page</param>
        /// <param name="images">The page's pictures, without their thumbnails</param>
        /// <returns>false when the request fails or Last.fm answers with an error</returns>
        public bool GetArtistImagesPage(int page, int limit, out List<ImageData> images)
        {
            images = new List<ImageData>();

            NameValueCollection values = new NameValueCollection();
            values.Add("method", "artist.getimages");
            values.Add("artist", this.artistName);
            // Last.fm counts pages from 1.
            values.Add("page", (page + 1).ToString());
            values.Add("limit", limit.ToString());
            values.Add("api_key", this.apiKey);

            XmlDocument answer = new XmlDocument();
            try
            {
                answer.Load(this.apiRoot + "?" + HttpHelper.BuildQueryString(values));
            }
            catch (Exception)
            {
                return false;
            }
            if (answer.DocumentElement.GetAttribute("status") != "ok")
            {
                return false;
            }

            foreach (XmlElement image in answer.SelectNodes("/lfm/images/image"))
            {
                XmlElement original = (XmlElement)image.SelectSingleNode("sizes/size[@name='original']");
                ImageData imageData = new ImageData();
                imageData.OrgWidth = int.Parse(original.GetAttribute("width"));
                imageData.OrgHeight = int.Parse(original.GetAttribute("height"));
                // The 126 x 126 square is the size of the dialog's thumbnails.
                imageData.ReferenceThumbnail = image.SelectSingleNode("sizes/size[@name='largesquare']").InnerText;
                imageData.KnownPic = this.knownImageUrls.Contains(original.InnerText);
                images.Add(imageData);
            }
            return true;
        }
    }
}
