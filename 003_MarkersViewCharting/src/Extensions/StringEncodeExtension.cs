/*
 * Adds string extension shortcuts that pass straight through to WebUtility's HTML entity encoding
 * and decoding.
 */
using System;
using System.Net;

namespace Markers.View.Charting.Extensions
{
    public static class StringEncodeExtension
    {
        public static string HtmlEncode(this String str)
        {
            return WebUtility.HtmlEncode(str);
        }
        public static string HtmlDecode(this String str)
        {
            return WebUtility.HtmlDecode(str);
        }
    }
}
