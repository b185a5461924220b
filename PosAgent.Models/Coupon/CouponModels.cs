using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PosAgent.Models.Common;

namespace PosAgent.Models.Coupon
{
    /// <summary>
    /// 쿠폰 사용 취소 요청 모델
    /// </summary>
    public class PutUseCancelCouponRequest
    {
        /// <summary>
        /// 프로젝트 ID
        /// </summary>
        [JsonProperty("projectId")]
        public string ProjectId { get; set; } = string.Empty;

        /// <summary>
        /// 매장 코드
        /// </summary>
        [JsonProperty("shopCode")]
        public string ShopCode { get; set; } = string.Empty;

        /// <summary>
        /// 요청 출처 (AGENT 고정)
        /// </summary>
        [JsonProperty("requestSource")]
        public string RequestSource { get; set; } = "AGENT";
        
        /// <summary>
        /// The parameterless constructor lets Newtonsoft.Json build the object; property
        /// initializers give ProjectId and ShopCode an empty string and RequestSource "AGENT" until
        /// a caller or the payload sets them.
        /// </summary>
        public PutUseCancelCouponRequest() { }
    }

    /// <summary>
    /// 쿠폰 사용 요청 모델
    /// </summary>
    public class PostUseCouponRequest
    {
        /// <summary>
        /// 프로젝트 ID
        /// </summary>
        [JsonProperty("projectId")]
        public string ProjectId { get; set; } = string.Empty;

        /// <summary>
        /// 매장 코드
        /// </summary>
        [JsonProperty("shopCode")]
        public string ShopCode { get; set; } = string.Empty;

        /// <summary>
        /// 요청 출처 (AGENT 고정)
        /// </summary>
        [JsonProperty("requestSource")]
        public string RequestSource { get; set; } = "AGENT";

        /// <summary>
        /// 쿠폰 대상 아이템 목록
        /// </summary>
        [JsonProperty("items")]
        public List<CouponTargetItem> Items { get; set; } = new List<CouponTargetItem>();
        
        /// <summary>
        /// Items starts as an empty list, so a request built here without items still serializes
        /// "items" as an empty array, never null.
        /// </summary>
        public PostUseCouponRequest() { }
    }

    /// <summary>
    /// 쿠폰 유효성 검사 및 할인 금액 계산 요청 모델
    /// </summary>
    public class PostValidateCouponRequest : PostUseCouponRequest
    {
        /// <summary>
        /// Adds no members; validation sends exactly the same body as a use request, so any field
        /// added to the base class goes to both endpoints.
        /// </summary>
        public PostValidateCouponRequest() { }
    }

    /// <summary>
    /// 무상품 쿠폰 사용 요청 모델
    /// </summary>
    public class PostUseWithoutItemCouponRequest
    {
        /// <summary>
        /// 프로젝트 ID
        /// </summary>
        [JsonProperty("projectId")]
        public string ProjectId { get; set; } = string.Empty;

        /// <summary>
        /// 매장 코드
        /// </summary>
        [JsonProperty("shopCode")]
        public string ShopCode { get; set; } = string.Empty;

        /// <summary>
        /// 요청 출처 (AGENT 고정)
        /// </summary>
        [JsonProperty("requestSource")]
        public string RequestSource { get; set; } = "AGENT";

        /// <summary>
        /// 주문 번호 (Optional - Nullable)
        /// </summary>
        [JsonProperty("orderNo", NullValueHandling = NullValueHandling.Ignore)]
        public string? OrderNo { get; set; }
        
        /// <summary>
        /// OrderNo is left out of the JSON entirely when null, because NullValueHandling.Ignore is
        /// set on it; an empty string is still sent.
        /// </summary>
        public PostUseWithoutItemCouponRequest() { }
    }

    /// <summary>
    /// 쿠폰 대상 아이템 모델
    /// </summary>
    public class CouponTargetItem
    {
        /// <summary>
        /// 포스 품목 코드
        /// </summary>
        [JsonProperty("posId")]
        public string PosId { get; set; } = string.Empty;

        /// <summary>
        /// 품목명
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// 가격
        /// </summary>
        [JsonProperty("price")]
        public decimal Price { get; set; }

        /// <summary>
        /// 수량
        /// </summary>
        [JsonProperty("quantity")]
        public int Quantity { get; set; }
        
        /// <summary>
        /// Price is decimal, so amounts such as 4500.5 keep their exact value through
        /// serialization.
        /// </summary>
        public CouponTargetItem() { }
    }

    /// <summary>
    /// 쿠폰 사용 응답 모델
    /// </summary>
    public class PostUseCouponResponse
    {
        /// <summary>
        /// 프로젝트 ID
        /// </summary>
        [JsonProperty("projectId")]
        public string ProjectId { get; set; } = string.Empty;

        /// <summary>
        /// 매장 코드
        /// </summary>
        [JsonProperty("shopCode")]
        public string ShopCode { get; set; } = string.Empty;

        /// <summary>
        /// 할인 금액
        /// </summary>
        [JsonProperty("discountAmount")]
        public decimal DiscountAmount { get; set; }

        /// <summary>
        /// 할인 대상 아이템 ID
        /// </summary>
        [JsonProperty("targetItemId")]
        public string? TargetItemId { get; set; }

        /// <summary>
        /// 할인 대상 타입 (PRODUCT / ORDER)
        /// </summary>
        [JsonProperty("discountTarget")]
        public string DiscountTarget { get; set; } = string.Empty;

        /// <summary>
        /// 할인 방식 (AMOUNT / RATE)
        /// </summary>
        [JsonProperty("discountMethod")]
        public string DiscountMethod { get; set; } = string.Empty;
        
        /// <summary>
        /// DiscountTarget and DiscountMethod stay empty strings when the response omits them, so
        /// callers comparing against PRODUCT or AMOUNT see no match rather than a null.
        /// </summary>
        public PostUseCouponResponse() { }
    }

    /// <summary>
    /// 쿠폰 유효성 검사 응답 모델
    /// </summary>
    public class PostValidateCouponResponse : PostUseCouponResponse
    {
        /// <summary>
        /// Shares every field with the use response; the validation result is read the same way.
        /// </summary>
        public PostValidateCouponResponse() { }
    }

    /// <summary>
    /// 무상품 쿠폰 사용 응답 모델
    /// </summary>
    public class PostUseWithoutItemCouponResponse
    {
        /// <summary>
        /// 프로젝트 ID
        /// </summary>
        [JsonProperty("projectId")]
        public string ProjectId { get; set; } = string.Empty;

        /// <summary>
        /// 매장 코드
        /// </summary>
        [JsonProperty("shopCode")]
        public string ShopCode { get; set; } = string.Empty;

        /// <summary>
        /// 사용된 쿠폰 번호
        /// </summary>
        [JsonProperty("couponNo")]
        public string CouponNo { get; set; } = string.Empty;

        /// <summary>
        /// 사용 일시 (UTC)
        /// </summary>
        [JsonProperty("usedAt")]
        public DateTime? UsedAt { get; set; }
        
        /// <summary>
        /// UsedAt is nullable, so a missing or null "usedAt" deserializes to null instead of
        /// DateTime.MinValue; convert with ToKst for display.
        /// </summary>
        public PostUseWithoutItemCouponResponse() { }
    }

    /// <summary>
    /// 고객 쿠폰 사용 이력 조회 응답 (페이지네이션)
    /// </summary>
    public class GetCouponHistoryResponse
    {
        /// <summary>
        /// 쿠폰 목록
        /// </summary>
        [JsonProperty("content")]
        public List<CouponHistory> Content { get; set; } = new List<CouponHistory>();

        /// <summary>
        /// 슬라이스 정보
        /// </summary>
        [JsonProperty("slice")]
        public SliceInfo Slice { get; set; } = new SliceInfo();
        
        /// <summary>
        /// Content and Slice are pre-filled, so a response lacking them gives an empty list and a
        /// zeroed SliceInfo rather than null.
        /// </summary>
        public GetCouponHistoryResponse() { }
    }

    /// <summary>
    /// 쿠폰 사용 이력
    /// </summary>
    public class CouponHistory
    {
        /// <summary>
        /// 쿠폰 ID
        /// </summary>
        [JsonProperty("couponId")]
        public string CouponId { get; set; } = string.Empty;

        /// <summary>
        /// 쿠폰 번호
        /// </summary>
        [JsonProperty("couponNo")]
        public string CouponNo { get; set; } = string.Empty;

        /// <summary>
        /// 쿠폰명
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; } = string.Empty;
        
        /// <summary>
        /// 쿠폰 상태 (ISSUED / USED)
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; } = string.Empty;

        /// <summary>
        /// 발급 일시 (UTC)
        /// </summary>
        [JsonProperty("issuedAt")]
        public DateTime? IssuedAt { get; set; }

        /// <summary>
        /// 사용 일시 (UTC)
        /// </summary>
        [JsonProperty("usedAt")]
        public DateTime? UsedAt { get; set; }
        
        /// <summary>
        /// IssuedAt and UsedAt are nullable; an ISSUED coupon can arrive with no UsedAt.
        /// </summary>
        public CouponHistory() { }
    }
}
