/*
 * Parses, clamps and formats a pickup lead time as text such as "15m". It also keeps the stored
 * "auto_order_pickup_minute" value in that form. Values are clamped to 5 through 30, and text with
 * no digits falls back to 5.
 */
using PosAgent.Services.Setting.Facade;
using System;
using System.Linq;

namespace PosAgent.Services.Setting
{
    public static class PickupMinuteSetting
    {
        public const string AutoOrderPickupMinuteKey = "auto_order_pickup_minute";
        public const int DefaultMinutes = 5;
        public const int MinMinutes = 5;
        public const int MaxMinutes = 30;
        public const int StepMinutes = 5;

        public static string DefaultDisplayValue => Format(DefaultMinutes);

        /// <summary>
        /// Clamping happens before formatting, so Format(45) gives "30m" and Format(0) gives "5m".
        /// </summary>
        public static string Format(int minutes)
        {
            return $"{Clamp(minutes)}m";
        }

        /// <summary>
        /// "abc" gives 5, "12m" gives 12, and "1 5" is read as 15.
        /// </summary>
        public static int Parse(string rawValue)
        {
            if (!TryParseMinutes(rawValue, out int minutes))
            {
                return DefaultMinutes;
            }

            return Clamp(minutes);
        }

        public static string Normalize(string rawValue)
        {
            return Format(Parse(rawValue));
        }

        /// <summary>
        /// The stored value is kept if it has any digit; otherwise fallbackRawValue is used. It is
        /// written back only if normalizing changes it. Stored "20" becomes "20m" and is saved,
        /// stored "20m" causes no write, and null with no fallback saves "5m".
        /// </summary>
        public static string EnsureAutoOrderPickupMinute(ISettingFacade settingFacade, string fallbackRawValue = null)
        {
            if (settingFacade == null)
            {
                throw new ArgumentNullException(nameof(settingFacade));
            }

            string rawValue = settingFacade.GetValue(AutoOrderPickupMinuteKey);
            string validValue = TryParseMinutes(rawValue, out _) ? rawValue : fallbackRawValue;
            string normalized = Normalize(validValue);

            if (!string.Equals(rawValue, normalized, StringComparison.Ordinal))
            {
                settingFacade.SetValue(AutoOrderPickupMinuteKey, normalized);
            }

            return normalized;
        }

        public static int ResolveAutoOrderPickupMinutes(ISettingFacade settingFacade)
        {
            if (settingFacade == null)
            {
                throw new ArgumentNullException(nameof(settingFacade));
            }

            return Parse(settingFacade.GetValue(AutoOrderPickupMinuteKey));
        }

        private static bool TryParseMinutes(string rawValue, out int minutes)
        {
            minutes = 0;
            if (string.IsNullOrWhiteSpace(rawValue))
            {
                return false;
            }

            // Every non-digit is dropped, so "-10" reads as 10 and "2h30" as 230, which is later
            // clamped to 30. A digit run too long for int fails TryParse and returns false.
            string digitsOnly = new string(rawValue.Where(char.IsDigit).ToArray());
            return digitsOnly.Length > 0 && int.TryParse(digitsOnly, out minutes);
        }

        private static int Clamp(int minutes)
        {
            if (minutes < MinMinutes)
            {
                return MinMinutes;
            }

            if (minutes > MaxMinutes)
            {
                return MaxMinutes;
            }

            return minutes;
        }

    }
}
