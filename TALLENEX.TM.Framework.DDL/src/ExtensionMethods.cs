/*
 * String-building helpers for sequences. Interleave yields its elements lazily and puts a
 * separator between each neighbouring pair. Its two-value overload instead wraps every element
 * after the first in a prefix and a postfix. StringJoin concatenates through one StringBuilder,
 * and its separator overload runs Interleave first, so ["a","b","c"] with "," gives "a,b,c".
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections;
using System.Collections.Generic;

namespace TALLENEX.TM.Framework.DDL
{
    /// <summary>
    /// Extension methods that are only to be used in the DDL layer.
    /// </summary>
    public static class ExtensionMethods
    {
        public static IEnumerable<T> Interleave<T>(this IEnumerable<T> lhs, T interleaveValue)
        {
            Boolean first = true;
            foreach (var value in lhs)
            {
                if (!first)
                {
                    yield return interleaveValue;
                }
                first = false;
                yield return value;
            }
        }
        
        /// <summary>
        /// For [a,b,c] with "(" and ")" this yields a, (, b, ), (, c, ); the first element never
        /// gets a prefix or postfix.
        /// </summary>
        public static IEnumerable<T> Interleave<T>(this IEnumerable<T> lhs, T prefixValue, T postfixValue)
        {
            Boolean first = true;
            foreach (var value in lhs)
            {
                if (!first)
                {
                    yield return prefixValue;
                }
                yield return value;
                if (!first)
                {
                    yield return postfixValue;
                }
                first = false;
            }
        }

        public static string StringJoin(this IEnumerable<string> lhs, String separator)
        {
            return lhs.Interleave(separator).StringJoin();
        }
        
        public static string StringJoin(this IEnumerable<string> lhs)
        {
            // An empty sequence returns the seed builder unchanged, so the result is "" rather
            // than null.
            return lhs.Aggregate(new System.Text.StringBuilder(), (sb, s) => sb.Append(s)).ToString();
        }
    }
}
