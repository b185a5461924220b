/*
 * Carries one order's full detail as deserialized by Newtonsoft.Json and derives display text from
 * it. Raw fields are filled by JSON name through their JsonProperty attributes, and the View and
 * Is members compute their result on every read, with no caching. Status-dependent times come from
 * OrderLogs through GetTimestampForStatus, and the boolean status flags compare against the
 * English labels from GetOrderStatus. Values based on DateTime.Now, such as the elapsed-minute
 * text, change from one read to the next.
 */
using Newtonsoft.Json;

namespace PosAgent.Models.Order
{
    /// <summary>
    /// 주문 상세 정보 응답 모델
    /// </summary>
    public class OrderDetailResponse
    {
        /// <summary>
        /// 주문 번호
        /// </summary>
        [JsonProperty("orderNo")]
        public string OrderNo { get; set; } = string.Empty;

        /// <summary>
        /// 매장 ID
        /// </summary>
        [JsonProperty("shopId")]
        public string ShopId { get; set; } = string.Empty;

        /// <summary>
        /// 매장 코드
        /// </summary>
        [JsonProperty("shopCode")]
        public string ShopCode { get; set; } = string.Empty;

        /// <summary>
        /// 매장명
        /// </summary>
        [JsonProperty("shopName")]
        public string ShopName { get; set; } = string.Empty;

        /// <summary>
        /// 매장 주문 번호
        /// </summary>
        [JsonProperty("shopOrderNo")]
        public long ShopOrderNo { get; set; }

        /// <summary>
        /// 표시될 주문 번호
        /// </summary>
        [JsonProperty("displayOrderNo")]
        public long DisplayOrderNo { get; set; }

        /// <summary>
        /// 결제 방식
        /// </summary>
        [JsonProperty("paymentMethod")]
        public string PaymentMethod { get; set; } = string.Empty;

        /// <summary>
        /// 주문 상태
        /// </summary>
        [JsonProperty("orderStatus")]
        public string OrderStatus { get; set; } = string.Empty;

        /// <summary>
        /// 결제 상태
        /// </summary>
        [JsonProperty("paymentStatus")]
        public string PaymentStatus { get; set; } = string.Empty;

        /// <summary>
        /// 주문 유형 (IN_SHOP, TAKE_OUT)
        /// </summary>
        [JsonProperty("orderType")]
        public string OrderType { get; set; } = string.Empty;

        /// <summary>
        /// 주문명
        /// </summary>
        [JsonProperty("orderName")]
        public string OrderName { get; set; } = string.Empty;

        /// <summary>
        /// 총 금액
        /// </summary>
        [JsonProperty("totalAmount")]
        public decimal TotalAmount { get; set; }

        /// <summary>
        /// 결제 금액
        /// </summary>
        [JsonProperty("paymentAmount")]
        public decimal PaymentAmount { get; set; }

        /// <summary>
        /// 총 할인 금액
        /// </summary>
        [JsonProperty("totalDiscount")]
        public decimal TotalDiscount { get; set; }

        /// <summary>
        /// 주문 라인 정보
        /// </summary>
        [JsonProperty("orderLines")]
        public List<OrderLineDetail> OrderLines { get; set; } = new List<OrderLineDetail>();

        /// <summary>
        /// 할인 정보
        /// </summary>
        [JsonProperty("orderDiscounts")]
        public List<OrderDiscountDetail> OrderDiscounts { get; set; } = new List<OrderDiscountDetail>();

        /// <summary>
        /// 주문 메모
        /// </summary>
        [JsonProperty("note")]
        public string? Note { get; set; }

        /// <summary>
        /// 픽업 시간
        /// </summary>
        [JsonProperty("pickupTime")]
        public int? PickupTime { get; set; }

        /// <summary>
        /// 준비 시간
        /// </summary>
        [JsonProperty("readyTime")]
        public int? ReadyTime { get; set; }

        /// <summary>
        /// 사용자 ID
        /// </summary>
        [JsonProperty("userId")]
        public string UserId { get; set; } = string.Empty;

        /// <summary>
        /// 사용자 닉네임
        /// </summary>
        [JsonProperty("userNickname")]
        public string UserNickname { get; set; } = string.Empty;

        /// <summary>
        /// 사용자 바코드
        /// </summary>
        [JsonProperty("userBarcode")]
        public string UserBarcode { get; set; } = string.Empty;

        /// <summary>
        /// 사용자 전화번호
        /// </summary>
        [JsonProperty("userPhone")]
        public string UserPhone { get; set; } = string.Empty;

        /// <summary>
        /// 총 수량
        /// </summary>
        [JsonProperty("totalQty")]
        public int TotalQty { get; set; }

        /// <summary>
        /// 획득한 스탬프 수
        /// </summary>
        [JsonProperty("stampsEarned")]
        public int StampsEarned { get; set; }

        /// <summary>
        /// 획득한 포인트 수
        /// </summary>
        [JsonProperty("pointsEarned")]
        public int PointsEarned { get; set; }

        /// <summary>
        /// 주문 생성 시간
        /// </summary>
        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// 주문 로그 정보
        /// </summary>
        [JsonProperty("orderLogs")]
        public List<OrderLogDetail> OrderLogs { get; set; } = new List<OrderLogDetail>();

        /// <summary>
        /// 사업자 번호
        /// </summary>
        [JsonProperty("bizNum")]
        public string? BizNum { get; set; }

        /// <summary>
        /// 업체명
        /// </summary>
        [JsonProperty("ownerName")]
        public string? OwnerName { get; set; }

        /// <summary>
        /// 가게 주소
        /// </summary>
        [JsonProperty("shopAddress")]
        public string? ShopAddress { get; set; }

        /// <summary>
        /// 카드 번호
        /// </summary>
        [JsonProperty("cardNo")]
        public string? CardNo { get; set; }

        /// <summary>
        /// 카드명
        /// </summary>
        [JsonProperty("cardName")]
        public string? CardName { get; set; }

        /// <summary>
        /// 결제 번호
        /// </summary>
        [JsonProperty("approvalNo")]
        public string? ApprovalNo { get; set; }

        /// <summary>
        /// 주문 출처
        /// </summary>
        [JsonProperty("orderSource")]
        public string? OrderSource { get; set; }

        /// <summary>
        /// Zero-pads the display number to at least four digits, so 7 gives "0007" and 12345 stays
        /// "12345".
        /// </summary>
        public string ViewSimpleId => $"{DisplayOrderNo:D4}";

        /// <summary>
        /// Only "IN_SHOP" maps to "Dine-in"; "TAKE_OUT", an empty string and any unknown type all
        /// fall back to "To-go".
        /// </summary>
        public string ViewTakeType =>
            OrderType switch
            {
                "IN_SHOP" => "Dine-in",
                "TAKE_OUT" => "To-go",
                _ => "To-go"
            };

        /// <summary>
        /// Combines take type and padded number, for example OrderType "IN_SHOP" with
        /// DisplayOrderNo 7 gives "Dine-in 0007".
        /// </summary>
        public string ViewOrderNo => $"{ViewTakeType} {ViewSimpleId}";

        /// <summary>
        /// OrderSource is nullable and goes straight to OrderChannel.GetLabel, whose result becomes
        /// the channel prefix in ViewOrderWhereNo.
        /// </summary>
        public string ViewOrderWhere => OrderChannel.GetLabel(OrderSource);

        /// <summary>
        /// Produces the channel label, take type and padded number separated by spaces, for example
        /// "&lt;label&gt; To-go 0042" for a TAKE_OUT order numbered 42.
        /// </summary>
        public string ViewOrderWhereNo => $"{ViewOrderWhere} {ViewTakeType} {ViewSimpleId}";

        /// <summary>
        /// Unknown codes pass through unchanged, so an empty OrderStatus yields an empty label. The
        /// IsView flags below compare against these exact English strings, so a label edited here
        /// must also be edited there.
        /// </summary>
        public string GetOrderStatus()
        {
            switch (OrderStatus)
            {
                case "NEW":
                    return "New";
                case "PREPARING":
                    return "Preparing";
                case "READY":
                    return "Ready";
                case "DONE":
                    return "Picked Up";
                case "CANCELLED":
                    return "Cancelled";
                default:
                    return OrderStatus;
            }
        }

        /// <summary>
        /// Returns the CreatedAt of the first log in list order whose ToStatus equals the given
        /// code by exact string comparison. If a status appears twice, the earlier-listed entry
        /// wins. A null OrderLogs or no match yields null.
        /// </summary>
        public DateTime? GetTimestampForStatus(string status)
        {
            var log = OrderLogs?.FirstOrDefault(entry => entry.ToStatus == status);
            return log?.CreatedAt;
        }

        /// <summary>
        /// N0 formats with group separators and no decimals in the current culture, so 1234m
        /// becomes "¥1,234" where the group separator is a comma.
        /// </summary>
        public string ViewTotalOrderPrice => $"¥{TotalAmount.ToString("N0")}";

        public string ViewTotalPayPrice => $"¥{PaymentAmount.ToString("N0")}";

        public DateTime OrderDate => CreatedAt;

        /// <summary>
        /// Uses a 24-hour clock, so a 14:05 creation time shows as "14:05" with no date.
        /// </summary>
        public string ViewOrderTime => OrderDate.ToString("HH:mm");

        public string ViewOrderFullTime => $"{OrderDate.ToString("yy.MM.dd HH:mm")}";

        /// <summary>
        /// For PREPARING, the time of the PREPARING log plus ReadyTime minutes is shown; a log at
        /// 10:05 with ReadyTime 15 gives "10:20", and a null ReadyTime adds nothing. For READY, the
        /// READY log time is shown. A missing log makes the arm null, which the trailing ?? turns
        /// into an empty string, as it does for every other status.
        /// </summary>
        public string ViewReadyTime =>
            OrderStatus switch
            {
                "PREPARING" => GetTimestampForStatus("PREPARING")?.AddMinutes(ReadyTime ?? 0).ToString("HH:mm"),
                "READY" => GetTimestampForStatus("READY")?.ToString("HH:mm"),
                _ => string.Empty,
            } ?? string.Empty;

        /// <summary>
        /// Only a strictly positive discount counts, so zero or a negative TotalDiscount gives
        /// false.
        /// </summary>
        public bool HasViewDiscount =>
            TotalDiscount > 0;

        public string ViewPaymentMethod =>
            PaymentMethod switch
            {
                "CREDIT_CARD" => "Credit Card",
                "PREPAID_CARD" => "Prepaid Card",
                _ => PaymentMethod
            };

        /// <summary>
        /// A null Note makes Trim produce null, which IsNullOrWhiteSpace treats as empty, so this
        /// is true whenever ViewOrderMemo would be an empty string.
        /// </summary>
        public bool IsWhiteSpaceViewOrderMemo =>
            string.IsNullOrWhiteSpace(Note?.Trim());

        /// <summary>
        /// Trims surrounding whitespace and maps null to an empty string, so bindings never receive
        /// null.
        /// </summary>
        public string ViewOrderMemo => Note?.Trim() ?? string.Empty;

        /// <summary>
        /// These flags test the translated label rather than the raw code, so an unmapped raw
        /// status matches none of them.
        /// </summary>
        public bool IsViewNewOrder => GetOrderStatus() == "New";

        public bool IsViewPickupInProgress => GetOrderStatus() == "Preparing";

        public bool IsViewPickupRequested => GetOrderStatus() == "Ready";

        public bool IsViewCompleted => GetOrderStatus() == "Picked Up";

        public bool IsViewCancelledOrder => GetOrderStatus() == "Cancelled";

        public string ViewCanceledDateReason
        {
            get
            {
                // Uses the first CANCELLED log entry; with no such entry the text is empty, and
                // otherwise the date is formatted as yy.MM.dd followed by the fixed reason text.
                var cancelTime = GetTimestampForStatus("CANCELLED");
                return cancelTime.HasValue ? $"{cancelTime.Value.ToString("yy.MM.dd")} Cancelled by Customer" : string.Empty;
            }
        }

        /// <summary>
        /// 거절 관련 정보 (지원하지 않음)
        /// </summary>
        public bool IsViewRejectedOrder => false;

        /// <summary>
        /// Shows the DONE log time as HH:mm, or an empty string when no DONE entry exists.
        /// </summary>
        public string ViewOrderCompletedTime => GetTimestampForStatus("DONE")?.ToString("HH:mm") ?? string.Empty;

        /// <summary>
        /// Shows the first CANCELLED log time as HH:mm, or an empty string when there is none.
        /// </summary>
        public string ViewCancelledTime => GetTimestampForStatus("CANCELLED")?.ToString("HH:mm") ?? string.Empty;

        public string ViewPickedUpExpectedPassedTime
        {
            get
            {
                var preparing = GetTimestampForStatus("PREPARING");
                // Without a PREPARING log there is no start point for the schedule, so the text is
                // empty.
                if (!preparing.HasValue)
                {
                    return string.Empty;
                }

                // The scheduled ready moment is the PREPARING time plus ReadyTime minutes, for
                // example 10:05 plus 15 gives 10:20; a null ReadyTime leaves it at 10:05.
                var scheduledTime = preparing.Value.AddMinutes(ReadyTime ?? 0);
                // Because DateTime.Now is read here, the text changes over time and is only
                // current as of each read.
                var minuteDiffResult = OrderTimeHelper.MinuteDiff(scheduledTime, DateTime.Now);

                // A negative difference is shown as "ago" and zero or positive as "over", in both
                // cases with the absolute value, so -3 gives "3m ago" and 4 gives "4m over".
                if (minuteDiffResult < 0)
                {
                    return ($"{(Math.Abs(minuteDiffResult))}m ago");
                }
                else
                {
                    return ($"{(Math.Abs(minuteDiffResult))}m over");
                }
            }
        }

        /// <summary>
        /// 취소 이유
        /// </summary>
        public string ViewCancelledReason => string.Empty;

        /// <summary>
        /// Returns a constant empty string; no order data feeds it.
        /// </summary>
        public string ViewPickupFullTimeStatus => string.Empty;

        /// <summary>
        /// Each delivery flag here is a constant false, so any view bound to them never shows a
        /// delivery state for this model.
        /// </summary>
        public bool IsViewDelivering => false;
        public bool IsViewDeliveryFinding => false;
        public bool IsViewDeliveryAllocated => false;
        public bool IsViewDeliveryPickedup => false;
        public bool IsViewDeliveryCompleted => false;

        /// <summary>
        /// The delivery texts from here to the end are constant empty strings regardless of the
        /// order's fields.
        /// </summary>
        public string ViewDeliveryStatus => string.Empty;

        public string ViewDeliveryAllocatedTime => string.Empty;

        public string ViewDeliveryPickedUpExpectedTime => string.Empty;

        public string ViewDeliveryPickedUpTime => string.Empty;
        public string ViewDeliveryCreatedTime => string.Empty;
    }
}
