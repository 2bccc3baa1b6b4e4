using System.Globalization;

namespace Valdemex.Utils
{
    public class DateTimeUtils
    {
        /// <summary>
        /// Return the UTC date/time in format ISO 8601: yyyy-MM-ddTHH:mm:ssZ
        /// Z suffix is there to specify UTC
        /// </summary>
        public static string GetIso8601DateTimeUtc(System.DateTime dt)
        {
            // An Unspecified kind is treated as local time before conversion. The invariant
            // culture keeps the digits and the ':' separator fixed whatever the machine's
            // settings.
            return dt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parse the specified date/time string with ISO 8601 format:
        /// yyyy-MM-ddTHH:mm:ssZ or yyyy-MM-ddTHH:mm:ss.fffZ
        /// </summary>
        public static bool ParseIso8601DateTimeUtc(string dts, out System.DateTime dt)
        {
            string[] formats = { "yyyy-MM-ddTHH:mm:ssZ", "yyyy-MM-ddTHH:mm:ss.fffZ" };
            // AssumeUniversal with AdjustToUniversal makes the result's Kind Utc. Null or
            // non-matching text returns false.
            return System.DateTime.TryParseExact(dts, formats, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out dt);
        }

        /// <summary>
        /// Convert the specified UTC date/time string with ISO 8601 format:
        /// yyyy-MM-ddTHH:mm:ssZ or yyyy-MM-ddTHH:mm:ss.fffZ
        /// to EPOCH in seconds.
        /// </summary>
        public static bool UtcIso8601ToEpoch(string utc, out long epoch)
        {
            // default epoch
            epoch = 0;

            // parse the UTC time string
            System.DateTime utcDateTime;
            // The epoch offset is the tick count at 1970-01-01 UTC, and there are 10,000,000 ticks
            // per second. Division truncates, so 1970-01-01T00:00:01.500Z gives 1.
            if (!ParseIso8601DateTimeUtc(utc, out utcDateTime))
                return false;

            // return the value
            epoch = (utcDateTime.Ticks - 621355968000000000L) / System.TimeSpan.TicksPerSecond; // same as epoch in Javascript
            return true;
        }
    }
}
