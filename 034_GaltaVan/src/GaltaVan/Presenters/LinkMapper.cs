using System;
using System.Collections.Generic;
using System.Globalization;

namespace GaltaVan.Presenters
{
    /// <summary>
    /// Turns the objects that a presented text links to (types, instances, issue links, ...) into
    /// HTML links with URIs of its own scheme, and a clicked URI back into its object.
    /// </summary>
    public class LinkMapper
    {
        private readonly string scheme;
        private readonly List<object> links = new List<object>();
        private readonly Dictionary<object, int> linkIndices = new Dictionary<object, int>();

        public LinkMapper(string scheme)
        {
            if (string.IsNullOrEmpty(scheme))
                throw new ArgumentNullException("scheme");
            this.scheme = scheme;
        }

        /// <summary>
        /// An HTML anchor showing <paramref name="htmlText"/> (already HTML encoded) that links to
        /// <paramref name="link"/>.
        /// </summary>
        public string GetHtmlLink(string htmlText, object link)
        {
            return GetHtmlLink(htmlText, null, link);
        }

        /// <summary>
        /// As <see cref="GetHtmlLink(string, object)"/>, with a tooltip (already HTML encoded).
        /// </summary>
        public string GetHtmlLink(string htmlText, string htmlToolTip, object link)
        {
            string uri = this.GetUri(link);
            if (string.IsNullOrEmpty(htmlToolTip))
                return string.Format(CultureInfo.InvariantCulture, "<a href=\"{0}\">{1}</a>", uri, htmlText);
            return string.Format(CultureInfo.InvariantCulture, "<a href=\"{0}\" title=\"{1}\">{2}</a>", uri, htmlToolTip, htmlText);
        }

        /// <summary>
        /// The object behind a URI made by this mapper; null for any other URI.
        /// </summary>
        public object GetLinkFromUri(Uri uri)
        {
            if (uri == null || !uri.IsAbsoluteUri || !string.Equals(uri.Scheme, this.scheme, StringComparison.OrdinalIgnoreCase))
                return null;

            int index;
            if (!int.TryParse(uri.AbsolutePath.Trim('/'), NumberStyles.None, CultureInfo.InvariantCulture, out index))
                return null;

            lock (this.links)
            {
                return index >= 0 && index < this.links.Count ? this.links[index] : null;
            }
        }

        private string GetUri(object link)
        {
            if (link == null)
                throw new ArgumentNullException("link");

            int index;
            lock (this.links)
            {
                if (!this.linkIndices.TryGetValue(link, out index))
                {
                    index = this.links.Count;
                    this.links.Add(link);
                    this.linkIndices.Add(link, index);
                }
            }
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1}", this.scheme, index);
        }
    }
}
