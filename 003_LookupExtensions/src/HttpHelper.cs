using System;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using System.Text;
using System.Web;

namespace LookupExtensions
{
    public static class HttpHelper
    {
        /// <summary>
        /// The lazy ".*?" ends each match at the first '&gt;'. '.' does not match newlines, so a
        /// tag that spans lines is left in place.
        /// </summary>
        static Regex _htmlRegex = new Regex("<.*?>", RegexOptions.Compiled);


        /// <summary>
        /// removes html brackets and decodes html escaped characters.
        /// </summary>
        public static string StripTagsAndDecode(string source)
        {
            string noHtml = _htmlRegex.Replace(source, string.Empty);
            // Tags are removed before decoding, so encoded brackets such as &lt;b&gt; come out as
            // literal text rather than being stripped.
            return HttpUtility.HtmlDecode(noHtml);
        }
        /// <summary>
        /// uses the NameValueCollection to build a valid HTTP string 
        /// to send to the server.
        /// </summary>
        /// <param name="values">Values.</param>
        /// <returns>A valid HTTP querystring containing the parameters</returns>
        public static String BuildQueryString(NameValueCollection values)
        {
            var sb = new StringBuilder();
            for (int index = 0; index < values.Count; index++)
            {
                if (index > 0) sb.Append("&");
                // Only values are URL-encoded. Keys are appended raw, so keys must already be
                // URL-safe.
                sb.Append(values.Keys[index]);
                sb.Append("=");
                sb.Append(HttpUtility.UrlEncode(values[index]));
            }
            return sb.ToString();
        }
       
    }
}
