/*
 * Maps a user profile response: identity and barcode, coupon, stamp and point balances, a phone
 * number, and two embedded lists of recent orders and active coupons. RecentOrder adds a formatted
 * date for display. CouponInfo holds each coupon's value, its validity window and its discount
 * rules as strings.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PosAgent.Models.Common;

namespace PosAgent.Models.User;

#region 프로필 조회 응답 Class
// 사용자 프로필
public class GetProfileResponse
{
	[JsonProperty("id")]
	public string Id { get; set; } = string.Empty;
	
	[JsonProperty("barcode")]
	public string Barcode { get; set; } = string.Empty;
	
	[JsonProperty("nickname")]
	public string Nickname { get; set; } = string.Empty;
	
	/// <summary>
	/// Counts and points are longs and default to 0 when absent.
	/// </summary>
	[JsonProperty("couponCount")]
	public long CouponCount { get; set; }
	
	[JsonProperty("stampCount")]
	public long StampCount { get; set; }
	
	[JsonProperty("points")]
	public long Points { get; set; }
	
	[JsonProperty("phoneNumber")]
	public string PhoneNumber { get; set; } = string.Empty;
	
	[JsonProperty("recentOrders")]
	public List<RecentOrder>	RecentOrders { get; set; } = new List<RecentOrder>();
	
	[JsonProperty("activeCoupons")]
	public List<CouponInfo> ActiveCoupons { get; set; } = new List<CouponInfo>();
}

public class RecentOrder
{
	/// <summary>
	/// Order number is a long here, while OrderPayload treats orderNo as a string.
	/// </summary>
	[JsonProperty("orderNo")]
	public long OrderNo { get; set; }
	
	[JsonProperty("createdAt")]
	public DateTime CreatedAt { get; set; }
	
	/// <summary>
	/// Formats CreatedAt as a four-digit year, two-digit month and two-digit day joined by literal
	/// dots. It has no JsonIgnore, so Newtonsoft also writes it out when the object is serialized.
	/// </summary>
	public string ViewOrderDate => CreatedAt.ToString("yyyy.MM.dd");
	
	[JsonProperty("orderName")]
	public string OrderName { get; set; } = string.Empty;
	
	[JsonProperty("orderStatus")]
	public string	OrderStatus { get; set; } = string.Empty;
	
	[JsonProperty("type")]
	public string Type { get; set; } = string.Empty;
	
}


public class CouponInfo
{
	[JsonProperty("couponNo")]
	public string CouponNo { get; set; } = string.Empty;
	
	[JsonProperty("discountValue")]
	public long DiscountValue { get; set; }
	
	[JsonProperty("issuedAt")]
	public DateTime IssuedAt { get; set; }
	
	/// <summary>
	/// Issue and expiry times are non-nullable, so a missing value becomes DateTime.MinValue.
	/// </summary>
	[JsonProperty("expiresAt")]
	public DateTime ExpiresAt { get; set; } 
	
	[JsonProperty("couponTitle")]
	public string CouponTitle { get; set; } = string.Empty;
	
	[JsonProperty("discountTarget")]
	public string DiscountTarget { get; set; } = string.Empty;
	
	[JsonProperty("discountMethod")]
	public string DiscountMethod { get; set; } = string.Empty;
}
#endregion
