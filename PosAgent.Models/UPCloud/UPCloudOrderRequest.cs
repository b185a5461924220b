/*
 * Describes an order sent to the UP Cloud service and its reply. One UPCloudOrderRequest holds
 * order-level keys, table and call info, money totals and the order time. It also lists
 * UPCloudItem rows, each with its own topping and set option lists, and UPCloudPayment rows
 * describing how the order was paid. JSON keys here are PascalCase, matching the property names,
 * unlike the camelCase keys of the other models. UPCloudOrderResponse returns a numeric result
 * code and a message.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace PosAgent.Models.UPCloud;

#region UP Cloud 주문 접수 요청 Class
/// <summary>
/// UP Cloud 주문 접수 요청 Class
/// 영수증 ID 별로 번호표 출력이 모여있음
/// 번호표별로 응답이 들아옴
/// </summary>
public class UPCloudOrderRequest
{
    /// <summary>
    /// Starts empty and is sent empty unless the caller sets it.
    /// </summary>
    [JsonProperty("OrderKey")]
    public string OrderKey { get; set; } = string.Empty;

    [JsonProperty("OrderType")]
    public string OrderType { get; set; } = string.Empty;
    
    [JsonProperty("TableCode")]
    public string TableCode { get; set; } = string.Empty;
    
    [JsonProperty("TableName")]
    public string TableName { get; set; } = string.Empty;
    
    /// <summary>
    /// Defaults to one guest when the caller does not set it.
    /// </summary>
    [JsonProperty("CustomerCount")]
    public int CustomerCount { get; set; } = 1;
    
    /// <summary>
    /// Call number and mobile number are strings, so leading zeros are kept exactly as given.
    /// </summary>
    [JsonProperty("CallNumber")]
    public string CallNumber { get; set; } = string.Empty;
    
    [JsonProperty("CallMobileNumber")]
    public string CallMobileNumber { get; set; } = string.Empty;
    
    /// <summary>
    /// TotalAmount, Amount, VAT, DiscountAmount and PaymentAmount are independent decimals, and
    /// this class does not derive any of them from the others.
    /// </summary>
    [JsonProperty("TotalAmount")]
    public decimal TotalAmount { get; set; }
    
    [JsonProperty("Amount")]
    public decimal Amount { get; set; }
    
    [JsonProperty("VAT")]
    public decimal VAT { get; set; }
    
    [JsonProperty("DiscountAmount")]
    public decimal DiscountAmount { get; set; }
    
    [JsonProperty("PaymentAmount")]
    public decimal PaymentAmount { get; set; }
    
    /// <summary>
    /// Serialized with Newtonsoft's default DateTime handling, since no converter or format is set
    /// on the property.
    /// </summary>
    [JsonProperty("OrderDateTime")]
    public DateTime OrderDateTime { get; set; }
    
    [JsonProperty("ItemList")]
    public List<UPCloudItem> ItemList { get; set; } = new List<UPCloudItem>();
    
    [JsonProperty("PaymentList")]
    public List<UPCloudPayment> PaymentList { get; set; } = new List<UPCloudPayment>();
}

/// <summary>
/// UP Cloud 아이템 (메뉴)
/// </summary>
public class UPCloudItem
{
    [JsonProperty("ItemCode")]
    public string ItemCode { get; set; } = string.Empty;
    
    [JsonProperty("ItemName")]
    public string ItemName { get; set; } = string.Empty;
    
    /// <summary>
    /// Each item is sent with type 0, sub type X and discount type 0 unless the caller sets other
    /// codes.
    /// </summary>
    [JsonProperty("ItemType")]
    public string ItemType { get; set; } = "0";
    
    [JsonProperty("SubType")]
    public string SubType { get; set; } = "X";
    
    [JsonProperty("DiscountType")]
    public string DiscountType { get; set; } = "0";
    
    /// <summary>
    /// Price and AddPrice are kept apart from TotalAmount and DiscountAmount, and this class does
    /// not compute the item total from them.
    /// </summary>
    [JsonProperty("Price")]
    public decimal Price { get; set; }
    
    [JsonProperty("AddPrice")]
    public decimal AddPrice { get; set; }
    
    /// <summary>
    /// Quantity is decimal rather than int, so fractional quantities serialize as given.
    /// </summary>
    [JsonProperty("Quantity")]
    public decimal Quantity { get; set; }
    
    [JsonProperty("DiscountAmount")]
    public decimal DiscountAmount { get; set; }
    
    [JsonProperty("TotalAmount")]
    public decimal TotalAmount { get; set; }
    
    /// <summary>
    /// Each item carries its own order time, separate from the order-level OrderDateTime.
    /// </summary>
    [JsonProperty("OrderDateTime")]
    public DateTime OrderDateTime { get; set; }
    
    /// <summary>
    /// Both option lists start empty, so an item without toppings or set parts sends empty arrays
    /// rather than null.
    /// </summary>
    [JsonProperty("ToppingOptionList")]
    public List<UPCloudToppingOption> ToppingOptionList { get; set; } = new List<UPCloudToppingOption>();
    
    [JsonProperty("SetOptionList")]
    public List<UPCloudSetOption> SetOptionList { get; set; } = new List<UPCloudSetOption>();
}

/// <summary>
/// UP Cloud 토핑 옵션
/// </summary>
public class UPCloudToppingOption
{
    [JsonProperty("GroupCode")]
    public string GroupCode { get; set; } = string.Empty;
    
    [JsonProperty("UnitCode")]
    public string UnitCode { get; set; } = string.Empty;
    
    [JsonProperty("UnitName")]
    public string UnitName { get; set; } = string.Empty;
    
    [JsonProperty("Price")]
    public decimal Price { get; set; }
    
    [JsonProperty("Quantity")]
    public decimal Quantity { get; set; }
    
    /// <summary>
    /// Sent as an int exactly as set; this class does no sorting by it.
    /// </summary>
    [JsonProperty("SortNumber")]
    public int SortNumber { get; set; }
}

/// <summary>
/// UP Cloud 세트 옵션
/// </summary>
public class UPCloudSetOption
{
    /// <summary>
    /// A set part carries only a code, name, level, price and quantity, with no nested options of
    /// its own.
    /// </summary>
    [JsonProperty("ItemCode")]
    public string ItemCode { get; set; } = string.Empty;
    
    [JsonProperty("ItemName")]
    public string ItemName { get; set; } = string.Empty;
    
    [JsonProperty("SubLevel")]
    public int SubLevel { get; set; }
    
    [JsonProperty("Price")]
    public decimal Price { get; set; }
    
    [JsonProperty("Quantity")]
    public decimal Quantity { get; set; }
}

/// <summary>
/// UP Cloud 결제 수단
/// </summary>
public class UPCloudPayment
{
    [JsonProperty("PaymentCode")]
    public string PaymentCode { get; set; } = string.Empty;
    
    [JsonProperty("PaymentName")]
    public string PaymentName { get; set; } = string.Empty;
    
    /// <summary>
    /// The cash receipt flag is false unless set.
    /// </summary>
    [JsonProperty("IsCashReceipt")]
    public bool IsCashReceipt { get; set; }
    
    [JsonProperty("CardNumber")]
    public string CardNumber { get; set; } = string.Empty;
    
    [JsonProperty("ApprovalDateTime")]
    public DateTime ApprovalDateTime { get; set; }
    
    [JsonProperty("ApprovalNumber")]
    public string ApprovalNumber { get; set; } = string.Empty;
    
    [JsonProperty("PaymentAmount")]
    public decimal PaymentAmount { get; set; }
    
    [JsonProperty("Vat")]
    public decimal Vat { get; set; }
    
    [JsonProperty("FreeAmount")]
    public decimal FreeAmount { get; set; }
    
    /// <summary>
    /// Sent as the string 0 unless the caller sets another value.
    /// </summary>
    [JsonProperty("InstallmentPeriod")]
    public string InstallmentPeriod { get; set; } = "0";
    
    [JsonProperty("BusinessNumber")]
    public string BusinessNumber { get; set; } = string.Empty;
    
    [JsonProperty("MerchantNumber")]
    public string MerchantNumber { get; set; } = string.Empty;
    
    [JsonProperty("TerminalID")]
    public string TerminalID { get; set; } = string.Empty;
    
    [JsonProperty("DeviceID")]
    public string DeviceID { get; set; } = string.Empty;
    
    [JsonProperty("TransactionID")]
    public string TransactionID { get; set; } = string.Empty;
    
    [JsonProperty("IssuerCode")]
    public string IssuerCode { get; set; } = string.Empty;
    
    [JsonProperty("IssuerName")]
    public string IssuerName { get; set; } = string.Empty;
    
    [JsonProperty("AcquirerCode")]
    public string AcquirerCode { get; set; } = string.Empty;
    
    [JsonProperty("AcquirerName")]
    public string AcquirerName { get; set; } = string.Empty;
    
    /// <summary>
    /// The ten extension strings default to empty rather than null, so all of them are written out
    /// on every request, even when unused.
    /// </summary>
    [JsonProperty("ExtendField1")]
    public string ExtendField1 { get; set; } = string.Empty;
    
    [JsonProperty("ExtendField2")]
    public string ExtendField2 { get; set; } = string.Empty;
    
    [JsonProperty("ExtendField3")]
    public string ExtendField3 { get; set; } = string.Empty;
    
    [JsonProperty("ExtendField4")]
    public string ExtendField4 { get; set; } = string.Empty;
    
    [JsonProperty("ExtendField5")]
    public string ExtendField5 { get; set; } = string.Empty;
    
    [JsonProperty("ExtendField6")]
    public string ExtendField6 { get; set; } = string.Empty;
    
    [JsonProperty("ExtendField7")]
    public string ExtendField7 { get; set; } = string.Empty;
    
    [JsonProperty("ExtendField8")]
    public string ExtendField8 { get; set; } = string.Empty;
    
    [JsonProperty("ExtendField9")]
    public string ExtendField9 { get; set; } = string.Empty;
    
    [JsonProperty("ExtendField10")]
    public string ExtendField10 { get; set; } = string.Empty;
}

/// <summary>
/// UP Cloud 주문 접수 응답
/// </summary>
public class UPCloudOrderResponse
{
    /// <summary>
    /// An int code; which values mean success is not set in this class.
    /// </summary>
    [JsonProperty("ResultCode")]
    public int ResultCode { get; set; }
    
    [JsonProperty("ResultMessage")]
    public string ResultMessage { get; set; } = string.Empty;
}
#endregion
