/*
 * Holds the JSON detail of one app order, read by Newtonsoft.Json from camelCase keys, and derives
 * the Korean display text and state flags that a detail view binds to. IsDeliveryOrder, which is
 * true when DeliveryId is not empty, decides in most getters whether the delivery* or the order*
 * fields are read. GetOrderStatus turns status codes into labels, and GetDeliveryDetailStatus does
 * the same for agency events; the IsView* flags, ViewOrderStatus and the Is*Status checks compare
 * those labels as text. Clock times come from the status-date dictionaries, whose values are Unix
 * seconds in text, converted to the machine's local time and, for expected pickups, shifted by
 * ReadyTime minutes. Nothing is cached, so every getter recomputes from the current field values.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PosAgent.Models.Order
{ 

    /// <summary>
    /// Stored properties start as empty strings or empty collections, except ReadyTime, which
    /// starts as null; when a key is missing from the JSON, that default stays.
    /// </summary>
    public class OrderGetDetailData
    {
        [JsonProperty("orderId")]
        public string OrderId { get; set; } = string.Empty; // 주문번호

        /// <summary>
        /// An empty or missing deliveryId makes the whole object a pickup order, because
        /// IsDeliveryOrder tests only this value, and that test chooses between the delivery* and
        /// order* fields throughout the getters.
        /// </summary>
        [JsonProperty("deliveryId")]
        public string DeliveryId { get; set; } = string.Empty; // 배달주문번호

        [JsonProperty("storeId")]
        public string StoreId { get; set; } = string.Empty; // 매장ID

        [JsonProperty("posId")]
        public string PosId { get; set; } = string.Empty; // 매장 포스ID

        [JsonProperty("memberId")]
        public string MemberId { get; set; } = string.Empty; // 회원ID

        [JsonProperty("memberName")]
        public string MemberName { get; set; } = string.Empty; // 회원 이름

        /// <summary>
        /// Amounts such as this one, DeliveryPrice, PayPrice, DiscountPrice and DeliveryFee arrive
        /// as text and become numbers only through int.TryParse in the getters, so a value with
        /// decimals or separators is either shown as received or treated as no amount.
        /// </summary>
        [JsonProperty("orderPrice")]
        public string OrderPrice { get; set; } = string.Empty; // 주문 금액

        [JsonProperty("orderContact")]
        public string OrderContact { get; set; } = string.Empty; // 주문서 문구

        [JsonProperty("orderDescription")]
        public string OrderDescription { get; set; } = string.Empty; // 테이크아웃에서 바운드 내 주문 관리 페이지 확인

        [JsonProperty("ordererNumber")]
        public string OrdererNumber { get; set; } = string.Empty; // 주문자 번호

        [JsonProperty("orderCount")]
        public string OrderCount { get; set; } = string.Empty; // 주문수량

        /// <summary>
        /// For pickup orders, ViewOrderTime, ViewOrderFullTime and ViewPassedMinute parse this with
        /// DateTime.TryParse under the current culture; text that does not parse makes them return
        /// an empty string.
        /// </summary>
        [JsonProperty("orderDatetime")]
        public string OrderDatetime { get; set; } = string.Empty; // 주문시간

        [JsonProperty("orderMemo")]
        public string OrderMemo { get; set; } = string.Empty; // 주문요청사항

        [JsonProperty("orderStatusCode")]
        public string OrderStatusCode { get; set; } = string.Empty; // 주문 상태코드

        /// <summary>
        /// Keys are status codes such as "2007", "2009", "2020" and "9999", and values are Unix
        /// seconds in text. A cancelled pickup order whose map holds only the "9999" key sets
        /// IsViewRejectedOrder instead of IsViewCancelledOrder.
        /// </summary>
        [JsonProperty("orderStatusCodeDate")]
        public Dictionary<string, string> OrderStatusCodeDate { get; set; } = new Dictionary<string, string>(); // 주문 상태코드 날짜

        [JsonProperty("orderCancelCode")]
        public string OrderCancelCode { get; set; } = string.Empty; // 주문 취소코드

        [JsonProperty("orderSimpleId")]
        public string OrderSimpleId { get; set; } = string.Empty; // 포장 간편주문번호

        [JsonProperty("orderRepProductName")]
        public string OrderRepProductName { get; set; } = string.Empty; // 주문시 대표 상품명

        [JsonProperty("deliveryPrice")]
        public string DeliveryPrice { get; set; } = string.Empty; // 배달 주문 금액

        [JsonProperty("deliveryDescription")]
        public string DeliveryDescription { get; set; } = string.Empty; // 배달요청사항

        [JsonProperty("deliveryerNumber")]
        public string DeliveryerNumber { get; set; } = string.Empty; // 배달주문자 번호

        [JsonProperty("deliveryCount")]
        public string DeliveryCount { get; set; } = string.Empty; // 배달 주문수량

        /// <summary>
        /// Takes the place of OrderDatetime in the same time getters when the order is a delivery.
        /// </summary>
        [JsonProperty("deliveryDatetime")]
        public string DeliveryDatetime { get; set; } = string.Empty; // 배달주문시간

        [JsonProperty("deliveryMemo")]
        public string DeliveryMemo { get; set; } = string.Empty; // 배달주문요청사항

        [JsonProperty("deliveryStatusCode")]
        public string DeliveryStatusCode { get; set; } = string.Empty; // 배달 상태코드

        /// <summary>
        /// Read instead of OrderStatusCodeDate when IsDeliveryOrder holds. ViewDeliveryCreatedTime
        /// reads it whatever the order type is.
        /// </summary>
        [JsonProperty("deliveryStatusCodeDate")]
        public Dictionary<string, string> DeliveryStatusCodeDate { get; set; } = new Dictionary<string, string>(); // 배달 상태코드 날짜

        /// <summary>
        /// Keyed by agency event names; the getters look for "created", "unassigned", "allocated"
        /// and "picked-up". Values are Unix seconds in text that may have a fractional part after a
        /// '.'. The readers cut that part off before parsing, except GetDeliveryDetailStatus, which
        /// sorts the raw text.
        /// </summary>
        [JsonProperty("deliveryAgencyStatusCodeDate")]
        public Dictionary<string, string> DeliveryAgencyStatusCodeDate { get; set; } = new Dictionary<string, string>(); // 배달대행사 상태코드 날짜

        [JsonProperty("deliveryCancelCode")]
        public string DeliveryCancelCode { get; set; } = string.Empty; // 배달 취소코드

        [JsonProperty("deliverySimpleId")]
        public string DeliverySimpleId { get; set; } = string.Empty; // 배달 간편주문번호

        [JsonProperty("deliveryRepProductName")]
        public string DeliveryRepProductName { get; set; } = string.Empty; // 배달주문시 대표 상품명

        [JsonProperty("pickupDelay")]
        public string PickupDelay { get; set; } = string.Empty; // 픽업지연시간

        [JsonProperty("payPrice")]
        public string PayPrice { get; set; } = string.Empty; // 결제금액

        [JsonProperty("payMethod")]
        public string PayMethod { get; set; } = string.Empty; // 결제수단

        [JsonProperty("payMethodCode")]
        public string PayMethodCode { get; set; } = string.Empty; // 결제수단 코드

        [JsonProperty("payDatetime")]
        public string PayDatetime { get; set; } = string.Empty; // 결제시간

        [JsonProperty("discountPrice")]
        public string DiscountPrice { get; set; } = string.Empty; // 할인금액

        [JsonProperty("deliveryAgencyName")]
        public string DeliveryAgencyName { get; set; } = string.Empty; // 배달대행사 이름

        [JsonProperty("deliveryAgencyNameKr")]
        public string DeliveryAgencyNameKr { get; set; } = string.Empty; // 배달대행사 이름

        /// <summary>
        /// The JSON key is "deliveryAgencyId". Renaming the attribute breaks deserialization.
        /// </summary>
        [JsonProperty("deliveryAgencyId")]
        public string DeliveryAgencyId { get; set; } = string.Empty; // 배달대행사 ID

        [JsonProperty("deliveryAddress")]
        public string DeliveryAddress { get; set; } = string.Empty; // 배달주소

        [JsonProperty("deliveryAddressDetail")]
        public string DeliveryAddressDetail { get; set; } = string.Empty; // 배달상세주소

        /// <summary>
        /// Parsed as a whole number; a positive value adds a fee row to ViewOrderItemList, for
        /// delivery orders only.
        /// </summary>
        [JsonProperty("deliveryFee")]
        public string DeliveryFee { get; set; } = string.Empty; // 배달수수료

        [JsonProperty("riderContact")]
        public string RiderContact { get; set; } = string.Empty; // 라이더 전화번호

        [JsonProperty("cardNo")]
        public string CardNo { get; set; } = string.Empty; // 카드번호

        [JsonProperty("authDate")]
        public string AuthDate { get; set; } = string.Empty; // 승인일

        [JsonProperty("authCode")]
        public string AuthCode { get; set; } = string.Empty; // 승인번호

        /// <summary>
        /// ViewOrderItemList returns this list itself for pickup orders, so changing that result
        /// changes this list.
        /// </summary>
        [JsonProperty("orderProductList")]
        public List<OrderGetDetailDataProduct> OrderProductList { get; set; } = new List<OrderGetDetailDataProduct>(); // 주문상품

        /// <summary>
        /// ViewOrderItemList copies this list before it appends the fee row, so the stored list
        /// never gains that row.
        /// </summary>
        [JsonProperty("deliveryProductList")]
        public List<OrderGetDetailDataProduct> DeliveryProductList { get; set; } = new List<OrderGetDetailDataProduct>(); // 배달주문상품

        /// <summary>
        /// Minutes, as text, added to pickup timestamps by ViewPickupTime,
        /// ViewDeliveryPickedUpExpectedTime and ViewDeliveryPickedUpExpectedPassedTime. Null or
        /// text that is not a whole number adds nothing, because int.TryParse returns false for it.
        /// </summary>
        [JsonProperty("readyTime")]
        public string ReadyTime { get; set; } // 준비시간


        // 상태별 상품준비 정보
        // 신규 주문
        public bool IsViewNewOrder => GetOrderStatus() == "신규주문"; // 상세페이지 체크 유무
        // 주문 접수
        public bool IsViewPickupInProgress => GetOrderStatus() == "주문접수" && GetTakeType() == "포장"; // 상세페이지 체크 유무
        // 상품 준비
        public bool IsViewPickupRequested => GetOrderStatus() == "상품준비완료" && GetTakeType() == "포장"; // 상세페이지 체크 유무
        // 픽업 완료
        public bool IsViewCompleted => GetOrderStatus() == "픽업완료" && GetTakeType() == "포장"; // 상세페이지 체크 유무
        // 주문 취소
        public bool IsViewCancelledOrder => GetOrderStatus() == "취소" && !IsViewRejectedOrder; // 상세페이지 체크 유무

        // 상태별 배달 준비 정보
        public bool IsViewRejectedOrder => GetTakeType() == "배달" ? (GetOrderStatus() == "취소" && DeliveryStatusCodeDate.Count == 1 && DeliveryStatusCodeDate.ContainsKey("9999")) : (GetOrderStatus() == "취소" && OrderStatusCodeDate.Count == 1 && OrderStatusCodeDate.ContainsKey("9999"));
        // 배달
        public bool IsViewDelivering => (GetTakeType() == "배달") && (GetOrderStatus() == "주문접수" || GetOrderStatus() == "배달중");
        // 배달 배차중
        public bool IsViewDeliveryFinding => (GetTakeType() == "배달") && (GetOrderStatus() == "주문접수" || GetOrderStatus()== "배달중") && (GetDeliveryDetailStatus() == "배차중");
        // 배달 픽업 예정
        public bool IsViewDeliveryAllocated => (GetTakeType() == "배달") && (GetOrderStatus() == "배달중") && (GetDeliveryDetailStatus() == "픽업예정");
        // 배달 픽업 완료
        public bool IsViewDeliveryPickedup => (GetTakeType() == "배달") && (GetOrderStatus() == "배달중") && (GetDeliveryDetailStatus() == "픽업완료");
        // 배달 완료
        public bool IsViewDeliveryCompleted => (GetTakeType() == "배달") && (GetOrderStatus() == "배달완료");

        // 주문번호 표출
        public string ViewSimpleId => IsDeliveryOrder() ? DeliverySimpleId : OrderSimpleId;

        // 주문 표출 번호
        public string ViewOrderNo => $"{GetTakeType()} {ViewSimpleId}";

        // 주문시간
        public string ViewOrderTime  => System.DateTime.TryParse(IsDeliveryOrder() ? DeliveryDatetime : OrderDatetime, out var date)? $"{date:HH:mm} 주문" : string.Empty;

        // 주문시간
        public string ViewOrderFullTime => System.DateTime.TryParse(IsDeliveryOrder() ? DeliveryDatetime : OrderDatetime, out var date) ? $"{date:yy.MM.dd HH:mm}" : string.Empty;

        // 주문 경로 - 매장앱 POS에서 들어오는 주문은 신 매장 중심에서는 들어오지 않으므로 하드 코딩
        public string ViewOrderWhere => "앱오더";

        // 주문 경로번호
        public string ViewOrderWhereNo => $"{ViewOrderWhere} {GetTakeType()} {ViewSimpleId}";

        // 픽업시간 -> 2009, 2007
        public string ViewPickupTime
        {
            get
            {
                // The stamp map follows the order type, so a delivery order never falls back to
                // OrderStatusCodeDate.
                Dictionary<string, string> statusDatetimeData;

                if (IsDeliveryOrder())
                {
                    statusDatetimeData = DeliveryStatusCodeDate;                        
                }
                else
                {
                    statusDatetimeData = OrderStatusCodeDate;
                }

                // The "2009" stamp is preferred. Example: a "2009" stamp at 12:00 local time with
                // ReadyTime "20" gives "12:20".
                if (statusDatetimeData.TryGetValue("2009", out var unixTimestamp) && long.TryParse(unixTimestamp, out var t))
                {
                    var readyTime = DateTimeOffset.FromUnixTimeSeconds(t);
                    // ToLocalTime uses the machine's time zone, so the same stamp shows a
                    // different clock time on a machine set to another zone.
                    var localTime = readyTime.ToLocalTime();

                    // Ready 시간 추가
                    if (int.TryParse(ReadyTime, out var minutesReady))
                    {
                        localTime = localTime.AddMinutes(minutesReady);
                    }

                    return localTime.ToString("HH:mm");
                }

                // Used only when "2009" is missing or is not a whole number; the ready minutes are
                // added the same way.
                if (statusDatetimeData.TryGetValue("2007", out var unixTimestamp2007) && long.TryParse(unixTimestamp2007, out var t2007))
                {
                    var readyTime = DateTimeOffset.FromUnixTimeSeconds(t2007);
                    var localTime = readyTime.ToLocalTime();

                    // Ready 시간 추가
                    if (int.TryParse(ReadyTime, out var minutesReady))
                    {
                        localTime = localTime.AddMinutes(minutesReady);
                    }

                    return localTime.ToString("HH:mm");
                }

                // Empty when neither stamp is present or parseable, for example for a new order
                // whose map is still empty.
                return string.Empty;
            }
        }

        // 픽업시간 -> 픽업완료 정보
        public string ViewPickupFullTimeStatus
        {
            get
            {
                Dictionary<string, string> statusDatetimeData;

                if (IsDeliveryOrder())
                {
                    statusDatetimeData = DeliveryStatusCodeDate;
                }
                else
                {
                    statusDatetimeData = OrderStatusCodeDate;
                }

                // Only the "2009" stamp counts here, and ReadyTime is not added, unlike in
                // ViewPickupTime.
                if (statusDatetimeData.TryGetValue("2009", out var unixTimestamp) && long.TryParse(unixTimestamp, out var t))
                {
                    var readyTime = DateTimeOffset.FromUnixTimeSeconds(t).ToLocalTime();

                    // The Korean words in the format string are not format specifiers, so they are
                    // copied into the result as written.
                    return readyTime.ToString("yy.MM.dd HH:mm 픽업완료");
                }
                return string.Empty;
            }
        }

        // 주문 완료 시간
        public string ViewOrderCompletedTime
        {
            get
            {
                Dictionary<string, string> statusDatetimeData;

                if (IsDeliveryOrder())
                {
                    statusDatetimeData = DeliveryStatusCodeDate;
                }
                else
                {
                    statusDatetimeData = OrderStatusCodeDate;
                }

                // Uses the "2020" stamp, the code that GetOrderStatus maps to 픽업완료 or 배달완료. A
                // missing or unparseable stamp gives an empty string.
                if (statusDatetimeData.TryGetValue("2020", out var unixTimestamp) && long.TryParse(unixTimestamp, out var t))
                {
                    var localTime = DateTimeOffset.FromUnixTimeSeconds(t).ToLocalTime();

                    return localTime.ToString("HH:mm");
                }
                return string.Empty;
            }
        }

        // 주문시간 -> 현재 지남
        public string ViewPassedMinute => System.DateTime.TryParse(IsDeliveryOrder() ? DeliveryDatetime : OrderDatetime, out var date)? $"{(int)(System.DateTime.Now - date).TotalMinutes}분 전" : string.Empty;

        // 주문 취소 시간
        public string ViewCancelledTime
        {
            get
            {
                // The codes are tried in this order, and the first one with a parseable stamp
                // wins. If both "9999" and "AC9999" are present, the "9999" time is shown.
                // ViewCanceledDateReason uses the same order.
                var codes = new[] { "9999", "AC9999", "UC9999" };
                Dictionary<string, string> statusDatetimeData;

                if (IsDeliveryOrder())
                {
                    statusDatetimeData = DeliveryStatusCodeDate;
                }
                else
                {
                    statusDatetimeData = OrderStatusCodeDate;
                }

                foreach (var code in codes)
                {
                    // A code that is present but whose text does not parse is skipped, and the
                    // next code is tried.
                    if (statusDatetimeData.TryGetValue(code, out var unixTimestamp) && long.TryParse(unixTimestamp, out var t))
                    {
                        var localTime = DateTimeOffset.FromUnixTimeSeconds(t).ToLocalTime();
                        return localTime.ToString("HH:mm");
                    }
                }
                return string.Empty;
            }
        }

        // 주문 취소 사유
        public string ViewCancelledReason
        {
            get
            {
                // Reads DeliveryCancelCode or OrderCancelCode according to the order type. Both
                // switches map the same five codes, and any other code, including an empty one,
                // gives an empty string, so ViewCanceledDateReason then shows no reason.
                if (IsDeliveryOrder())
                {
                    switch (DeliveryCancelCode)
                    {
                        case "1001":
                            return "고객요청";
                        case "3001":
                            return "매장사정";
                        case "3002":
                            return "재료소진";
                        case "3004":
                            return "주문누락";
                        case "3011":
                            return "직접입력";
                        default:
                            return string.Empty;
                    }

                }
                else
                {
                    switch (OrderCancelCode)
                    {
                        case "1001":
                            return "고객요청";
                        case "3001":
                            return "매장사정";
                        case "3002":
                            return "재료소진";
                        case "3004":
                            return "주문누락";
                        case "3011":
                            return "직접입력";
                        default:
                            return string.Empty;
                    }
                }
            }
        }

        // 주문 상품
        public List<OrderGetDetailDataProduct> ViewOrderItemList
        {
            get
            {
                if (IsDeliveryOrder())
                {
                    // The copy keeps the fee row added below from piling up in DeliveryProductList
                    // on each read; the product objects are still shared with the stored list.
                    var deliveryProductList = new List<OrderGetDetailDataProduct>(DeliveryProductList);
                    var isDeliveryFee = int.TryParse(DeliveryFee, out var deliveryFee);

                    // Example: DeliveryFee "3000" adds a 배달비 row priced 3000 with count 1. "0",
                    // "-500", "3000.5" or an empty string add no row.
                    if (isDeliveryFee && deliveryFee > 0)
                    {
                        deliveryProductList.Add(new OrderGetDetailDataProduct { ProductId = "delivery_fee", ProductName = "배달비", ProductPrice = deliveryFee, OrderCount = 1 });
                    }
                    return deliveryProductList;
                }
                else
                {
                    // The stored list itself, not a copy.
                    return OrderProductList;
                }

            }
        }

        // 주문 수량
        public string ViewTotalOrderQuantity => IsDeliveryOrder() ? DeliveryCount : OrderCount;

        // 주문 금액
        public string ViewTotalOrderPrice
        {
            get
            {
                var orderPrice = IsDeliveryOrder() ? DeliveryPrice : OrderPrice;

                // Example: "15000" becomes "15,000원", with the group separator taken from the
                // current culture. Text that is not a whole number, such as "15000.5", is kept as
                // received, and an empty string gives just "원".
                return int.TryParse(orderPrice, out var price) ? $"{price:N0}원" : $"{orderPrice}원";
            }
        }

        // 결제 금액
        public string ViewTotalPayPrice
        {
            get
            {
                // Same formatting rule as ViewTotalOrderPrice, but PayPrice is read for both order
                // types.
                var isValid = int.TryParse(PayPrice, out var payPrice);

                return $"{(isValid ? payPrice.ToString("N0") : PayPrice)}원";
            }
        }


        // 주문요청사항 비워짐 상태
        public bool IsWhiteSpaceViewOrderMemo => string.IsNullOrWhiteSpace(IsDeliveryOrder() ? DeliveryMemo?.Trim() : OrderMemo?.Trim());
        // 주문요청사항
        public string ViewOrderMemo => IsDeliveryOrder() ? DeliveryMemo?.Trim() : OrderMemo?.Trim();

        // 고객이름
        public string ViewCustomerName => MemberName;

        // 주문시 쿠폰 미표출을 위한 할인 금액 체크 여부
        public bool HasViewDiscount => !string.IsNullOrEmpty(DiscountPrice) && int.TryParse(DiscountPrice, out var discountPrice) && discountPrice > 0;

        // 주문시 쿠폰 명칭 -> 쿠폰명 및 금액 -> OrderGetDetailDataProduct 쿠폰 리스트에서 합침
        public List<OrderGetDetailDataCoupon> ViewAllCoupon
        {
            get
            {
                var allCoupons = new List<OrderGetDetailDataCoupon>();

                // Walks ViewOrderItemList, so for delivery orders the products are those of
                // DeliveryProductList plus any fee row. Products whose Coupon is null are skipped,
                // and coupons are not deduplicated.
                foreach(var product in ViewOrderItemList)
                {
                    if(product.Coupon != null)
                    {
                        foreach(var coupon in product.Coupon)
                        {
                            allCoupons.Add(coupon);
                        }
                    }
                }

                return allCoupons;
            }
        }

        //결제수단
        public string ViewPaymentMethod
        {
            get
            {
                // Maps PayMethod, not PayMethodCode; any value other than these six gives an empty
                // string.
                switch (PayMethod)
                {
                    case "NICE_CARD":
                        return "신용카드";
                    case "NICE_TPAY":
                        return "간편카드";
                    case "PG-PPCARD":
                        return "선불카드";
                    case "PG-KAKAO":
                        return "카카오페이";
                    case "PG-NAVER":
                        return "네이버페이";
                    case "SERVICE":
                        return "쿠폰결제";
                    default:
                        return string.Empty;

                }



            }
        }

        //주문상태
        public string ViewOrderStatus
        {
            get
            {
                // Rewords three labels from GetOrderStatus; every other label, including 알수없음,
                // passes through unchanged.
                switch (GetOrderStatus())
                {
                    case "픽업완료":
                        return "픽업 완료";
                    case "배달완료":
                        return "배달 완료";
                    case "취소":
                        return "결제 취소 완료";
                    default:
                        return GetOrderStatus();

                }
            }
        }

        // 배달 주문시 배달 상태
        public string ViewDeliveryStatus
        {
            get
            {
                // Does not check the order type; with an empty agency map the result is 배차중.
                return GetDeliveryDetailStatus();
            }
        }

        // 배달 배차 생성 시간
        public string ViewDeliveryCreatedTime
        {
            get
            {
                // Reads DeliveryStatusCodeDate and its "2007" stamp whatever the order type is.
                if(DeliveryStatusCodeDate.TryGetValue("2007", out var unixTimestamp) && long.TryParse(unixTimestamp, out var t)){
                    var localTime = DateTimeOffset.FromUnixTimeSeconds(t).ToLocalTime();
                    return localTime.ToString("HH:mm");
                }
                return string.Empty;
            }
        }

        // 배달 배차 완료 시간
        public string ViewDeliveryAllocatedTime
        {
            // Example: agency values {"created": "100.5", "allocated": "160"} make "allocated" the
            // latest entry, so the allocated stamp 160 is shown as local HH:mm. Adding
            // "unassigned": "200" makes the result empty.
            get
            {
                // 데이터가 없는 경우 조기 return
                if (!DeliveryAgencyStatusCodeDate.Any())
                    return string.Empty;

                // Sorts the agency entries that parse (anything after a '.' is dropped) by
                // timestamp and takes the last, which is the latest one. With no entry that
                // parses, it is null, so the check below does not block.
                var latestEntry = DeliveryAgencyStatusCodeDate
                    .Where(kv => long.TryParse(kv.Value.Split('.')[0], out _))
                    .Select(kv => new { kv.Key, Timestamp = long.Parse(kv.Value.Split('.')[0]) })
                    .OrderBy(x => x.Timestamp)
                    .LastOrDefault();

                // 가장 최근 상태가 "unassigned"이면 배차 중이므로 표시하지 않음
                if (latestEntry?.Key == "unassigned")
                    return string.Empty;

                // Dictionary keys are unique, so there is at most one "allocated" entry. The sort
                // and FirstOrDefault give that entry, or null when it is missing or its value does
                // not parse.
                var allocatedEntry = DeliveryAgencyStatusCodeDate
                    .Where(kv => kv.Key == "allocated" && long.TryParse(kv.Value.Split('.')[0], out _))
                    .Select(kv => new { kv.Key, Timestamp = long.Parse(kv.Value.Split('.')[0]) })
                    .OrderByDescending(x => x.Timestamp)
                    .FirstOrDefault();

                if (allocatedEntry != null)
                {
                    var localTime = DateTimeOffset.FromUnixTimeSeconds(allocatedEntry.Timestamp).ToLocalTime();
                    return localTime.ToString("HH:mm");
                }

                return string.Empty;
            }
        }

        // 배달 픽업 예정 시간
        public string ViewDeliveryPickedUpExpectedTime
        {
            // Same checks as ViewDeliveryAllocatedTime: an empty map, or a latest event of
            // "unassigned", gives an empty string.
            get
            {
                // 데이터가 없는 경우 조기 return
                if (!DeliveryAgencyStatusCodeDate.Any())
                {
                    return string.Empty;
                }

                var latestEntry = DeliveryAgencyStatusCodeDate
                    .Where(kv => long.TryParse(kv.Value.Split('.')[0], out _))
                    .Select(kv => new { kv.Key, Timestamp = long.Parse(kv.Value.Split('.')[0]) })
                    .OrderBy(x => x.Timestamp)
                    .LastOrDefault();

                // 가장 최근 상태가 "unassigned"이면 배차 중이므로 표시하지 않음
                if (latestEntry?.Key == "unassigned")
                    return string.Empty;

                // The expected pickup is the allocation time plus ReadyTime minutes.
                var allocatedEntry = DeliveryAgencyStatusCodeDate
                    .Where(kv => kv.Key == "allocated" && long.TryParse(kv.Value.Split('.')[0], out _))
                    .Select(kv => new { kv.Key, Timestamp = long.Parse(kv.Value.Split('.')[0]) })
                    .OrderByDescending(x => x.Timestamp)
                    .FirstOrDefault();

                if (allocatedEntry != null)
                {
                    var readyTime = DateTimeOffset.FromUnixTimeSeconds(allocatedEntry.Timestamp).ToLocalTime();

                    var isReady = int.TryParse(ReadyTime, out var minutesReady);
                    // Example: allocated at 13:05 local with ReadyTime "10" gives "13:15"; a
                    // ReadyTime that does not parse leaves 13:05.
                    readyTime = readyTime.AddMinutes(isReady ? minutesReady : 0);

                    return readyTime.ToString("HH:mm");
                }

                return string.Empty;
            }
        }

        // 배달 픽업 예정 지난 시간
        public string ViewDeliveryPickedUpExpectedPassedTime
        {
            get
            {
                // Ready minutes come from ReadyTime, or 0 if it does not parse.
                var isReady = int.TryParse(ReadyTime, out var minutesReady);
                var readyMinutes = isReady ? minutesReady : 0;

                if (IsDeliveryOrder())
                {
                    // Unlike ViewDeliveryPickedUpExpectedTime, the base here is the "2009" status
                    // stamp, not the agency allocation time.
                    if (DeliveryStatusCodeDate.TryGetValue("2009", out var unixTimestamp) && long.TryParse(unixTimestamp, out var t))
                    {
                        var stampTime = DateTimeOffset.FromUnixTimeSeconds(t);
                        var localTime = stampTime.ToLocalTime();

                        var readyTime = localTime.AddMinutes(readyMinutes);

                        // DateTime.Now is converted to a DateTimeOffset for the subtraction, so
                        // the two sides are compared as points in time.
                        var diff = DateTime.Now - readyTime;
                        // A negative difference means the ready time is still ahead. Example: with
                        // ready time 12:45, now 12:40 gives "5분 전" and now 12:50 gives "5분 지남".
                        // The cast truncates toward zero, so anything under a minute either way
                        // shows 0.
                        if (diff.TotalSeconds < 0)
                        {
                            return $"{Math.Abs((int)diff.TotalMinutes)}분 전";
                        }
                        else
                        {
                            return $"{Math.Abs((int)diff.TotalMinutes)}분 지남";
                        }
                    }
                }
                else
                {
                    // The pickup branch does the same calculation on OrderStatusCodeDate.
                    if (OrderStatusCodeDate.TryGetValue("2009", out var unixTimestamp) && long.TryParse(unixTimestamp, out var t))
                    {
                        var stampTime = DateTimeOffset.FromUnixTimeSeconds(t);
                        var localTime = stampTime.ToLocalTime();

                        var readyTime = localTime.AddMinutes(readyMinutes);

                        var diff = DateTime.Now - readyTime;
                        if (diff.TotalSeconds < 0)
                        {
                            return $"{Math.Abs((int)diff.TotalMinutes)}분 전";
                        }
                        else
                        {
                            return $"{Math.Abs((int)diff.TotalMinutes)}분 지남";
                        }
                    }
                }

                // Empty when the order type's map has no usable "2009" stamp.
                return string.Empty;
            }
        }

        // 배달 픽업 완료 시간
        public string ViewDeliveryPickedUpTime
        {
            get
            {
                // Only the "picked-up" agency event is read, and its time is shown even when a
                // later event exists.
                if (DeliveryAgencyStatusCodeDate.ContainsKey("picked-up") && DeliveryAgencyStatusCodeDate.TryGetValue("picked-up", out var unixTimestamp))
                {
                    if (unixTimestamp.Contains('.'))
                    {
                        // Drops the fractional seconds: "1712345678.25" becomes "1712345678".
                        unixTimestamp = unixTimestamp.Substring(0, unixTimestamp.IndexOf('.'));
                    }
                    long.TryParse(unixTimestamp, out var t);

                    var localTime = DateTimeOffset.FromUnixTimeSeconds(t).ToLocalTime();
                    return localTime.ToString("HH:mm");
                }
                return string.Empty;
            }
        }

        // 주문 취소 표시 - 취소일 및 취소 사유 표시: the date of the cancel stamp that ViewCancelledTime
        // shows, and the reason of the cancel code.
        public string ViewCanceledDateReason
        {
            get
            {
                // Same map choice and code order as ViewCancelledTime. Each code is mapped to its
                // parsed stamp or to null, and the first non-null value is taken.
                var stamps = IsDeliveryOrder() ? DeliveryStatusCodeDate : OrderStatusCodeDate;
                var t = new[] { "9999", "AC9999", "UC9999" }.Select(c => stamps.TryGetValue(c, out var s) && long.TryParse(s, out var v) ? v : (long?)null).FirstOrDefault(v => v.HasValue);
                // The date uses yy.MM.dd. When ViewCancelledReason is empty, the reason slot
                // between the date and the closing text stays blank.
                return t.HasValue ? $"{DateTimeOffset.FromUnixTimeSeconds(t.Value).ToLocalTime():yy.MM.dd} {ViewCancelledReason} 결제 취소 완료" : string.Empty;
            }
        }

        // 주문 상태
        public string GetOrderStatus()
        {
            // Delivery and pickup orders share codes but get different labels: "2009" is 배달중 for a
            // delivery and 상품준비완료 for a pickup, and "2020" is 배달완료 versus 픽업완료. The three cancel
            // codes all give 취소. Any other code, including an empty one, gives 알수없음, which matches
            // none of the IsView* flags.
            return IsDeliveryOrder() ? DeliveryStatusCode switch
            {
                "2003" => "신규주문",
                "2007" => "주문접수",
                "2009" => "배달중",
                "2020" => "배달완료",
                "9999" => "취소",
                "UC9999" => "취소",
                "AC9999" => "취소",
                _ => "알수없음"
            } : OrderStatusCode switch
            {
                "2003" => "신규주문",
                "2007" => "주문접수",
                "2009" => "상품준비완료",
                "2020" => "픽업완료",
                "9999" => "취소",
                "UC9999" => "취소",
                "AC9999" => "취소",
                _ => "알수없음"
            };
        }

        // 배달 상세 상태
        public string GetDeliveryDetailStatus()
        {
            // Picks the entry whose value text sorts highest, comparing the values as strings.
            // With an empty map this gives a default pair whose Key is null, so none of the key
            // checks match until the Any test below.
            var latestEntry = DeliveryAgencyStatusCodeDate.OrderByDescending(kvp => kvp.Value)
                .FirstOrDefault();

            //픽업 완료
            if (latestEntry.Key == "picked-up")
            {
                return "픽업완료";
            }

            if (latestEntry.Key == "unassigned")
            {
                return "배차중";
            }

            if (latestEntry.Key == "allocated")
            {
                return "픽업예정";
            }

            // 배달대행사 상태가 없거나 가장 최근 상태가 created면 배차중
            if (!DeliveryAgencyStatusCodeDate.Any() || latestEntry.Key == "created")
            {
                return "배차중";
            }

            // Any other latest key gives an empty string, which matches none of the labels tested
            // by IsViewDeliveryFinding, IsViewDeliveryAllocated or IsViewDeliveryPickedup.
            return string.Empty;
        }

        // 주문 접수
        public bool IsInProgressStatus()
        {
            var status = GetOrderStatus();
            // Holds for both order types, because 신규주문 and 주문접수 come from both mappings.
            return status == "신규주문"
                   || status == "주문접수";
        }

        // 배달 픽업가능
        public bool IsPickUpStatus()
        {
            var status = GetOrderStatus();
            // 상품준비완료 comes only from pickup orders and 배달중 only from delivery orders, so each
            // order type contributes one label.
            return status == "상품준비완료"
                   || status == "배달중";
        }

        // 완료
        public bool IsCompletedStatus()
        {
            var status = GetOrderStatus();
            // As above, 픽업완료 comes only from pickup orders and 배달완료 only from delivery orders.
            return status == "픽업완료"
                   || status == "배달완료";
        }

        // 주문 타입
        public string GetTakeType()
        {
            // The IsView* flags compare this label word for word, and it is the first word of
            // ViewOrderNo and the second of ViewOrderWhereNo.
            return IsDeliveryOrder() ? "배달" : "포장";
        }

        // 배달 여부
        public bool IsDeliveryOrder()
        {
            // A JSON null and an empty string both count as a pickup order.
            return !string.IsNullOrEmpty(DeliveryId);
        }

    }
}
