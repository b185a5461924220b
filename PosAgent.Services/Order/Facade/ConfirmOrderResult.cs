namespace PosAgent.Services.Order.Facade;

/// <summary>
/// 주문 접수 결과.
/// </summary>
public class ConfirmOrderResult
{
    /// <summary>접수 성공 여부.</summary>
    public bool Success { get; set; }

    /// <summary>최소주문 미달 Pickup 여부.</summary>
    public bool DeliveryUnderMinimumPickup { get; set; }

    /// <summary>결과 메시지.</summary>
    public string Message { get; set; } = string.Empty;
}
