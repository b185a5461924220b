/*
 * Calls the order REST endpoints under AppConfig.BaseUrl through ApiHelper.RequestAsync. Every
 * call sends the same bearer token and project ID headers, given once to the constructor, and
 * passes 10 as the last argument. GetAllOrdersAsync calls GetOrdersAsync page by page, 100 orders
 * per page, until the server marks a page as last. Reads pass their parameters as a JSON object
 * string, and status changes, cancels and pickup notices send JSON bodies. Responses come back as
 * ApiHelper returns them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PosAgent.Core.App;
using PosAgent.Core.Utils;
using PosAgent.Models.Common;
using PosAgent.Models.Order;
using System.Collections.Generic;

namespace PosAgent.Services.Order.API
{
    /// <summary>
    /// 주문 서비스 구현체
    /// </summary>
    public class OrderService : IOrderService
    {
        /// <summary>
        /// The project ID and token are fixed for the life of the instance; a new token needs a new
        /// OrderService.
        /// </summary>
        private readonly string _projectId;
        private readonly string _accessToken;
        /// <summary>
        /// Read on every call, so a change to AppConfig.BaseUrl applies to the next request.
        /// </summary>
        private string BaseUrl => AppConfig.BaseUrl;

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="projectId">프로젝트 ID</param>
        /// <param name="accessToken">액세스 토큰</param>
        public OrderService(string projectId, string accessToken)
        {
            _projectId = projectId;
            _accessToken = accessToken;
        }

        /// <summary>
        /// 매장 주문 이력 전체 조회 (페이지네이션 자동 처리)
        /// </summary>
        /// <param name="shopCode">매장코드</param>
        /// <param name="dateFrom">조회 시작일</param>
        /// <param name="dateTo">조회 종료일</param>
        /// <returns>전체 주문 이력 목록</returns>
        public async Task<ApiResponse<List<OrderSummary>>> GetAllOrdersAsync(string shopCode, DateTime dateFrom, DateTime dateTo)
        {
            List<OrderSummary> allOrders = new List<OrderSummary>();
            // Pages are numbered from 0.
            int currentPage = 0;
            bool hasMoreData = true;

            while (hasMoreData)
            {
                // The page size is fixed at 100. For example, if the server holds 250 orders and
                // marks the third page last, this loop makes 3 requests and collects 100, 100 and
                // 50 orders.
                ApiResponse<GetOrdersResponse> response = await GetOrdersAsync(shopCode, dateFrom, dateTo, currentPage, 100);

                // A failure on any page drops every order already collected and returns only that
                // page's code and message.
                if (response.Code != "SUCCESS")
                {
                    return new ApiResponse<List<OrderSummary>>
                    {
                        Code = response.Code,
                        Message = response.Message,
                        Data = null
                    };
                }

                // A successful page with no content adds nothing but does not stop the loop on its
                // own.
                if (response.Data?.Content != null)
                {
                    allOrders.AddRange(response.Data.Content);
                }

                // Missing Data counts as the last page, so a null slice cannot keep the loop
                // running forever.
                hasMoreData = !(response.Data?.Slice.Last ?? true);
                currentPage++;
            }

            return new ApiResponse<List<OrderSummary>>
            {
                Code = "SUCCESS",
                Message = "OK",
                Data = allOrders
            };
        }

        /// <summary>
        /// 매장 주문 이력 조회 (단일 페이지)
        /// </summary>
        /// <param name="shopCode">매장코드</param>
        /// <param name="dateFrom">조회 시작일</param>
        /// <param name="dateTo">조회 종료일</param>
        /// <param name="page">페이지 번호</param>
        /// <param name="size">페이지 크기</param>
        /// <returns>주문 이력 결과</returns>
        public async Task<ApiResponse<GetOrdersResponse>> GetOrdersAsync(string shopCode, DateTime dateFrom, DateTime dateTo, int page, int size)
        {
            // Lists use the plural path, while the status, cancel and pickup calls below use the
            // singular "/v0/order/".
            string url = BaseUrl + "/v0/orders";
            Dictionary<string, string> headers = new Dictionary<string, string>
            {
                { "Authorization", "Bearer " + _accessToken },
                { "Norvovex-Project-ID", _projectId }
            };

            // Parameters go to ApiHelper as a JSON object string. Dates are formatted
            // "yyyy-MM-dd", so the time of day in dateFrom and dateTo is ignored.
            string queryParams = new JObject
            {
                ["shopCode"] = shopCode,
                ["from"] = dateFrom.ToString("yyyy-MM-dd"),
                ["to"] = dateTo.ToString("yyyy-MM-dd"),
                ["page"] = page,
                ["size"] = size,
                ["sortBy"] = "CreatedAtDesc"
            }.ToString();

            return await ApiHelper.RequestAsync<GetOrdersResponse>(url, queryParams, "GET", "", headers, 10);
        }

        public async Task<ApiResponse<OrderDetailResponse>> GetOrderDetailAsync(string orderNo)
        {
            // The order number is appended to the path as given.
            string url = BaseUrl + "/v0/orders/" + orderNo;
            Dictionary<string, string> headers = new Dictionary<string, string>
            {
                { "Authorization", "Bearer " + _accessToken },
                { "Norvovex-Project-ID", _projectId }
            };

            // An empty parameter string is sent because the order number is already in the path.
            return await ApiHelper.RequestAsync<OrderDetailResponse>(url, string.Empty, "GET", "", headers, 10);
        }

        public async Task<ApiResponse<object>> UpdateOrderStatusAsync(string orderNo, UpdateOrderStatusRequest request)
        {
            // One endpoint serves every status change; the Action field in the body picks which
            // change is made.
            string url = BaseUrl + "/v0/order/" + orderNo;
            Dictionary<string, string> headers = new Dictionary<string, string>
            {
                { "Authorization", "Bearer " + _accessToken },
                { "Norvovex-Project-ID", _projectId }
            };

            // The request object is sent as a JSON body with PUT.
            string jsonBody = JsonConvert.SerializeObject(request);

            return await ApiHelper.RequestAsync<object>(url, jsonBody, "PUT", "json", headers, 10);
        }

        public async Task<ApiResponse<object>> CancelOrderAsync(string orderNo, CancelOrderRequest request)
        {
            // Both cancel and reject go to this path; OrderFacade tells them apart by the Action
            // field.
            string url = BaseUrl + "/v0/order/" + orderNo + "/cancel";
            Dictionary<string, string> headers = new Dictionary<string, string>
            {
                { "Authorization", "Bearer " + _accessToken },
                { "Norvovex-Project-ID", _projectId }
            };

            string jsonBody = JsonConvert.SerializeObject(request);

            return await ApiHelper.RequestAsync<object>(url, jsonBody, "POST", "json", headers, 10);
        }

        public async Task<ApiResponse<object>> RequestPickupNotificationAsync(string orderNo, string message)
        {
            string url = BaseUrl + "/v0/order/" + orderNo + "/pickup-noti";
            Dictionary<string, string> headers = new Dictionary<string, string>
            {
                { "Authorization", "Bearer " + _accessToken },
                { "Norvovex-Project-ID", _projectId }
            };
            // Only the message is sent in the body; the order number is in the path.
            PickupRemindRequest body = new PickupRemindRequest { Message = message };
            string jsonBody = JsonConvert.SerializeObject(body);
            return await ApiHelper.RequestAsync<object>(url, jsonBody, "POST", "json", headers, 10);
        }

        /// <summary>
        /// 일괄 완료 처리 (결제 완료 건만)
        /// </summary>
        public async Task<ApiResponse<object>> UpdateOrderBulkDoneAsync(string shopCode, DateTime dateFrom, DateTime dateTo)
        {
            string url = BaseUrl + "/v0/orders/bulk-done";
            Dictionary<string, string> headers = new Dictionary<string, string>
            {
                { "Authorization", "Bearer " + _accessToken },
                { "Norvovex-Project-ID", _projectId }
            };

            // The range is sent as a JSON body, not as query parameters, and dates are formatted
            // the same way as in GetOrdersAsync.
            string jsonBody = new JObject
            {
                ["shopCode"] = shopCode,
                ["from"] = dateFrom.ToString("yyyy-MM-dd"),
                ["to"] = dateTo.ToString("yyyy-MM-dd")
            }.ToString();

            return await ApiHelper.RequestAsync<object>(url, jsonBody, "PUT", "json", headers, 10);
        }
    }
}
