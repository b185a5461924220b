/*
 * Holds a daily sales closing result read with Newtonsoft.Json. One response object carries the
 * day's totals and three breakdown lists: per tax, per payment method and per sales channel, each
 * using a small row type. The gross, net and discount figures are nullable, so a missing JSON
 * field stays distinct from zero. Two computed properties are ignored by JSON; they use the gross
 * figure when it is present and otherwise fall back to the older total fields.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PosAgent.Models.Shop;

#region 일매출 마감 응답
public class DailySalesClosingResponse
{
    [JsonProperty("businessDate")]
    public string BusinessDate { get; set; } = string.Empty;

    [JsonProperty("bizNum")]
    public string? BizNum { get; set; }

    [JsonProperty("lastUpdatedAt")]
    public DateTime? LastUpdatedAt { get; set; }

    // 하위 호환을 위해 유지합니다. grossSalesAmount가 없을 때 표시용 총 매출로 사용됩니다.
    [JsonProperty("totalSalesAmount")]
    public decimal TotalSalesAmount { get; set; }

    [JsonProperty("transactionCount")]
    public long TransactionCount { get; set; }

    [JsonProperty("grossSalesAmount")]
    public decimal? GrossSalesAmount { get; set; }

    [JsonProperty("netSalesAmount")]
    public decimal? NetSalesAmount { get; set; }

    [JsonProperty("grossTransactionCount")]
    public long? GrossTransactionCount { get; set; }

    [JsonProperty("netTransactionCount")]
    public long? NetTransactionCount { get; set; }

    /// <summary>
    /// Unlike the gross, net and discount fields, cancellation values are non-nullable, so a
    /// missing field reads as 0.
    /// </summary>
    [JsonProperty("cancellationCount")]
    public long CancellationCount { get; set; }

    [JsonProperty("cancellationAmount")]
    public decimal CancellationAmount { get; set; }

    [JsonProperty("discountCount")]
    public long? DiscountCount { get; set; }

    [JsonProperty("discountAmount")]
    public decimal? DiscountAmount { get; set; }

    /// <summary>
    /// The three lists start empty, so callers can iterate them without null checks when the field
    /// is absent from the JSON.
    /// </summary>
    [JsonProperty("taxes")]
    public List<DailySalesClosingTax> Taxes { get; set; } = new List<DailySalesClosingTax>();

    [JsonProperty("payments")]
    public List<DailySalesClosingPayment> Payments { get; set; } = new List<DailySalesClosingPayment>();

    [JsonProperty("salesChannels")]
    public List<DailySalesClosingChannel> SalesChannels { get; set; } = new List<DailySalesClosingChannel>();

    /// <summary>
    /// Only null triggers the fallback. With grossSalesAmount absent and totalSalesAmount 12000
    /// this gives 12000; with grossSalesAmount 15000 it gives 15000; with grossSalesAmount 0 it
    /// gives 0.
    /// </summary>
    [JsonIgnore]
    public decimal DisplayGrossSalesAmount => GrossSalesAmount ?? TotalSalesAmount;

    /// <summary>
    /// Counts use the same fallback: grossTransactionCount is used whenever it is present, even as
    /// 0, and otherwise transactionCount is used.
    /// </summary>
    [JsonIgnore]
    public long DisplayTransactionCount => GrossTransactionCount ?? TransactionCount;
}
#endregion

#region 일매출 마감 세부 항목
public class DailySalesClosingTax
{
    [JsonProperty("taxRate")]
    public int TaxRate { get; set; }

    [JsonProperty("taxType")]
    public string TaxType { get; set; } = string.Empty;

    [JsonProperty("salesAmount")]
    public decimal SalesAmount { get; set; }

    [JsonProperty("taxAmount")]
    public decimal TaxAmount { get; set; }
}

public class DailySalesClosingPayment
{
    [JsonProperty("paymentMethod")]
    public string PaymentMethod { get; set; } = string.Empty;

    [JsonProperty("transactionCount")]
    public long TransactionCount { get; set; }

    [JsonProperty("amount")]
    public decimal Amount { get; set; }
}

public class DailySalesClosingChannel
{
    [JsonProperty("salesChannel")]
    public string SalesChannel { get; set; } = string.Empty;

    [JsonProperty("transactionCount")]
    public long TransactionCount { get; set; }

    [JsonProperty("amount")]
    public decimal Amount { get; set; }
}
#endregion
