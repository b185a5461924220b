using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using PosAgent.Models.Common;
using PosAgent.Models.Order;

namespace PosAgent.Services.Order.API
{
    /// <summary>
    /// 注文API サービスインターフェース
    /// </summary>
    public interface IOrderService
    {
        /// <summary>注文一覧取得（全ページ）</summary>
        Task<ApiResponse<List<OrderSummary>>> GetAllOrdersAsync(string shopCode, DateTime dateFrom, DateTime dateTo);

        /// <summary>注文一覧取得</summary>
        Task<ApiResponse<GetOrdersResponse>> GetOrdersAsync(string shopCode, DateTime dateFrom, DateTime dateTo, int page, int size);

        /// <summary>注文内容詳細取得</summary>
        Task<ApiResponse<OrderDetailResponse>> GetOrderDetailAsync(string orderNo);

        /// <summary>注文ステータス変更</summary>
        Task<ApiResponse<object>> UpdateOrderStatusAsync(string orderNo, UpdateOrderStatusRequest request);

        /// <summary>注文キャンセル</summary>
        Task<ApiResponse<object>> CancelOrderAsync(string orderNo, CancelOrderRequest request);

        /// <summary>商品準備完了通知</summary>
        Task<ApiResponse<object>> RequestPickupNotificationAsync(string orderNo, string message);

        /// <summary>注文一括完了処理</summary>
        Task<ApiResponse<object>> UpdateOrderBulkDoneAsync(string shopCode, DateTime dateFrom, DateTime dateTo);
    }
}
