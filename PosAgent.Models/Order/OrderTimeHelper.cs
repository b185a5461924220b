/*
 * Counts whole minutes between two times after dropping seconds and smaller units, so 14:32:59 to
 * 14:33:01 counts as 1.
 */
namespace PosAgent.Models.Order
{
    internal static class OrderTimeHelper
    {
        public static int MinuteDiff(DateTime from, DateTime to)
        {
            DateTime fromMinute = new DateTime(from.Year, from.Month, from.Day, from.Hour, from.Minute, 0, from.Kind);
            DateTime toMinute = new DateTime(to.Year, to.Month, to.Day, to.Hour, to.Minute, 0, to.Kind);
            // Negative when to is earlier than from. Each value keeps its own Kind.
            return (int)(toMinute - fromMinute).TotalMinutes;
        }
    }
}
