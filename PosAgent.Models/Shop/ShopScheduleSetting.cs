namespace PosAgent.Models.Shop
{
    /// <summary>GET /v0/shop/{shopCode}/schedule-setting.</summary>
    public class ShopScheduleSettingResponse
    {
    }

    /// <summary>PUT /v0/shop/{shopCode}/schedule-setting.</summary>
    public class PutShopScheduleSettingRequest
    {
    }
}
