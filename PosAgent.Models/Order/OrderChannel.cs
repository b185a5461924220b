namespace PosAgent.Models.Order
{
    /// <summary>
    /// Maps an order's OrderSource to the channel label the order screen shows and colours by.
    /// </summary>
    public static class OrderChannel
    {
        /// <summary>
        /// FENTANIA_APPFIT is the app, a source ending in _KIOSK a kiosk and one ending in _POS a till,
        /// compared case-insensitively; any other source, or none, has no label.
        /// </summary>
        public static string GetLabel(string? orderSource)
        {
            if (string.Equals(orderSource, "FENTANIA_APPFIT", StringComparison.OrdinalIgnoreCase)) return "앱오더";
            if (orderSource?.EndsWith("_KIOSK", StringComparison.OrdinalIgnoreCase) == true) return "키오스크";
            if (orderSource?.EndsWith("_POS", StringComparison.OrdinalIgnoreCase) == true) return "포스";
            return string.Empty;
        }
    }
}
