/*
 * Converts UTC times to Korea Standard Time, using a zone looked up by its Windows ID once, when
 * the type is first used.
 */
using System;

namespace PosAgent.Models.Common.Extensions
{
    public static class DateTimeExtensions
    {
        private static readonly TimeZoneInfo KstZone = TimeZoneInfo.FindSystemTimeZoneById("Korea Standard Time");

        public static DateTime ToKst(this DateTime utcDateTime)
        {
            // Throws if the Kind is Local; an Unspecified Kind is read as UTC.
            return TimeZoneInfo.ConvertTimeFromUtc(utcDateTime, KstZone);
        }

        public static DateTime? ToKst(this DateTime? utcDateTime)
        {
            if (!utcDateTime.HasValue)
                return null;

            return utcDateTime.Value.ToKst();
        }
    }
}
