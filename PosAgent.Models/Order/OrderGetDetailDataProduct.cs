using Newtonsoft.Json;

namespace PosAgent.Models.Order;

/// <summary>
/// One product line of an order detail, carrying both order and delivery identifiers plus its
/// options and coupons.
/// </summary>
public class OrderGetDetailDataProduct
{
    /// <summary>
    /// 주문번호 - 주문ID
    /// </summary>
    [JsonProperty("orderId")]
    public string OrderId { get; set; } = string.Empty;

    /// <summary>
    /// 주문번호 - 배달ID
    /// </summary>
    [JsonProperty("deliveryId")]
    public string DeliveryId { get; set; } = string.Empty;

    /// <summary>
    /// 주문상품 내역 ID
    /// </summary>
    [JsonProperty("orderDetailId")]
    public string OrderDetailId { get; set; } = string.Empty;

    /// <summary>
    /// 배달상품 내역 ID
    /// </summary>
    [JsonProperty("deliveryDetailId")]
    public string DeliveryDetailId { get; set; } = string.Empty;

    /// <summary>
    /// 판매상품ID
    /// </summary>
    [JsonProperty("productId")]
    public string ProductId { get; set; } = string.Empty;

    /// <summary>
    /// 판매상품 이름
    /// </summary>
    [JsonProperty("productName")]
    public string ProductName { get; set; } = string.Empty;

    /// <summary>
    /// 판매상품 가격
    /// </summary>
    [JsonProperty("productPrice")]
    public int ProductPrice { get; set; }

    /// <summary>
    /// 판매상품 총 지불 가격
    /// </summary>
    [JsonProperty("payPrice")]
    public int PayPrice { get; set; }

    /// <summary>
    /// 판매상품 할인 가격
    /// </summary>
    [JsonProperty("discountPrice")]
    public string DiscountPrice { get; set; } = string.Empty;

    /// <summary>
    /// 판매상품 주문 수량
    /// </summary>
    [JsonProperty("orderCount")]
    public int OrderCount { get; set; }

    /// <summary>
    /// 판매상품 배달 수량
    /// </summary>
    [JsonProperty("deliveryCount")]
    public int DeliveryCount { get; set; }

    /// <summary>
    /// 판매상품 옵션 목록
    /// </summary>
    [JsonProperty("optionProductList")]
    public List<OrderGetDetailDataProductOption> OptionProductList { get; set; } = new();

    /// <summary>
    /// 주문 판매상품 쿠폰 목록
    /// </summary>
    [JsonProperty("coupon")]
    public List<OrderGetDetailDataCoupon> Coupon { get; set; } = new();

    public bool IsDeliveryOrder()
    {
        // A line counts as a delivery line only when DeliveryId is non-empty; null and "" both
        // mean a pickup line.
        return !string.IsNullOrEmpty(DeliveryId);
    }

    public string ViewItemName => ProductName;

    /// <summary>
    /// Delivery lines show the delivery count and pickup lines the order count, so the quantity
    /// follows IsDeliveryOrder rather than either field alone.
    /// </summary>
    public string ViewItemQuantity => $"x{(IsDeliveryOrder() ? DeliveryCount : OrderCount)}";

    /// <summary>
    /// ProductPrice is already an int, so the parse always succeeds and the result is ProductPrice
    /// with thousands separators, e.g. 12000 becomes "12,000원".
    /// </summary>
    public string ViewItemTotalPrice => $"{(int.TryParse(ProductPrice.ToString(), out var totalPrice) ? totalPrice.ToString("N0") : ProductPrice)}원";

    /// <summary>
    /// Empty when there are no options; otherwise one "ㄴ " prefix followed by every option joined
    /// with ", ".
    /// </summary>
    public string ViewItemOptionInfo =>
    OptionProductList == null || !OptionProductList.Any()
        ? string.Empty
        : "ㄴ " + string.Join(", ", OptionProductList.Select(opt =>
        {
            // A numeric price is shown with separators, e.g. "1500" gives "Name (+1,500)", and a
            // zero price shows the name alone.
            if (int.TryParse(opt.OptionProductPrice, out int price))
            {
                return price == 0
                    ? opt.OptionProductName ?? ""
                    : $"{opt.OptionProductName} (+{price:N0})";
            }
            else
            {
                // A price that does not parse as an int is shown as the raw text, and only the
                // exact text "0" is treated as free.
                return opt.OptionProductPrice == "0"
                    ? opt.OptionProductName ?? ""
                    : $"{opt.OptionProductName} (+{opt.OptionProductPrice})";
            }
        }));

}

public class OrderGetDetailDataProductOption
{
    /// <summary>
    /// 판매상품 옵션 ID
    /// </summary>
    [JsonProperty("optionProductId")]
    public string OptionProductId { get; set; } = string.Empty;

    /// <summary>
    /// 판매상품 옵션 가격
    /// </summary>
    [JsonProperty("optionProductPrice")]
    public string OptionProductPrice { get; set; } = string.Empty;

    /// <summary>
    /// 판매상품 옵션 이름
    /// </summary>
    [JsonProperty("optionProductName")]
    public string OptionProductName { get; set; } = string.Empty;

    /// <summary>
    /// 판매상품 옵션 수량
    /// </summary>
    [JsonProperty("optionProductCount")]
    public string OptionProductCount { get; set; } = string.Empty;
}

public class OrderGetDetailDataCoupon
{
    /// <summary>
    /// 쿠폰 ID
    /// </summary>
    [JsonProperty("coupon_id")]
    public string CouponId { get; set; } = string.Empty;

    /// <summary>
    /// 쿠폰명
    /// </summary>
    [JsonProperty("coupon_name")]
    public string CouponName { get; set; } = string.Empty;

    /// <summary>
    /// 쿠폰 할인 금액
    /// </summary>
    [JsonProperty("coupon_discount")]
    public int CouponDiscount { get; set; }

    public string ViewCouponName {
        get
        {
            // A whitespace-only name is shown as empty rather than as blank spaces.
            if (!string.IsNullOrWhiteSpace(CouponName))
            {
                return CouponName;
            }
            else
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// CouponDiscount is an int, so the parse always succeeds; 3000 is shown as "-3,000원" with the
    /// minus sign added here.
    /// </summary>
    public string ViewCouponDiscountAmount => $"-{(int.TryParse(CouponDiscount.ToString(), out var priceResult) ? priceResult.ToString("N0") : CouponDiscount)}원";
}
