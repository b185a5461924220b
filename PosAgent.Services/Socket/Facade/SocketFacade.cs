/*
 * Owns a WebSocketClientService, sets it up for a project and shop, and turns its raw events into
 * typed events. Each incoming text is parsed once as SocketMessage<object> to read its messageType
 * and eventType. It is then parsed again with the payload type that matches the event. Error
 * messages and unknown events are only logged, and every exception in message handling is caught
 * and logged. Socket connect and disconnect events become ConnectionStatus changes with fixed
 * texts.
 */
using Newtonsoft.Json;
using PosAgent.Core.App;
using PosAgent.Core.Utils;
using PosAgent.Models.Socket;
using System;
using System.Threading.Tasks;

namespace PosAgent.Services.Socket.Facade
{
    public class SocketFacade : ISocketFacade
    {
        private readonly WebSocketClientService _socketService;

        public SocketFacade()
        {
            // The handlers are attached here, once, so they are in place before any ConnectAsync
            // and stay attached across reconnects of the same service.
            _socketService = new WebSocketClientService();

            // 이벤트 중계 (WebSocketClientService -> SocketFacade -> UI)
            _socketService.Connected += OnSocketConnected;
            _socketService.Disconnected += OnSocketDisconnected;
            _socketService.MessageReceived += OnMessageReceived;
        }

        /// <summary>
        /// Each event starts with a no-op handler, so raising it with no subscribers does nothing.
        /// </summary>
        public event Action<ConnectionStatus, string> OnConnectionStatusChanged = (_, _) => { };
        public event Action<OrderPayload> OnOrderCreated = _ => { };
        public event Action<OrderPayload> OnPaymentCompleted = _ => { };
        public event Action<OrderPayload> OnOrderCancelled = _ => { };
        public event Action<ShopOperatingStatusPayload> OnShopOperatingStatusChanged = _ => { };

        public async Task ConnectAsync(string projectId, string projectApiKey, string shopCode)
        {
            // The URL, ids and key are set on the service before its ConnectAsync runs.
            _socketService.WebSocketUrl = AppConfig.WebSocketUrl;
            _socketService.ProjectId = projectId;
            _socketService.ShopCode = shopCode;

            // Store the encrypted API key in the service by calling the Utility class.
            _socketService.EncryptedApiKey = NorvovexUtil.Encrypt(projectApiKey);

            // Connecting is raised before the await. Connected comes later from the service's
            // Connected event.
            OnConnectionStatusChanged?.Invoke(ConnectionStatus.Connecting, "Connecting...");
            await _socketService.ConnectAsync();
        }

        public async Task DisconnectAsync()
        {
            // Only the socket is closed; the event subscriptions stay attached for a later
            // ConnectAsync.
            await _socketService.CloseAsync();
        }

        private void OnSocketConnected()
        {
            OnConnectionStatusChanged?.Invoke(ConnectionStatus.Connected, "Connection successful.");
        }

        private void OnSocketDisconnected()
        {
            OnConnectionStatusChanged?.Invoke(ConnectionStatus.Disconnected, "Connection lost. Attempting to reconnect...");
        }

        private void OnMessageReceived(string jsonMessage)
        {
            try
            {
                // This first pass reads only the envelope fields; the payload stays untyped until
                // the switch below.
                var baseMessage = JsonConvert.DeserializeObject<SocketMessage<object>>(jsonMessage);
                if (baseMessage == null) return;

                // 에러 메시지(messageType: "error") 확인
                if (baseMessage.MessageType?.ToLower() == "error" && baseMessage.Error != null)
                {
                    // This runs only when messageType is "error" in any letter case and an Error
                    // object is present. An error message without one falls through to the event
                    // switch.
                    Logger.WriteLog($"[WebSocket Error] Code: {baseMessage.Error.Code}, Message: {baseMessage.Error.Message}");
                    return;
                }

                // 일반 메시지 처리
                switch (baseMessage.EventType)
                {
                    case "ORDER_CREATED":
                        // The same text is parsed again with the concrete payload type. A message
                        // whose payload is missing or null is dropped without a log entry.
                        var orderCreated = JsonConvert.DeserializeObject<SocketMessage<OrderPayload>>(jsonMessage);
                        if (orderCreated?.Payload != null)
                        {
                            OnOrderCreated?.Invoke(orderCreated.Payload);
                            Logger.WriteLog($"[WebSocket] Received ORDER_CREATED for Order ID: {orderCreated.Payload.OrderNo}");
                        }
                        break;

                    case "ORDER_CANCELLED":
                    // Both event names raise OnOrderCancelled, and the log shows which of the two
                    // arrived.
                    case "ORDER_STATUS_CANCELLED":
                        var orderCancelled = JsonConvert.DeserializeObject<SocketMessage<OrderPayload>>(jsonMessage);
                        if (orderCancelled?.Payload != null)
                        {
                            OnOrderCancelled?.Invoke(orderCancelled.Payload);
                            Logger.WriteLog($"[WebSocket] Received {baseMessage.EventType} for Order ID: {orderCancelled.Payload.OrderNo}");
                        }
                        break;

                    case "PAYMENT_COMPLETED":
                        var paymentCompleted = JsonConvert.DeserializeObject<SocketMessage<OrderPayload>>(jsonMessage);
                        if (paymentCompleted?.Payload != null)
                        {
                            OnPaymentCompleted?.Invoke(paymentCompleted.Payload);
                            Logger.WriteLog($"[WebSocket] Received PAYMENT_COMPLETED for Order ID: {paymentCompleted.Payload.OrderNo}");
                        }
                        break;

                    case "SHOP_OPERATING_STATUS_CHANGED":
                        var statusChanged = JsonConvert.DeserializeObject<SocketMessage<ShopOperatingStatusPayload>>(jsonMessage);
                        if (statusChanged?.Payload != null)
                        {
                            OnShopOperatingStatusChanged?.Invoke(statusChanged.Payload);
                            Logger.WriteLog($"[WebSocket] Received SHOP_OPERATING_STATUS_CHANGED: {statusChanged.Payload.PreviousStatus} -> {statusChanged.Payload.NewStatus} (shop: {statusChanged.Payload.ShopCode})");
                        }
                        break;

                    default:
                        // A null EventType also ends up here and is logged as ''.
                        Logger.WriteLog($"[WebSocket] Received unknown event type: '{baseMessage.EventType}'");
                        break;
                }
            }
            catch (JsonException ex)
            {
                // This catches a JsonException from either parse pass and logs the raw message
                // text.
                Logger.WriteLog($"[WebSocket] Failed to deserialize message: {jsonMessage}. Error: {ex.Message}");
            }
            catch (Exception ex)
            {
                // Subscribers are invoked inside the try, so exceptions they throw are caught and
                // logged here too.
                Logger.WriteLog($"[WebSocket] An unexpected error occurred while processing a message: {ex.Message}");
            }
        }
    }
}
