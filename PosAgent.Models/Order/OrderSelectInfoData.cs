/*
 * Holds one order row from the order query and turns its raw string fields into display text and
 * status checks. An order is a delivery order exactly when DeliverySimpleId is non-empty. Most
 * view properties use that test to choose the delivery-side or order-side id, price, count,
 * datetime and status map. GetOrderStatus maps the raw code to a Korean status label, and for
 * delivery code 2009 it also consults the latest delivery-agency state. ViewOrderStatus and the
 * Is...Status checks compare against those labels. Status timestamps are stored as Unix-second
 * strings and shown in local time.
 */
using Newtonsoft.Json;

namespace PosAgent.Models.Order
{
    public class OrderSelectInfoData
    {
        [JsonProperty("storeId")]
        public string StoreId { get; set; } = string.Empty;

        [JsonProperty("userId")]
        public string UserId { get; set; } = string.Empty;

        [JsonProperty("userName")]
        public string UserName { get; set; } = string.Empty;

        [JsonProperty("userContact")]
        public string UserContact { get; set; } = string.Empty;

        [JsonProperty("readyTime")]
        public string? ReadyTime { get; set; }

        [JsonProperty("cardIssueCorpNo")]
        public string? CardIssueCorpNo { get; set; }

        [JsonProperty("cardIssueCorpName")]
        public string? CardIssueCorpName { get; set; }

        [JsonProperty("cardPurchaseCorpNo")]
        public string? CardPurchaseCorpNo { get; set; }

        [JsonProperty("cardPurchaseCorpName")]
        public string? CardPurchaseCorpName { get; set; }

        [JsonProperty("orderSimpleId")]
        public string OrderSimpleId { get; set; } = string.Empty;

        [JsonProperty("orderId")]
        public string OrderId { get; set; } = string.Empty;

        [JsonProperty("orderType")]
        public string OrderType { get; set; } = string.Empty;

        /// <summary>
        /// Prices, counts and datetimes arrive as strings. The view properties below parse them and
        /// fall back to the raw text or to an empty string.
        /// </summary>
        [JsonProperty("orderPrice")]
        public string OrderPrice { get; set; } = string.Empty;

        [JsonProperty("orderCount")]
        public string OrderCount { get; set; } = string.Empty;

        [JsonProperty("orderDatetime")]
        public string OrderDatetime { get; set; } = string.Empty;

        [JsonProperty("orderStatusCode")]
        public string OrderStatusCode { get; set; } = string.Empty;

        /// <summary>
        /// Maps a status code to the time it was reached, as a Unix-seconds string.
        /// ViewPassedMinute reads key 2007 from this map, and ViewCancelledTime reads key 9999.
        /// </summary>
        [JsonProperty("orderStatusCodeDate")]
        public Dictionary<string, string> OrderStatusCodeDate { get; set; } = new();

        [JsonProperty("orderCancelCode")]
        public string OrderCancelCode { get; set; } = string.Empty;

        [JsonProperty("orderDescription")]
        public string OrderDescription { get; set; } = string.Empty;

        [JsonProperty("orderMemo")]
        public string OrderMemo { get; set; } = string.Empty;

        [JsonProperty("orderNextStatusCode")]
        public string OrderNextStatusCode { get; set; } = string.Empty;

        [JsonProperty("orderRepProductName")]
        public string OrderRepProductName { get; set; } = string.Empty;

        /// <summary>
        /// A non-empty value here is the only thing that marks the order as a delivery order. See
        /// IsDeliveryOrder.
        /// </summary>
        [JsonProperty("deliverySimpleId")]
        public string DeliverySimpleId { get; set; } = string.Empty;

        [JsonProperty("deliveryId")]
        public string DeliveryId { get; set; } = string.Empty;

        [JsonProperty("deliveryType")]
        public string DeliveryType { get; set; } = string.Empty;

        [JsonProperty("deliveryPrice")]
        public string DeliveryPrice { get; set; } = string.Empty;

        [JsonProperty("deliveryCount")]
        public string DeliveryCount { get; set; } = string.Empty;

        [JsonProperty("deliveryDatetime")]
        public string DeliveryDatetime { get; set; } = string.Empty;

        [JsonProperty("deliveryStatusCode")]
        public string DeliveryStatusCode { get; set; } = string.Empty;

        /// <summary>
        /// Delivery counterpart of OrderStatusCodeDate. ViewPassedMinute reads key 2009 from it,
        /// and ViewCancelledTime reads key 9999.
        /// </summary>
        [JsonProperty("deliveryStatusCodeDate")]
        public Dictionary<string, string> DeliveryStatusCodeDate { get; set; } = new();

        /// <summary>
        /// Keyed by agency states such as picked-up, unassigned, allocated and created.
        /// GetDeliveryDetailStatus treats the entry with the greatest value as the latest state.
        /// ViewDeliveryPickedUpTime reads the picked-up entry.
        /// </summary>
        [JsonProperty("deliveryAgencyStatusCodeDate")]
        public Dictionary<string, string> DeliveryAgencyStatusCodeDate { get; set; } = new();

        [JsonProperty("deliveryCancelCode")]
        public string DeliveryCancelCode { get; set; } = string.Empty;

        [JsonProperty("deliveryDescription")]
        public string DeliveryDescription { get; set; } = string.Empty;

        [JsonProperty("deliveryMemo")]
        public string DeliveryMemo { get; set; } = string.Empty;

        [JsonProperty("deliveryNextStatusCode")]
        public string DeliveryNextStatusCode { get; set; } = string.Empty;

        [JsonProperty("deliveryRepProductName")]
        public string DeliveryRepProductName { get; set; } = string.Empty;

        [JsonProperty("pickupDelay")]
        public string PickupDelay { get; set; } = string.Empty;

        [JsonProperty("payPrice")]
        public string PayPrice { get; set; } = string.Empty;

        [JsonProperty("payMethod")]
        public string PayMethod { get; set; } = string.Empty;

        [JsonProperty("payMethodCode")]
        public string PayMethodCode { get; set; } = string.Empty;

        [JsonProperty("payDatetime")]
        public string PayDatetime { get; set; } = string.Empty;

        [JsonProperty("discountPrice")]
        public string DiscountPrice { get; set; } = string.Empty;

        [JsonProperty("pgPayId")]
        public string PgPayId { get; set; } = string.Empty;

        /// <summary>
        /// 조회한 배달/포장 주문번호로 상점에게 보여지는 ID
        /// </summary>
        public string ViewSimpleId
            => IsDeliveryOrder() ? DeliverySimpleId : OrderSimpleId;
        /// <summary>
        /// 단건 주문메뉴 제목 결과 ex. 포장 0002
        /// </summary>
        public string ViewOrderNo
            => GetTakeType() + " " + ViewSimpleId;
        /// <summary>
        /// 단건 주문 거래처 정보 ex. 앱오더
        /// </summary>
        public string ViewOrderWhere
            => "앱오더";
        /// <summary>
        /// 단건 주문 거래처-주문메뉴정보 ex. 앱오더 포장 0002, 앱오더 배달 0003
        /// </summary>
        public string ViewOrderWhereNo
            => $"{ViewOrderWhere} {GetTakeType()} {ViewSimpleId}";
        /// <summary>
        /// 총 주문금액 ex. 배달1원, 포장2원
        /// </summary>
        public string ViewTotalOrderPrice
        {
            get
            {
                // "12000" becomes "12,000원" with comma group separators. Text that int cannot
                // parse, such as "12000.5" or "", is returned as is with the suffix, for example
                // "원".
                string orderPrice = IsDeliveryOrder() ? DeliveryPrice : OrderPrice;

                if (!int.TryParse(orderPrice, out int result))
                {
                    return orderPrice + "원";
                }
                else
                {
                    return result.ToString("N0") + "원";
                }
            }
        }
        /// <summary>
        /// 총 주문갯수 ex. 총 2건
        /// </summary>
        public string ViewTotalOrderCount
        {
            get
            {
                // Unlike the parsed case, the fallback drops the "총 " prefix: "3" gives "총 3건",
                // but "" gives only "건".
                string orderCount = IsDeliveryOrder() ? DeliveryCount : OrderCount;
                if (!int.TryParse(orderCount, out int result))
                {
                    return orderCount + "건";
                }
                else
                {
                    return "총 " + result.ToString("N0") + "건";
                }
            }
        }

        public string ViewDeliveryPickedUpTime
        {
            get
            {
                string pickedupDatetime;
                if (DeliveryAgencyStatusCodeDate.ContainsKey("picked-up") && DeliveryAgencyStatusCodeDate.TryGetValue("picked-up", out pickedupDatetime))
                {
                    // Fractional seconds are cut at the first dot, so "1653370320.512" is parsed
                    // as "1653370320".
                    if(pickedupDatetime.Contains('.'))
                    {
                        pickedupDatetime = pickedupDatetime.Substring(0, pickedupDatetime.IndexOf('.'));
                    }
                    // The parse result is not checked, so unparsable text leaves 0. That value is
                    // then shown as the Unix epoch converted to local time.
                    long.TryParse(pickedupDatetime, out long lPickedupDatetime);
                    DateTimeOffset dtoPickedupTime = DateTimeOffset.FromUnixTimeSeconds(lPickedupDatetime).ToLocalTime();
                    return dtoPickedupTime.ToString("HH:mm");
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// 주문의 현재 상태, 배달/포장에 따른 주문상태 텍스트 정보
        /// </summary>
        public string ViewOrderStatus
        {
            get
            {
                // Only the pickup-complete, delivery-complete and cancelled labels are respelled.
                // Every other label, including 알수없음, passes through unchanged.
                if (GetOrderStatus() == "픽업완료")
                {
                    return "픽업 완료";
                }
                else if (GetOrderStatus() == "배달완료")
                {
                    return "배달 완료";
                }
                else if (GetOrderStatus() == "취소")
                {
                    return "결제 취소 완료";
                }
                else
                {
                    return GetOrderStatus();
                }
            }
        }

        /// <summary>
        /// 포장, 배달 주문 접수 시간으로 ex. 2022.05.24 14:32 결제
        /// </summary>
        public string ViewPaymentTime
        {
            get
            {
                string orderDatetime = IsDeliveryOrder() ? DeliveryDatetime : OrderDatetime;

                // DateTime.TryParse uses the current culture, so which formats are accepted
                // depends on the machine. Empty or unparsable text yields an empty string.
                if(!DateTime.TryParse(orderDatetime, out DateTime order))
                {
                    return string.Empty;
                }

                return $"{order:yyyy.MM.dd HH:mm} 결제";
            }
        }

        /// <summary>
        /// 주문 시간에 준비시간을 더한 픽업 예정 시간 ex. 14:52
        /// </summary>
        public string ViewPickupTime
        {
            get
            {
                string orderDatetime = IsDeliveryOrder() ? DeliveryDatetime : OrderDatetime;
                // A missing or non-numeric ReadyTime counts as zero minutes, which makes the
                // pickup time equal the order time.
                int ready = int.TryParse(ReadyTime, out int value) ? value : 0;

                if (!DateTime.TryParse(orderDatetime, out DateTime order))
                {
                    return string.Empty;
                }

                // For example, an order time of 14:32 with ReadyTime "20" gives "14:52". Adding
                // minutes can cross midnight, and only the clock time is shown.
                DateTime newDatetime = order.AddMinutes(ready);
                return $"{newDatetime:HH:mm}";
            }
        }

        /// <summary>
        /// 주문접수 상태 || 배달중 + 배달 상세 상태가 픽업예정 이면서 배달중일때
        /// ex, 23분 전, 23분 지남
        /// </summary>
        public string ViewPassedMinute
        {
            get
            {
                // A countdown is shown for only two cases: accepted orders, and delivery orders in
                // delivery whose latest agency state is allocated. Every other status returns an
                // empty string.
                if(GetOrderStatus() == "주문접수" || (GetOrderStatus() == "배달중" && GetDeliveryDetailStatus() == "픽업예정"))
                {
                    int ready = int.TryParse(ReadyTime, out int value) ? value : 0;

                    if (IsDeliveryOrder())
                    {
                        // For delivery orders the base time is when code 2009 was reached. A
                        // missing or unparsable stamp falls through to the empty result.
                        if (DeliveryStatusCodeDate.TryGetValue("2009", out var deliveryReadyTimeStamp))
                        {
                            if (long.TryParse(deliveryReadyTimeStamp, out long lDeliveryReadyTimeStamp))
                            {
                                DateTimeOffset dtoDeliveryReadyTime = DateTimeOffset.FromUnixTimeSeconds(lDeliveryReadyTimeStamp);
                                dtoDeliveryReadyTime = dtoDeliveryReadyTime.ToLocalTime();
                                // The target is the base time plus ReadyTime minutes. With a base
                                // of 14:00 and ReadyTime 20, the text is "7분 지남" at 14:27 and "5분
                                // 전" at 14:15.
                                DateTimeOffset dtoDeliveryReadiedTime = dtoDeliveryReadyTime.AddMinutes(ready);
                                TimeSpan span = DateTime.Now - dtoDeliveryReadiedTime;
                                if (span.TotalSeconds >= 0)
                                {
                                    // Minutes are truncated toward zero, so 30 seconds before the
                                    // target the text reads "0분 전".
                                    return $"{Math.Abs((int)span.TotalMinutes)}분 지남";
                                }
                                else
                                {
                                    return $"{Math.Abs((int)span.TotalMinutes)}분 전";
                                }
                            }
                        }
                    }
                    else
                    {
                        // Pickup orders measure from the time code 2007 was reached, using the
                        // same arithmetic as the delivery branch.
                        if (OrderStatusCodeDate.TryGetValue("2007", out var orderReadyTimeStamp))
                        {
                            if (long.TryParse(orderReadyTimeStamp, out long lOrderReadyTimeStamp))
                            {
                                DateTimeOffset dtoOrderReadyTime = DateTimeOffset.FromUnixTimeSeconds(lOrderReadyTimeStamp);
                                dtoOrderReadyTime = dtoOrderReadyTime.ToLocalTime();
                                DateTimeOffset dtoOrderReadiedTime = dtoOrderReadyTime.AddMinutes(ready);
                                TimeSpan span = DateTime.Now - dtoOrderReadiedTime;
                                if (span.TotalSeconds >= 0)
                                {
                                    return $"{Math.Abs((int)span.TotalMinutes)}분 지남";
                                }
                                else
                                {
                                    return $"{Math.Abs((int)span.TotalMinutes)}분 전";
                                }
                            }
                        }
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// 주문 취소 상태일때 취소된 시간 조회
        /// </summary>
        public string ViewCancelledTime
        {
            get
            {
                // Picks the status map by order type and reads only the 9999 stamp. Cancellations
                // recorded only under AC9999 or UC9999, which GetOrderStatus also treats as
                // cancelled, yield an empty string here.
                if ((IsDeliveryOrder() ? DeliveryStatusCodeDate : OrderStatusCodeDate).TryGetValue("9999", out string? cancelledTimeStamp))
                {
                    if (long.TryParse(cancelledTimeStamp, out long lCancelledTimeStamp))
                    {
                        DateTimeOffset dtoCancelledTime = DateTimeOffset.FromUnixTimeSeconds(lCancelledTimeStamp).ToLocalTime();
                        // Two-digit year in local time, for example "24.05.24 14:32".
                        return dtoCancelledTime.ToString("yy.MM.dd HH:mm");
                    }
                }

                return string.Empty;
            }
        }

        public DateTime GetOrderDate()
        {
            // Unlike the view properties, this parses strictly with the invariant culture and the
            // pattern yyyy-MM-dd HH:mm:ss. Empty or differently formatted text throws
            // FormatException instead of falling back.
            return DateTime.ParseExact(IsDeliveryOrder() ? DeliveryDatetime : OrderDatetime, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 포장 배달을 구분하지 않은 주문의 상태, ex. 주문접수, 상품준비완료 
        /// </summary>
        /// <returns></returns>
        public string GetOrderStatus()
        {
            if (IsDeliveryOrder())
            {
                // For delivery orders, code 2009 is split by the latest agency state. While no
                // rider is assigned (unassigned, created, or no agency entry at all), the order
                // still reads as accepted. Any other state reads as in delivery.
                if (DeliveryStatusCode == "2009")
                {
                    if (GetDeliveryDetailStatus() == "배차중")
                    {
                        return "주문접수";
                    }
                    else
                    {
                        return "배달중";
                    }
                }

                // Unknown codes, including an empty one, map to 알수없음. Three different cancel codes
                // all map to the same cancelled label.
                return DeliveryStatusCode switch
                {
                    "2003" => "신규주문",
                    "2007" => "주문접수",
                    "2020" => "배달완료",
                    "9999" => "취소",
                    "AC9999" => "취소",
                    "UC9999" => "취소",
                    _ => "알수없음"
                };
            }
            else
            {
                // For pickup orders, code 2009 means the product is ready and 2020 means it was
                // picked up.
                return OrderStatusCode switch
                {
                    "2003" => "신규주문",
                    "2007" => "주문접수",
                    "2009" => "상품준비완료",
                    "2020" => "픽업완료",
                    "9999" => "취소",
                    "AC9999" => "취소",
                    "UC9999" => "취소",
                    _ => "알수없음"
                };
            }
        }

        public string GetDeliveryDetailStatus()
        {
            // OrderByDescending compares the value text, not numbers. Unix-second strings of equal
            // length order the same as their numeric values. An empty map yields a default pair
            // whose Key is null.
            var lastUpdated = DeliveryAgencyStatusCodeDate
                .OrderByDescending(kvp => kvp.Value)
                .FirstOrDefault();

            if (lastUpdated.Key == "picked-up")
            {
                return "픽업완료";
            }
            else if (lastUpdated.Key == "unassigned")
            {
                return "배차중";
            }
            else if (lastUpdated.Key == "allocated")
            {
                return "픽업예정";
            }
            else if (!DeliveryAgencyStatusCodeDate.Any() || lastUpdated.Key == "created")
            {
                return "배차중";
            }
            else
            {
                return string.Empty;
            }
        }

        public bool IsNewOrderStatus()
        {
            return GetOrderStatus() == "신규주문";
        }

        public bool IsInProgressStatus()
        {
            // Covers new and accepted orders. A delivery order in 2009 that has no rider assigned
            // counts as accepted, so it is in progress too.
            return GetOrderStatus() == "신규주문" || GetOrderStatus() == "주문접수";
        }

        public bool IsPickUpStatus()
        {
            // Covers pickup orders whose product is ready and delivery orders in delivery.
            return GetOrderStatus() == "상품준비완료" || GetOrderStatus() == "배달중";
        }

        public bool IsCompletedStatus()
        {
            // Cancelled orders count as completed as well, so IsCanceledStatus picks out a subset
            // of these.
            return GetOrderStatus() == "픽업완료" || GetOrderStatus() == "배달완료" || GetOrderStatus() == "취소";
        }

        public bool IsCanceledStatus()
        {
            return GetOrderStatus() == "취소";
        }

        public string GetTakeType()
        {
            return IsDeliveryOrder() ? "배달" : "포장";
        }

        public bool IsDeliveryOrder()
        {
            // Only DeliverySimpleId decides the order type. Whitespace counts as non-empty, and
            // null or "" means a pickup order.
            return !(string.IsNullOrEmpty(this.DeliverySimpleId));
        }
    }
}
