/*
 * Defines the JSON bodies for changing an order's status and for cancelling it, a paged order-list
 * response, and the per-order summary shown in that list. GetOrdersResponse pairs the OrderSummary
 * items in Content with paging flags in SliceInfo. OrderSummary reads its status from the "status"
 * key and keeps amounts as long, then derives display strings and grouping predicates on each
 * read. The predicates sort orders into new, in-progress, pickup and completed groups by comparing
 * the English labels from GetOrderStatus. Its time lookups scan OrderLogs in list order.
 */
using Newtonsoft.Json;

namespace PosAgent.Models.Order
{
    /// <summary>
    /// 주문 상태 변경 요청 모델
    /// </summary>
    public class UpdateOrderStatusRequest
    {
        /// <summary>
        /// 동작 (ACCEPT, REJECT, STATUS_CHANGE)
        /// </summary>
        [JsonProperty("action")]
        public string Action { get; set; } = string.Empty;

        /// <summary>
        /// 준비 시간 (분)
        /// </summary>
        [JsonProperty("readyTime")]
        public int? ReadyTime { get; set; }
    }

    /// <summary>
    /// 주문 취소 요청 모델
    /// </summary>
    public class CancelOrderRequest
    {
        /// <summary>
        /// 동작
        /// </summary>
        [JsonProperty("action")]
        public string Action { get; set; } = string.Empty;

        /// <summary>
        /// 취소 이유
        /// </summary>
        [JsonProperty("reason")]
        public string Reason { get; set; } = string.Empty;

        /// <summary>
        /// 고객에게 전달할 메시지
        /// </summary>
        [JsonProperty("message")]
        public string? Message { get; set; }
    }

    /// <summary>
    /// 주문 목록 응답 모델
    /// </summary>
    public class GetOrdersResponse
    {
        /// <summary>
        /// 주문 목록
        /// </summary>
        [JsonProperty("content")]
        public List<OrderSummary> Content { get; set; } = new List<OrderSummary>();

        /// <summary>
        /// 페이지 정보
        /// </summary>
        [JsonProperty("slice")]
        public SliceInfo Slice { get; set; } = new SliceInfo();
    }

    /// <summary>
    /// 주문 요약 정보 모델 (주문 목록용)
    /// </summary>
    public class OrderSummary
    {
        /// <summary>
        /// 프로젝트 ID
        /// </summary>
        [JsonProperty("projectId")]
        public string ProjectId { get; set; } = string.Empty;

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
        /// 사용자 ID
        /// </summary>
        [JsonProperty("userId")]
        public string UserId { get; set; } = string.Empty;

        /// <summary>
        /// 사용자 바코드
        /// </summary>
        [JsonProperty("userBarcode")]
        public string UserBarcode { get; set; } = string.Empty;

        /// <summary>
        /// 사용자 이름
        /// </summary>
        [JsonProperty("userName")]
        public string UserName { get; set; } = string.Empty;

        /// <summary>
        /// 사용자 연락처
        /// </summary>
        [JsonProperty("userContact")]
        public string UserContact { get; set; } = string.Empty;

        /// <summary>
        /// 주문 번호
        /// </summary>
        [JsonProperty("orderNo")]
        public string OrderNo { get; set; } = string.Empty;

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
        /// 주문 상태
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; } = string.Empty;

        /// <summary>
        /// 결제 상태
        /// </summary>
        [JsonProperty("paymentStatus")]
        public string PaymentStatus { get; set; } = string.Empty;

        /// <summary>
        /// 결제 방식
        /// </summary>
        [JsonProperty("paymentMethod")]
        public string PaymentMethod { get; set; } = string.Empty;

        /// <summary>
        /// 총 금액
        /// </summary>
        [JsonProperty("totalAmount")]
        public long TotalAmount { get; set; }

        /// <summary>
        /// 총 할인 금액
        /// </summary>
        [JsonProperty("totalDiscount")]
        public long TotalDiscount { get; set; }

        /// <summary>
        /// 총 수량
        /// </summary>
        [JsonProperty("totalQty")]
        public int TotalQty { get; set; }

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
        /// 결제 금액
        /// </summary>
        [JsonProperty("paymentAmount")]
        public long PaymentAmount { get; set; }

        /// <summary>
        /// 주문 메모
        /// </summary>
        [JsonProperty("note")]
        public string? Note { get; set; }

        /// <summary>
        /// 주문 생성 시간
        /// </summary>
        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// 주문 로그 목록
        /// </summary>
        [JsonProperty("orderLogs")]
        public List<OrderLogDetail> OrderLogs { get; set; } = new List<OrderLogDetail>();

        /// <summary>
        /// 주문 출처
        /// </summary>
        [JsonProperty("orderSource")]
        public string? OrderSource { get; set; }

        /// <summary>
        /// Zero-pads the display number to at least four digits, so 42 gives "0042".
        /// </summary>
        public string ViewSimpleId => $"{DisplayOrderNo:D4}";

        /// <summary>
        /// Anything other than "IN_SHOP", including empty or unknown codes, is shown as "To-go".
        /// </summary>
        public string ViewTakeType =>
            OrderType switch
            {
                "IN_SHOP" => "Dine-in",
                "TAKE_OUT" => "To-go",
                _ => "To-go"
            };

        /// <summary>
        /// For example, a TAKE_OUT order numbered 42 gives "To-go 0042".
        /// </summary>
        public string ViewOrderNo => $"{ViewTakeType} {ViewSimpleId}";

        /// <summary>
        /// The nullable OrderSource is handed to OrderChannel.GetLabel unchanged, and its result
        /// prefixes ViewOrderWhereNo.
        /// </summary>
        public string ViewOrderWhere => OrderChannel.GetLabel(OrderSource);

        public string ViewOrderWhereNo => $"{ViewOrderWhere} {ViewTakeType} {ViewSimpleId}";

        /// <summary>
        /// ViewPaymentTime and ViewOrderFullTime both format CreatedAt through this property.
        /// </summary>
        public DateTime OrderDate => CreatedAt;

        /// <summary>
        /// Uses a four-digit year, unlike ViewOrderFullTime, which uses two digits.
        /// </summary>
        public string ViewPaymentTime => $"Paid at {OrderDate.ToString("yyyy.MM.dd HH:mm")}";

        /// <summary>
        /// Formats the long total with group separators and no decimals, so 15000 becomes "¥15,000"
        /// where the group separator is a comma.
        /// </summary>
        public string ViewTotalOrderPrice => $"¥{TotalAmount.ToString("N0")}";

        /// <summary>
        /// Only a quantity of exactly 1 takes the singular, so 1 gives "1 Item", 0 gives "0 Items"
        /// and 1200 gives "1,200 Items".
        /// </summary>
        public string ViewTotalOrderCount => $"{(TotalQty == 1 ? $"{(TotalQty.ToString("N0"))} Item" : $"{(TotalQty).ToString("N0")} Items")}";

        /// <summary>
        /// The minus sign is always prepended, so a zero discount still reads "-¥0".
        /// </summary>
        public string ViewDiscountAmount => $"-¥{TotalDiscount.ToString("N0")}";

        public string ViewOrderFullTime => $"{OrderDate.ToString("yy.MM.dd HH:mm")}";

        /// <summary>
        /// For PREPARING, ReadyTime minutes are added to the PREPARING log time, so 12:30 plus 20
        /// shows "12:50". For READY, the READY log time is shown. A missing log or any other status
        /// yields an empty string.
        /// </summary>
        public string ViewReadyTime =>
            Status switch
            {
                "PREPARING" => GetTimestampForStatus("PREPARING")?.AddMinutes(ReadyTime ?? 0).ToString("HH:mm"),
                "READY" => GetTimestampForStatus("READY")?.ToString("HH:mm"),
                _ => string.Empty,
            } ?? string.Empty;

        public string ViewPassedMinute
        {
            get
            {
                // Finished pickups show no elapsed time.
                if (Status == "DONE")
                {
                    return string.Empty;
                }

                // A preparing order is measured against its scheduled ready moment, the PREPARING
                // log time plus ReadyTime minutes. A negative difference reads "ago" and zero or
                // positive reads "over", both using the absolute value, so -3 gives "3m ago".
                if (Status == "PREPARING")
                {
                    var preparing = GetTimestampForStatus("PREPARING");
                    if (!preparing.HasValue)
                    {
                        return string.Empty;
                    }

                    var scheduledTime = preparing.Value.AddMinutes(ReadyTime ?? 0);
                    var minuteDiffResult = OrderTimeHelper.MinuteDiff(scheduledTime, DateTime.Now);

                    if (minuteDiffResult < 0)
                    {
                        return ($"{(Math.Abs(minuteDiffResult))}m ago");
                    }
                    else
                    {
                        return ($"{(Math.Abs(minuteDiffResult))}m over");
                    }
                }

                // Every other status, such as NEW, READY, CANCELLED or unknown, counts from the
                // last log in list order, or from CreatedAt when OrderLogs is null or empty. The
                // absolute difference is always labelled "over".
                var latestLogTime = (OrderLogs?.LastOrDefault()?.CreatedAt) ?? CreatedAt;
                var diff = OrderTimeHelper.MinuteDiff(latestLogTime, DateTime.Now);
                return ($"{Math.Abs(diff)}m over");
            }
        }

        /// <summary>
        /// Unknown codes are returned unchanged, which lets a raw status equal to "In Delivery" or
        /// "Delivered" still match the predicates below.
        /// </summary>
        public string GetOrderStatus()
        {
            switch (Status)
            {
                case "NEW":
                    return ("New");
                case "PREPARING":
                    return ("Preparing");
                case "READY":
                    return ("Ready");
                case "DONE":
                    return ("Picked Up");
                case "CANCELLED":
                    return ("Cancelled");
                default:
                    return (Status);
            }
        }

        /// <summary>
        /// Each branch yields the same text that GetOrderStatus returns.
        /// </summary>
        public string ViewOrderStatus {
            get
            {
                switch (GetOrderStatus())
                {
                    case "Picked Up":
                        return "Picked Up";
                    case "Cancelled":
                        return "Cancelled";
                    default:
                        return GetOrderStatus();
                }
            }
        }

        /// <summary>
        /// This is true only for raw "NEW".
        /// </summary>
        public bool IsNewOrderStatus()
        {
            return GetOrderStatus() == "New";
        }

        /// <summary>
        /// NEW orders count as in progress too, so a new order satisfies both this and
        /// IsNewOrderStatus.
        /// </summary>
        public bool IsInProgressStatus()
        {
            return GetOrderStatus() == "New" || GetOrderStatus() == "Preparing";
        }

        /// <summary>
        /// READY maps to "Ready"; "In Delivery" matches only when the raw status is literally that
        /// text, since it passes through the default branch.
        /// </summary>
        public bool IsPickUpStatus()
        {
            return GetOrderStatus() == "Ready" || GetOrderStatus() == "In Delivery";
        }

        /// <summary>
        /// Cancelled orders are included here alongside picked-up ones, so IsCanceledStatus implies
        /// this predicate.
        /// </summary>
        public bool IsCompletedStatus()
        {
            return GetOrderStatus() == "Picked Up" || GetOrderStatus() == "Delivered" || GetOrderStatus() == "Cancelled";
        }

        public bool IsCanceledStatus()
        {
            return GetOrderStatus() == "Cancelled";
        }

        /// <summary>
        /// Returns the CreatedAt of the first log in list order whose ToStatus exactly equals the
        /// code, or null when OrderLogs is null or nothing matches.
        /// </summary>
        public DateTime? GetTimestampForStatus(string status)
        {
            var log = OrderLogs?.FirstOrDefault(entry => entry.ToStatus == status);
            return log?.CreatedAt;
        }
    }

    /// <summary>
    /// 페이지 정보 모델
    /// </summary>
    public class SliceInfo
    {
        /// <summary>
        /// 현재 페이지
        /// </summary>
        [JsonProperty("currentPage")]
        public int CurrentPage { get; set; }

        /// <summary>
        /// 페이지 크기
        /// </summary>
        [JsonProperty("size")]
        public int Size { get; set; }

        /// <summary>
        /// 첫 페이지 여부
        /// </summary>
        [JsonProperty("first")]
        public bool First { get; set; }

        /// <summary>
        /// 마지막 페이지 여부
        /// </summary>
        [JsonProperty("last")]
        public bool Last { get; set; }

        /// <summary>
        /// 빈 페이지 여부
        /// </summary>
        [JsonProperty("empty")]
        public bool Empty { get; set; }
    }
}
