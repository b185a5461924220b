using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PosAgent.Models.Common;
using PosAgent.Models.Enums;
using PosAgent.Models.Order;

namespace PosAgent.Services.Order.Facade
{
    /// <summary>
    /// 注文APIのFacadeインターフェース
    /// </summary>
    public interface IOrderFacade
    {
        /// <summary>注文一覧取得</summary>
        Task<ApiResponse<List<OrderSummary>>> GetOrdersAsync(string shopCode, DateTime dateFrom, DateTime dateTo);

        /// <summary>注文内容詳細取得</summary>
        Task<ApiResponse<OrderDetailResponse>> GetOrderDetailAsync(string orderNo);

        /// <summary>注文受付（受付完了）</summary>
        Task<ApiResponse<object>> AcceptOrderAsync(string orderNo, int readyTime);

        /// <summary>受け取り依頼（商品提示）</summary>
        Task<ApiResponse<object>> RequestPickupAsync(string orderNo);

        /// <summary>商品準備完了通知</summary>
        Task<ApiResponse<object>> RequestPickupNotificationAsync(string orderNo, string message);

        /// <summary>注文完了（受け取り完了）</summary>
        Task<ApiResponse<object>> CompleteOrderAsync(string orderNo);

        /// <summary>キャンセル（理由コードチェック付き）</summary>
        Task<ApiResponse<object>> CancelOrderAsync(string orderNo, OrderCancelReason reason, string message);

        /// <summary>却下（理由コードチェック付き）</summary>
        Task<ApiResponse<object>> RejectOrderAsync(string orderNo, OrderCancelReason reason, string message);

        /// <summary>待機注文一括完了処理</summary>
        Task<ApiResponse<object>> CompleteOrderAllAsync(string shopCode, DateTime dateFrom, DateTime dateTo);
    }
}
