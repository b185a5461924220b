using Newtonsoft.Json;
using PosAgent.Core.Utils;
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PosAgent.Services.Socket
{
    /// <summary>
    /// Line-oriented TCP client: outgoing JSON ends with a newline, and incoming text is raised
    /// one line at a time.
    /// </summary>
    public class SocketClientService : IDisposable
    {
        private TcpClient? _client;
        private NetworkStream? _stream;
        private CancellationTokenSource _cts = new();

        public string HostUrl { get; set; } = string.Empty;
        public string Port { get; set; } = string.Empty;

        /// <summary>
        /// 수신 이벤트 (외부에서 구독해 처리)
        /// </summary>
        public event Action<string>? MessageReceived;  // null 허용


        /// <summary>
        /// 서버 연결
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ConnectAsync()
        {
            try
            {
                // A connection still open is closed first, so its client and stream are released.
                Close();
                _client = new TcpClient();
                // Port is kept as a string and converted only at connect time, so a bad value
                // surfaces as a connect failure.
                var port = DataTypeUtil.ConvertToInt(Port);
                await _client.ConnectAsync(HostUrl, port);
                _stream = _client.GetStream();
                // A fresh token source is made after connecting because Close cancels the previous
                // one and a cancelled source cannot be reused.
                _cts = new CancellationTokenSource();

                // 수신 스레드 시작
                _ = Task.Run(() => ReceiveLoopAsync(_cts.Token));

                // Returns as soon as the receive loop is started; a later read failure shows up
                // only through the log and the closed connection.
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteLog($"[Socket] 서버 연결 실패: {ex.Message}");
                Close();
                return false;
            }
        }

        /// <summary>
        /// 수신 루프
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        private async Task ReceiveLoopAsync(CancellationToken token)
        {
            // One read fills at most 4096 bytes; the decoder keeps a character split across reads,
            // and the text is held until its newline arrives.
            var buffer = new byte[4096];
            var decoder = Encoding.UTF8.GetDecoder();
            var chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
            var pending = new StringBuilder();
            while (!token.IsCancellationRequested)
            {
                int len;
                try
                {
                    if (_stream == null) break;

                    len = await _stream.ReadAsync(buffer, 0, buffer.Length, token);
                    // Zero bytes means the peer closed its side, so the loop ends and the
                    // connection is closed.
                    if (len == 0) break;
                }
                catch (Exception ex)
                {
                    Logger.WriteLog($"[Socket] 수신 중 오류: {ex.Message}");
                    break;
                }

                // One read may hold several newline-separated messages, or part of one.
                pending.Append(chars, 0, decoder.GetChars(buffer, 0, len, chars, 0));
                string text = pending.ToString();
                int newline;
                while ((newline = text.IndexOf('\n')) >= 0)
                {
                    MessageReceived?.Invoke(text.Substring(0, newline).Trim());
                    text = text.Substring(newline + 1);
                }
                pending.Clear().Append(text);
            }
            // Reached on any exit from the loop, so this client closes itself when the server
            // drops; not after Close, whose caller may already have made a new connection.
            if (!token.IsCancellationRequested) Close();
        }

        /// <summary>
        /// 로그인
        /// </summary>
        /// <param name="id"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public async Task<bool> LoginAsync(string id, string password)
        {
            var payload = new
            {
                type = "1001",
                id = id,
                password = password,
                timestamp = DateTimeOffset.Now.ToUnixTimeSeconds()
            };
            return await SendJsonAsync(payload);
        }

        /// <summary>
        /// 로그인 체크
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<bool> CheckLoginAsync(string id)
        {
            var payload = new
            {
                type = "1003",
                id = id
            };
            return await SendJsonAsync(payload);
        }



        /// <summary>
        /// JSON 전송 (개행 포함)
        /// </summary>
        /// <param name="payload"></param>
        /// <returns></returns>
        public async Task<bool> SendJsonAsync(object payload)
        {
            // Returns false without throwing when no connection was made.
            if (_stream == null) return false;

            try
            {
                // 전송 시에는 payload 를 JSON 문자로 변환 후 개행문자 포함해서 전송함
                string jsonStr = string.Concat(JsonConvert.SerializeObject(payload), "\n");
                byte[] sendBytes = Encoding.UTF8.GetBytes(jsonStr);

                await _stream.WriteAsync(sendBytes, 0, sendBytes.Length);
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteLog($"[Socket] 전송 실패: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// 연결 종료
        /// </summary>
        public void Close()
        {
            // Order matters: cancelling first lets the receive loop see the token before its
            // stream is closed under it.
            try
            {
                _cts.Cancel();
                _stream?.Close();
                _client?.Close();
            }
            catch (Exception ex)
            {
                Logger.WriteLog($"[Socket] 종료 중 오류: {ex.Message}");
            }
        }

        public void Dispose()
        {
            Close();
            // Disposing the token source after Close is final; calling ConnectAsync again later
            // makes a new one.
            _cts.Dispose();
        }
    }
}
