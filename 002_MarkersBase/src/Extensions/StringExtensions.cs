/*
 * Lazily yields each non-overlapping start index of a substring, with each index boxed as an
 * object.
 */
using System;
using System.Collections;

namespace Markers.Base.Extensions
{
    public static class StringExtensions
    {
        public static IEnumerable IndexOfAll(this string input, string searched)
        {
            var searchedLength = searched.Length;
            if (searchedLength == 0) yield break;
            var nextId = 0;

            int index;

            while ((index = input.IndexOf(searched, nextId)) != -1)
            {
                yield return index;

                // Resuming after the match keeps hits from overlapping, so "aaaa" searched for
                // "aa" yields 0 and 2. An empty search string exits earlier because it would never
                // advance.
                nextId = index + searchedLength;
            }
        }
    }
}
