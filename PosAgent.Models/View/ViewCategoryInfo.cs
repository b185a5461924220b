/*
 * Plain view models for screen updates: a category name with a count, an order row whose fields
 * are all preformatted strings, a searched user's name and phone, and a toast message with its
 * type. None of them carry JSON attributes.
 */
using System.Runtime.Versioning;

namespace PosAgent.Models.View;

#region 화면업데이트용 모델
public class ViewCategoryInfo
{
    public int ViewCategoryCount { get; set; }
    public string ViewCategoryName { get; set; } = string.Empty;
}

public class ViewOrderInfo
{
    public string OrderSource { get; set; } = default!;
    public string OrderNo { get; set; } = string.Empty;
    public string OrderId { get; set; } = string.Empty;
    public string SimpleId { get; set; } = string.Empty;
    public string OrderWhere { get; set; } = string.Empty;
    public string OrderStatus { get; set; } = string.Empty;
    /// <summary>
    /// Counts and remaining minutes are stored as strings, so any number formatting happens before
    /// they are assigned.
    /// </summary>
    public string OrderCount { get; set; } = string.Empty;
    public string TimeDescription { get; set; } = string.Empty;
    public string RemainMinutes { get; set; } = string.Empty;
}

public class ViewSearchedUser
{
    public string Name { get; set; } = string.Empty;
    public string PhoneNo { get; set; } = string.Empty;
}

public class ViewToastMessageInfo
{
    public string Message { get; set; } = string.Empty;
    public string MessageType { get; set; } = string.Empty;
}
#endregion
