/*
 * Returns the current UTC time as whole seconds since the Unix epoch.
 */
using System;

namespace PosAgent.Core.Utils
{
    public static class DateTimeUtil
    {
        public static long GenerateTimestamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
