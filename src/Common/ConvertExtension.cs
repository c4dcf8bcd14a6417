/*
 * Culture-independent double conversions, so text like "1.5" always reads as one and a half.
 */
using System;
using System.Globalization;

namespace PritaLia.Common
{
    public static class ConvertExtension
    {
        /// <summary>
        /// Parses with the invariant culture, which uses '.' as the decimal point.
        /// </summary>
        public static double ToDouble(this string value)
        {
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        public static double ToDouble(this double value)
        {
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
    }
}
