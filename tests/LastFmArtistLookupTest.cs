using System;
using System.Collections.Generic;
using LookupExtensions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Asks the Last.fm stand-in for pictures through the lookup.
    /// </summary>
    public class LastFmArtistLookupTest : IClassFixture<LastFmStandIn>
    {
        private LastFmStandIn standIn;

        public LastFmArtistLookupTest(LastFmStandIn standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void PagesCountFromZeroAndCarryTheOriginalSizeAndTheThumbnail()
        {
            // Only b.png is marked as known, so of the three pictures only images[1] on the first
            // page should have KnownPic set.
            LastFmArtistLookup lookup = new LastFmArtistLookup("Cher", "key", new string[] { this.standIn.UrlOf("b.png") });
            lookup.ApiRoot = this.standIn.ApiRoot;
            List<ImageData> images;

            Assert.True(lookup.GetArtistImagesPage(0, 2, out images));
            Assert.Equal(2, images.Count);
            Assert.Equal(500, images[0].OrgWidth);
            Assert.Equal(600, images[0].OrgHeight);
            Assert.Equal(this.standIn.UrlOf("a.png"), images[0].ReferenceThumbnail);
            Assert.False(images[0].KnownPic);
            Assert.True(images[1].KnownPic);

            // Page 1 skips the first two pictures, which leaves only c.png.
            Assert.True(lookup.GetArtistImagesPage(1, 2, out images));
            Assert.Equal(this.standIn.UrlOf("c.png"), images[0].ReferenceThumbnail);
            Assert.Single(images);
        }

        [Fact]
        public void AnUnknownArtistFails()
        {
            LastFmArtistLookup lookup = new LastFmArtistLookup("Nobody", "key", new string[0]);
            lookup.ApiRoot = this.standIn.ApiRoot;
            List<ImageData> images;

            Assert.False(lookup.GetArtistImagesPage(0, 50, out images));
            // Even on failure the out list is empty rather than null.
            Assert.Empty(images);
        }
    }
}
