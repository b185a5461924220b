namespace PosAgent.Services.Socket.Facade
{
    using System;
    using System.Threading.Tasks;
    using PosAgent.Models.Socket;

    /// <summary>
    /// UP-Cloud Socket Facade 인터페이스
    /// </summary>
    public interface ISocketFacade
    {
        /// <summary>
        /// 연결 상태 변경 이벤트
        /// </summary>
        event Action<ConnectionStatus, string?>? OnConnectionStatusChanged;

        /// <summary>
        /// 신규 주문 이벤트
        /// </summary>
        event Action<OrderPayload>? OnOrderCreated;

        /// <summary>
        /// 결제 완료 이벤트
        /// </summary>
        event Action<OrderPayload>? OnPaymentCompleted;

        /// <summary>
        /// 주문 취소 이벤트
        /// </summary>
        event Action<OrderPayload>? OnOrderCancelled;

        /// <summary>
        /// 매장 운영상태 변경 이벤트
        /// </summary>
        event Action<ShopOperatingStatusPayload>? OnShopOperatingStatusChanged;

        /// <summary>
        /// 매장 접속
        /// </summary>
        Task ConnectAsync(string projectId, string projectApiKey, string shopCode);

        /// <summary>
        /// 연결 해제
        /// </summary>
        Task DisconnectAsync();
    }
}
