/*
 * Holds one membership history entry (a stamp, point or coupon, chosen by Type) and turns its raw
 * Status, NumericAmount and Date into display text. Type decides which status wording applies,
 * whether an amount is shown at all, and which cancel or use actions the UI offers.
 */
using System;
using PosAgent.Core;

namespace PosAgent.ViewModels.Membership;

public class HistoryItemViewModel : BaseViewModel
{
    public string Id { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty; // ISSUED, USED, CANCELED, ADMIN_CANCELED, EXPIRED
    public string Type { get; set; } = string.Empty;
    public string RawTitle { get; set; } = string.Empty; // title 
    public DateTime Date { get; set; }

    // 포인트: + -  : 값이 음수면 알아서 - 나옴
    public int NumericAmount { get; set; }
    public bool? IsCancelable { get; set; }

    // Utility props for UI
    public string ViewTitle
    {
        get
        {
            // Stamp and point rows reuse the translated status as their title, coupons show
            // RawTitle, and any other Type gets an empty title.
            return Type switch
            {
                "스탬프" => ViewStatusText,
                "포인트" => ViewStatusText,
                "쿠폰" => RawTitle,
                _ => string.Empty
            };
        }
    }

    public string ViewAmountText
    {
        get
        {
            // 취소 상태 판별
            bool isCanceled = Type switch
            {
                "스탬프" => Status == "CANCELED" || Status == "ADMIN_CANCELED",
                "포인트" => Status == "EARN_CANCELED",
                _ => false
            };

            // Cancelled rows always print a leading minus from the absolute value. For example, a
            // stamp with amount 3 and Status CANCELED shows "-3개", while uncancelled 3 shows
            // "+3개", -2 shows "-2개" and 0 shows "0개".
            int absoluteValue = Math.Abs(NumericAmount);

            switch (Type)
            {
                case "스탬프":
                    // 취소 시 오직 '-' 접두사만 부활 (NumericAmount의 +부호 배제)
                    return isCanceled ? $"-{absoluteValue}개" : $"{(NumericAmount > 0 ? "+" : "")}{NumericAmount}개";
                // N0 adds group separators for the current culture, so 1500 uncancelled shows as
                // "+1,500P" where commas are used.
                case "포인트":
                    // 취소 시 오직 '-' 접두사만 부활
                    return isCanceled ? $"-{absoluteValue:N0}P" : $"{(NumericAmount > 0 ? "+" : "")}{NumericAmount:N0}P";
                default:
                    return string.Empty;
            }
        }
    }

    public string ViewDateText => Date.ToString("yyyy.MM.dd HH:mm");

    public string ViewStatusText
    {
        get
        {
            // Statuses missing from a Type's table pass through unchanged, and an unknown Type
            // yields an empty string.
            return Type switch
            {
                "스탬프" => Status switch
                {
                    "ISSUED" => "Earned",
                    "USED" => "Converted",
                    "CANCELED" => "Cancelled",
                    "ADMIN_CANCELED" => "Admin Cancelled",
                    _ => Status
                },
                "포인트" => Status switch
                {
                    "EARNED" => "Earned",
                    "EARN_CANCELED" => "Earn Cancelled",
                    "USED" => "Used",
                    "USE_CANCELED" => "Use Cancelled",
                    _ => Status
                },
                "쿠폰" => Status switch
                {
                    "ISSUED" => "Issued",
                    "USED" => "Used",
                    "EXPIRED" => "Expired",
                    "CANCELLED" => "Cancelled",
                    _ => Status
                },
                _ => string.Empty
            };
        }
    }

    /// <summary>
    /// Only stamp rows still in ISSUED state may be cancelled.
    /// </summary>
    public bool CanCancel => Type == "스탬프" && Status == "ISSUED";
    public bool CanUseOrCancelCoupon => Type == "쿠폰" && (Status == "ISSUED" || Status == "USED");
}
