/*
 * Converts loosely typed values to primitives. Null, or an object whose ToString() is empty,
 * yields the default; anything else goes to Convert, and any FormatException or OverflowException
 * it throws reaches the caller.
 */
using System;

namespace PosAgent.Core.Utils
{
    public static class DataTypeUtil
    {
        public static bool ConvertToBool(object? obj, bool defaultValue = false)
        {
            if (obj == null || string.IsNullOrEmpty(obj.ToString()))
            {
                return defaultValue;
            }

            // A string must read "True" or "False" in any letter case; e.g. "1" throws, while the
            // number 1 gives true.
            return Convert.ToBoolean(obj);
        }

        public static int ConvertToInt(object? obj, int defaultValue = 0)
        {
            if (obj == null || string.IsNullOrEmpty(obj.ToString()))
            {
                return defaultValue;
            }

            return Convert.ToInt32(obj);
        }

        /// <summary>
        /// The default is an int here and in the double and decimal overloads, and it is widened on
        /// return.
        /// </summary>
        public static long ConvertToLong(object? obj, int defaultValue = 0)
        {
            if (obj == null || string.IsNullOrEmpty(obj.ToString()))
            {
                return defaultValue;
            }

            return Convert.ToInt64(obj);
        }

        public static double ConvertToDouble(object? obj, int defaultValue = 0)
        {
            if (obj == null || string.IsNullOrEmpty(obj.ToString()))
            {
                return defaultValue;
            }

            return Convert.ToDouble(obj);
        }

        public static decimal ConvertToDecimal(object? obj, int defaultValue = 0)
        {
            if (obj == null || string.IsNullOrEmpty(obj.ToString()))
            {
                return defaultValue;
            }

            return Convert.ToDecimal(obj);
        }

        public static DateTime ConvertToDateTime(object? obj)
        {
            if (obj == null || string.IsNullOrEmpty(obj.ToString()))
            {
                // DateTime.MinValue stands for "no value", since DateTime cannot be null.
                return DateTime.MinValue;
            }

            return Convert.ToDateTime(obj);
        }
    }
}
