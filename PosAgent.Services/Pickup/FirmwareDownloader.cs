/*
 * Fetches a JSON firmware manifest and downloads a firmware archive over HTTP, hashing the bytes
 * with SHA-256 as they are copied into memory. The buffered stream is returned only if that hash
 * matches the expected value. The manifest URL is rebuilt on each access from a base URL and an
 * environment-dependent file name. Both public methods log their failures and return null instead
 * of throwing, so callers test for null. Instances built with the parameterless constructor share
 * one static HttpClient.
 */
using Newtonsoft.Json;
using PosAgent.Core.App;
using PosAgent.Core.Utils;
using PosAgent.Models.Pickup;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;

namespace PosAgent.Services.Pickup
{
    /// <summary>
    /// Pickup Edge 펌웨어 바이너리(tar.gz) 자동 다운로더.
    /// 매니페스트(latest.json) 조회 → tar.gz 다운로드 → SHA-256 무결성 검증.
    /// 실패는 null 반환(로그만 남김).
    /// </summary>
    public interface IFirmwareDownloader
    {
        /// <summary>
        /// 펌웨어 매니페스트(JSON) 조회. 실패 시 null 반환(로그만 남김).
        /// </summary>
        Task<FirmwareManifest?> FetchManifestAsync(CancellationToken ct = default);

        /// <summary>
        /// tar.gz 다운로드 + SHA-256 검증. 성공 시 Position=0 인 MemoryStream 반환.
        /// 실패(다운로드/sha256 불일치) 시 null 반환.
        /// 호출자는 반환된 스트림의 Dispose 책임.
        /// </summary>
        Task<Stream?> DownloadFirmwareAsync(
            string downloadUrl,
            string expectedSha256,
            Action<long, long>? onProgress,
            CancellationToken ct = default);
    }

    /// <summary>
    /// The base URL comes from POSAGENT_FIRMWARE_URL on every access, with a built-in fallback.
    /// Paths are appended by plain concatenation, so an override needs a trailing slash. Any
    /// environment other than Live reads dev/latest.json under that base.
    /// </summary>
    public class FirmwareDownloader : IFirmwareDownloader
    {
        /// <summary>S3 pickup-edge/firmware 경로의 공통 base URL.</summary>
        private static string FirmwareBaseUrl => Environment.GetEnvironmentVariable("POSAGENT_FIRMWARE_URL") ?? "https://norvovex-pos-agent-deploy.s3.ap-northeast-2.amazonaws.com/pickup-edge/firmware/";

        /// <summary>
        /// 펌웨어 매니페스트 URL(S3). 운영: latest.json, 그 외 환경: dev/latest.json.
        /// </summary>
        public static string FirmwareManifestUrl => AppConfig.CurrentEnvironment != AppEnvironment.Live
            ? FirmwareBaseUrl + "dev/latest.json"
            : FirmwareBaseUrl + "latest.json";

        /// <summary>
        /// 공유 HttpClient 생성. 큰 파일 다운로드 대비 타임아웃 5분.
        /// </summary>
        private static HttpClient CreateHttpClient()
        {
            // The 5-minute Timeout applies to requests made through this shared client, manifest
            // fetches included.
            return new HttpClient
            {
                Timeout = TimeSpan.FromMinutes(5)
            };
        }

        /// <summary>
        /// Created once per process, so every instance built with the parameterless constructor
        /// reuses the same client and its connection pool.
        /// </summary>
        private static readonly HttpClient _sharedHttpClient = CreateHttpClient();

        /// <summary>
        /// 기본 생성자: 정적으로 공유되는 HttpClient 사용.
        /// </summary>
        public FirmwareDownloader()
            : this(_sharedHttpClient)
        {
        }

        /// <summary>
        /// 테스트/DI 용 — HttpClient 명시 주입.
        /// </summary>
        public FirmwareDownloader(HttpClient httpClient)
        {
            // An injected client is used as given, so its own Timeout and handlers apply instead
            // of the 5-minute default; null throws.
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        private readonly HttpClient _httpClient;

        /// <summary>
        /// 진행 콜백 보고 간격(바이트).
        /// </summary>
        private const int ProgressChunkBytes = 65536;

        /// <summary>
        /// 스트림 read 버퍼 크기(바이트).
        /// </summary>
        private const int ReadBufferBytes = 16384;

        public async Task<FirmwareManifest?> FetchManifestAsync(CancellationToken ct = default)
        {
            try
            {
                // ResponseHeadersRead lets the status be checked before the body is read; the
                // using releases the response when the method returns.
                using var response = await _httpClient.GetAsync(FirmwareManifestUrl, HttpCompletionOption.ResponseHeadersRead, ct);
                if (!response.IsSuccessStatusCode)
                {
                    Logger.WriteLog($"[FirmwareDownloader] FetchManifestAsync → {(int)response.StatusCode} (FAIL) url={FirmwareManifestUrl}",
                        nameof(FetchManifestAsync));
                    return null;
                }

                // The body is read whole and deserialized with Newtonsoft.Json. Only LatestVersion
                // is required here; DownloadUrl and Sha256 are left to the caller.
                string body = await response.Content.ReadAsStringAsync();
                var manifest = JsonConvert.DeserializeObject<FirmwareManifest>(body);
                if (manifest == null || string.IsNullOrEmpty(manifest.LatestVersion))
                {
                    Logger.WriteLog("[FirmwareDownloader] FetchManifestAsync: 매니페스트 파싱 실패 또는 필수 필드 누락",
                        nameof(FetchManifestAsync));
                    return null;
                }

                // Only the first 12 characters of the hash go into the log.
                Logger.WriteLog(
                    "[FirmwareDownloader] manifest fetched latestVersion=" + manifest.LatestVersion
                    + " sha256=" + SafePrefix(manifest.Sha256, 12),
                    nameof(FetchManifestAsync));

                return manifest;
            }
            catch (Exception ex)
            {
                // This catch also takes cancellation, so a cancelled fetch returns null like any
                // other failure.
                Logger.WriteLog("[FirmwareDownloader] FetchManifestAsync 실패: " + ex.Message, nameof(FetchManifestAsync));
                return null;
            }
        }

        public async Task<Stream?> DownloadFirmwareAsync(
            string downloadUrl,
            string expectedSha256,
            Action<long, long>? onProgress,
            CancellationToken ct = default)
        {
            // A blank URL or expected hash returns null before any request is made;
            // whitespace-only counts as blank.
            if (string.IsNullOrWhiteSpace(downloadUrl))
            {
                Logger.WriteLog("[FirmwareDownloader] DownloadFirmwareAsync: downloadUrl 비어있음", nameof(DownloadFirmwareAsync));
                return null;
            }

            if (string.IsNullOrWhiteSpace(expectedSha256))
            {
                Logger.WriteLog("[FirmwareDownloader] DownloadFirmwareAsync: expectedSha256 비어있음", nameof(DownloadFirmwareAsync));
                return null;
            }

            try
            {
                using var response = await _httpClient.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead, ct);
                if (!response.IsSuccessStatusCode)
                {
                    Logger.WriteLog($"[FirmwareDownloader] DownloadFirmwareAsync → {(int)response.StatusCode} (FAIL) url={downloadUrl}",
                        nameof(DownloadFirmwareAsync));
                    return null;
                }

                // This is -1 when the server sends no Content-Length, and that value is passed to
                // the progress callback as the total.
                long totalBytes = response.Content.Headers.ContentLength ?? -1;
                Logger.WriteLog($"[FirmwareDownloader] download start size={totalBytes} url={downloadUrl}", nameof(DownloadFirmwareAsync));

                using var sha = SHA256.Create();
                // Not in a using: on success, ownership of the stream passes to the caller, and it
                // is disposed here only on a hash mismatch.
                var output = new MemoryStream();

                long downloaded = 0;
                long lastReported = 0;
                bool reportedZero = false;

                using (Stream input = await response.Content.ReadAsStreamAsync())
                {
                    byte[] buffer = new byte[ReadBufferBytes];
                    int read;
                    while ((read = await input.ReadAsync(buffer, 0, buffer.Length, ct)) > 0)
                    {
                        await output.WriteAsync(buffer, 0, read, ct);
                        // Each chunk is hashed right after it is written, so the digest covers
                        // exactly the bytes held in output without a second pass; the null output
                        // buffer means TransformBlock only feeds the hash.
                        sha.TransformBlock(buffer, 0, read, null, 0);
                        downloaded += read;

                        if (onProgress != null)
                        {
                            // The 0 report fires when the first chunk arrives, not before the
                            // request, so an empty body produces no 0 report.
                            if (!reportedZero)
                            {
                                SafeProgress(onProgress, 0, totalBytes);
                                reportedZero = true;
                            }

                            // Example with full 16384-byte reads: after the fourth read,
                            // downloaded is 65536, so 65536 is reported and becomes lastReported.
                            // Shorter reads only delay the report until another 65536 bytes have
                            // accumulated.
                            if (downloaded - lastReported >= ProgressChunkBytes)
                            {
                                SafeProgress(onProgress, downloaded, totalBytes);
                                lastReported = downloaded;
                            }
                        }
                    }
                }

                sha.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
                // BitConverter gives dash-separated uppercase hex pairs. Removing the dashes and
                // lowercasing gives 64 lowercase hex characters. The expected value is trimmed and
                // lowercased the same way, so an uppercase hash in the manifest still matches
                // under the ordinal compare.
                string actualHash = BitConverter.ToString(sha.Hash!).Replace("-", "").ToLowerInvariant();
                string expectedNormalized = expectedSha256.Trim().ToLowerInvariant();

                // The final report with the full byte count is sent before the hash check, so a
                // caller sees completion even when the data is then rejected. It may repeat the
                // last chunk's report, and does nothing when no callback was given.
                SafeProgress(onProgress, downloaded, totalBytes);

                if (!string.Equals(actualHash, expectedNormalized, StringComparison.Ordinal))
                {
                    Logger.WriteLog($"[FirmwareDownloader] sha256 불일치 expected={SafePrefix(expectedNormalized, 12)} actual={SafePrefix(actualHash, 12)} size={downloaded}", nameof(DownloadFirmwareAsync));
                    output.Dispose();
                    return null;
                }

                Logger.WriteLog($"[FirmwareDownloader] download OK size={downloaded} sha256={SafePrefix(actualHash, 12)}", nameof(DownloadFirmwareAsync));

                // 호출자가 처음부터 읽을 수 있도록 위치 초기화.
                output.Position = 0;
                return output;
            }
            catch (OperationCanceledException)
            {
                // A cancelled download also yields null, so the caller cannot tell it apart from
                // any other failure.
                Logger.WriteLog("[FirmwareDownloader] DownloadFirmwareAsync 취소됨", nameof(DownloadFirmwareAsync));
                return null;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("[FirmwareDownloader] DownloadFirmwareAsync 실패: " + ex.Message, nameof(DownloadFirmwareAsync));
                return null;
            }
        }

        /// <summary>
        /// 진행 콜백 호출. 콜백 예외는 로그만 남기고 다운로드를 실패 처리하지 않음.
        /// </summary>
        private static void SafeProgress(Action<long, long>? cb, long downloaded, long total)
        {
            if (cb == null)
            {
                return;
            }

            try
            {
                cb(downloaded, total);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("[FirmwareDownloader] progress 콜백 예외(무시): " + ex.Message, nameof(SafeProgress));
            }
        }

        /// <summary>
        /// 안전한 prefix 슬라이싱: 빈 문자열 / null 인 경우 빈 문자열.
        /// </summary>
        private static string SafePrefix(string? s, int n)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            // Strings no longer than n come back unchanged; for example, a 10-character value with
            // n = 12 is returned whole.
            return s.Length > n ? s.Substring(0, n) : s;
        }
    }
}
