/*
 * Maps error code strings to fixed English messages. ApiHelper calls it for every response that is
 * not a success, passing either a code from the body or the numeric HTTP status. Lookups use the
 * dictionary's default comparer, so they are case-sensitive and an unmapped code still appears in
 * the returned text.
 */
using System.Collections.Generic;

namespace PosAgent.Core.Utils;

public static class ErrorMessageTranslator
{
    /// <summary>
    /// Keys must match exactly; e.g. "used_coupon" finds nothing and gets the unknown-code message.
    /// Numeric status codes such as "404" have no entry here.
    /// </summary>
    private static readonly Dictionary<string, string> ErrorCodeMap = new()
    {
        // 인증 및 프로젝트 관련
        { "INVALID_PROJECT_API_KEY", "Invalid project API key." },
        { "INVALID_SIGNATURE", "Invalid signature." },
        { "INVALID_EXTERNAL_AUTH_DATETIME", "Request timestamp is expired or invalid." },
        { "UNAUTHORIZED", "Unauthorized user." },
        { "ACCESS_DENIED", "Access denied." },
        { "INVALID_REQUEST", "Invalid request." },
        { "NOT_FOUND_PROJECT", "Project not found." },
        { "INTERNAL_SERVER_ERROR", "Internal server error. Please contact support." },
    
        // 주문 관련
        { "NOT_FOUND_ORDER", "Order not found." },
        { "INVALID_ORDER_STATUS", "Invalid order status." },
        { "INVALID_ORDER_ACTION", "Invalid order action." },
        { "ORDER_STATUS_UPDATE_FAILED", "Order cannot be canceled because the reward stamp has already been used." },

        // 상품 관련
        { "NOT_FOUND_SHOP_ITEM", "Shop item not found." },
        { "INVALID_ITEM", "Item is not available for sale." },
        { "SHOP_NOT_AVAILABLE", "Shop is not available for orders." },
    
        // 보상 / 적립 관련
        { "DUPLICATE_REWARD_ORDER_ID", "This order ID has already been processed." },
        { "REWARD_NOT_ALLOWED", "Membership rewards are not enabled for this shop." },
        { "NOT_FOUND_REWARD_POLICY", "Reward policy not found." },
        { "NOT_FOUND_REWARD_ITEM", "No eligible reward items found." },
        { "STAMP_EARN_LIMIT_EXCEEDED", "Stamp earn limit exceeded." },

        // 회원 / 포인트 관련
        { "NOT_FOUND_USER", "User not found." },
        { "INVALID_POINT_EARN_AMOUNT", "Invalid point earn amount." },
        { "INSUFFICIENT_POINT_BALANCE", "Insufficient point balance." },
        { "INSUFFICIENT_POINT_AMOUNT", "The points entered are below the minimum usage amount." },
        { "NOT_FOUND_USER_POINT", "Point record not found." },
        { "NOT_FOUND_POINT_USE_ITEM", "No eligible items found for point usage." },
    
        // 쿠폰 관련
        { "NOT_FOUND_USER_COUPON", "Coupon not found." },
        { "USED_COUPON", "This coupon has already been used." },
        { "EXPIRED_COUPON", "This coupon has expired." },
        { "INVALID_USER_COUPON_SHOP", "This coupon is not valid at this shop." },
        { "INVALID_USER_COUPON_ITEM", "This coupon cannot be applied to the selected items." },
        { "INVALID_USER_COUPON_ORDER_AMOUNT", "The order amount does not meet the minimum requirement for this coupon." }
    };

    public static string GetEnglishMessage(string code)
    {
        // Null and empty codes both get the generic text with no code attached.
        if (string.IsNullOrEmpty(code)) return "An unknown error occurred.";
        // An unmapped code is echoed back, e.g. "500" gives "An unknown error occurred. (Code:
        // 500)", so the raw value still shows in the message.
        return ErrorCodeMap.TryGetValue(code, out var message) ? message : $"An unknown error occurred. (Code: {code})";
    }
}
