/*
 * Checks two HttpHelper routines: tags are stripped before entities are decoded, and a query
 * string keeps its keys raw while encoding its values.
 */
using System;
using System.Collections.Specialized;
using LookupExtensions;
using Xunit;

namespace Tests
{
    public class HttpHelperTest
    {
        [Fact]
        public void StripsTagsBeforeDecoding()
        {
            // The escaped &lt;b&gt; stays as text only because tags are removed first. Decoding
            // first would turn it into a tag, and stripping would then erase it.
            Assert.Equal("<b> & more", HttpHelper.StripTagsAndDecode("<p>&lt;b&gt; &amp; <i>more</i></p>"));
        }

        [Fact]
        public void BuildsAQueryStringWithRawKeysAndEncodedValues()
        {
            NameValueCollection values = new NameValueCollection();
            values.Add("method", "artist.getimages");
            values.Add("tags[]", "rock & roll");

            // In the value, space becomes + and & becomes %26, while the brackets in the key stay
            // as written. Pairs are joined with & in the order they were added.
            Assert.Equal("method=artist.getimages&tags[]=rock+%26+roll", HttpHelper.BuildQueryString(values));
        }
    }
}
