/*
 * Runs one unattended firmware update of the Edge device per call. It checks that pickup is
 * enabled and the current version is known, fetches the manifest through IFirmwareDownloader, and
 * continues only when the manifest's version is newer. It then uploads the hash-checked stream
 * through IPickupFacade, polls the apply status until the device reports restarting, and watches
 * LastKnownVersion until it equals the target. Failures inside the update are mapped to
 * FirmwareAutoUpdateResult values rather than thrown. The semaphore, the last-attempt time and the
 * running flag live on the instance, so the overlap and 15-minute guards apply only among calls on
 * the same instance.
 */
using PosAgent.Core.Utils;
using PosAgent.Models.Pickup;
using PosAgent.Services.Pickup.Facade;

namespace PosAgent.Services.Pickup
{
    public class FirmwareAutoUpdater : IFirmwareAutoUpdater
    {
        private readonly IPickupFacade _pickupFacade;
        private readonly IFirmwareDownloader _firmwareDownloader;

        /// <summary>/fw/apply 후 적용 상태 폴링 최대 대기(초).</summary>
        private const int ApplyPollTimeoutSeconds = 30;

        /// <summary>
        /// 재시작 후 Edge 가 목표 버전을 보고할 때까지 최대 대기(초).
        /// </summary>
        private const int RestartWaitTimeoutSeconds = 90;

        /// <summary>폴링 호출 사이 간격(ms).</summary>
        private const int PollIntervalMs = 1000;

        /// <summary>최소 자동 재시도 간격.</summary>
        private static readonly TimeSpan MinRetryInterval = TimeSpan.FromMinutes(15);

        /// <summary>IsRunning 외부 노출(UI 가드용). 동시실행 방지 자체는 _runLock semaphore 가 담당.</summary>
        public bool IsRunning => _isRunning;

        /// <summary>
        /// Created with one slot and waited on with a zero timeout, so a second caller does not
        /// queue; it returns SkippedAlreadyRunning at once.
        /// </summary>
        private readonly SemaphoreSlim _runLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// 도배 방지: 최근 자동 시도 시각(UTC). 다음 회차 진입 시 MinRetryInterval(15분) 이내면 즉시 skip.
        /// </summary>
        private DateTime? _lastAttemptUtc;

        /// <summary>
        /// Set right after the semaphore is taken and cleared in the finally that releases it, so
        /// IsRunning is true for the whole guarded section, including calls that end as
        /// SkippedRecentAttempt.
        /// </summary>
        private bool _isRunning;

        public FirmwareAutoUpdater(IPickupFacade pickupFacade, IFirmwareDownloader firmwareDownloader)
        {
            _pickupFacade = pickupFacade ?? throw new ArgumentNullException(nameof(pickupFacade));
            _firmwareDownloader = firmwareDownloader ?? throw new ArgumentNullException(nameof(firmwareDownloader));
        }

        public async Task<FirmwareAutoUpdateResult> TryAutoUpdateAsync(CancellationToken ct = default)
        {
            // The enabled check runs before the lock is taken, so a disabled device neither blocks
            // other callers nor records an attempt time.
            if (!_pickupFacade.IsEnabled)
            {
                Logger.WriteLog("[FirmwareAutoUpdater] skip: Pickup 비활성", nameof(TryAutoUpdateAsync));
                return FirmwareAutoUpdateResult.SkippedDisabled;
            }

            // A zero timeout returns false immediately when another call holds the slot. A token
            // that is already cancelled makes this await throw before the try, so that
            // cancellation reaches the caller instead of becoming FailedUnexpected.
            if (!await _runLock.WaitAsync(0, ct))
            {
                Logger.WriteLog("[FirmwareAutoUpdater] skip: 이미 자동 업데이트 진행 중", nameof(TryAutoUpdateAsync));
                return FirmwareAutoUpdateResult.SkippedAlreadyRunning;
            }

            try
            {
                _isRunning = true;

                // 도배 방지: 최근 시각이 MinRetryInterval 이내면 즉시 종료(loop 방지).
                if (_lastAttemptUtc.HasValue && (DateTime.UtcNow - _lastAttemptUtc.Value) < MinRetryInterval)
                {
                    // Example: last attempt at T and this call at T+10 min gives 600 s elapsed,
                    // under the 900 s interval, so it skips. Skipped calls leave _lastAttemptUtc
                    // unchanged, so a call at T+16 min proceeds.
                    TimeSpan elapsed = DateTime.UtcNow - _lastAttemptUtc.Value;
                    Logger.WriteLog(
                        $"[FirmwareAutoUpdater] skip: 최근 시도 {(int)elapsed.TotalSeconds}s 전 (loop 방지 인터벌={MinRetryInterval.TotalMinutes:0}m)",
                        nameof(TryAutoUpdateAsync));
                    return FirmwareAutoUpdateResult.SkippedRecentAttempt;
                }

                // 시도 시각 기록(이후 실패해도 시도로 카운트).
                _lastAttemptUtc = DateTime.UtcNow;

                // 현재 Edge 버전 확보.
                string currentVersion = _pickupFacade.LastKnownVersion;
                // The attempt time is stored before this check, so an unknown version still holds
                // off further attempts for 15 minutes.
                if (string.IsNullOrEmpty(currentVersion))
                {
                    Logger.WriteLog("[FirmwareAutoUpdater] skip: 현재 Edge 버전 미확보 (health 응답 없음)", nameof(TryAutoUpdateAsync));
                    return FirmwareAutoUpdateResult.SkippedCurrentVersionUnknown;
                }

                // 매니페스트 조회.
                FirmwareManifest manifest;
                try
                {
                    // FirmwareDownloader already turns its own errors into null, which the field
                    // check below handles. This catch covers implementations that throw, and it
                    // also takes OperationCanceledException, which then becomes FailedManifest.
                    manifest = await _firmwareDownloader.FetchManifestAsync(ct);
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("[FirmwareAutoUpdater] 매니페스트 fetch 예외: " + ex.Message, nameof(TryAutoUpdateAsync));
                    return FirmwareAutoUpdateResult.FailedManifest;
                }

                // DownloadUrl and Sha256 are checked here because the downloader's manifest fetch
                // validates only LatestVersion; all three must be non-empty to continue.
                if (manifest == null || string.IsNullOrEmpty(manifest.LatestVersion)
                    || string.IsNullOrEmpty(manifest.DownloadUrl) || string.IsNullOrEmpty(manifest.Sha256))
                {
                    Logger.WriteLog("[FirmwareAutoUpdater] 매니페스트 비었거나 필수 필드 누락", nameof(TryAutoUpdateAsync));
                    return FirmwareAutoUpdateResult.FailedManifest;
                }

                // The update continues only when IsNewer(latest, current) is true; any other
                // answer ends as SkippedUpToDate before anything is downloaded.
                if (!FirmwareVersionComparer.IsNewer(manifest.LatestVersion, currentVersion))
                {
                    Logger.WriteLog(
                        "[FirmwareAutoUpdater] skip: 최신 아님(설치≥latest) current=" + currentVersion + " latest=" + manifest.LatestVersion,
                        nameof(TryAutoUpdateAsync));
                    return FirmwareAutoUpdateResult.SkippedUpToDate;
                }

                Logger.WriteLog(
                    "[FirmwareAutoUpdater] 자동 업데이트 시작 current=" + currentVersion + " → latest=" + manifest.LatestVersion,
                    nameof(TryAutoUpdateAsync));

                // 다운로드(Stream).
                Stream firmwareStream;
                try
                {
                    // No progress callback is passed, so nothing is reported during the transfer;
                    // any exception here, cancellation included, becomes FailedDownload.
                    firmwareStream = await _firmwareDownloader.DownloadFirmwareAsync(
                        manifest.DownloadUrl, manifest.Sha256, onProgress: null, ct: ct);
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("[FirmwareAutoUpdater] 다운로드 예외: " + ex.Message, nameof(TryAutoUpdateAsync));
                    return FirmwareAutoUpdateResult.FailedDownload;
                }

                // FirmwareDownloader reports an HTTP error, a SHA-256 mismatch, a cancellation or
                // any other failure by returning null, so this check is the usual download failure
                // path.
                if (firmwareStream == null)
                {
                    Logger.WriteLog("[FirmwareAutoUpdater] 다운로드 실패 또는 sha256 불일치", nameof(TryAutoUpdateAsync));
                    return FirmwareAutoUpdateResult.FailedDownload;
                }

                // From here the stream is owned by this method; the finally below disposes it on
                // every return after a successful download, including upload, apply and restart
                // failures.
                try
                {
                    // 업로드 → 적용.
                    string safeFileName = SafeFirmwareFileName(manifest.LatestVersion);
                    FirmwareUploadResponse uploadResult;
                    try
                    {
                        // Rewinds so the upload reads from the first byte, whatever position the
                        // stream was left at.
                        firmwareStream.Position = 0;
                        uploadResult = await _pickupFacade.UploadFirmwareAsync(
                            firmwareStream, safeFileName, manifest.Sha256, manifest.LatestVersion, onProgress: null, ct: ct);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLog("[FirmwareAutoUpdater] 업로드 예외: " + ex.Message, nameof(TryAutoUpdateAsync));
                        return FirmwareAutoUpdateResult.FailedUpload;
                    }

                    // A response with Ok false is handled like a missing one; Error falls back to
                    // "unknown" and Message to empty for the log line.
                    if (uploadResult == null || !uploadResult.Ok)
                    {
                        string err = uploadResult?.Error ?? "unknown";
                        string msg = uploadResult?.Message ?? string.Empty;
                        Logger.WriteLog("[FirmwareAutoUpdater] 업로드 실패 error=" + err + " msg=" + msg, nameof(TryAutoUpdateAsync));
                        return FirmwareAutoUpdateResult.FailedUpload;
                    }

                    // 적용 상태 폴링: restarting 이면 진행, failed/타임아웃이면 실패.
                    if (!await PollFirmwareApplyAsync(ApplyPollTimeoutSeconds, ct))
                    {
                        Logger.WriteLog("[FirmwareAutoUpdater] 적용 polling 타임아웃 또는 실패", nameof(TryAutoUpdateAsync));
                        return FirmwareAutoUpdateResult.FailedApply;
                    }

                    // 재시작 후 버전 모니터링.
                    bool ok = await WaitForVersionAsync(manifest.LatestVersion, RestartWaitTimeoutSeconds, ct);
                    // Succeeds only when LastKnownVersion matches the manifest's LatestVersion
                    // within 90 s; a device that comes back reporting any other version ends as
                    // FailedRestartTimeout.
                    if (!ok)
                    {
                        Logger.WriteLog(
                            $"[FirmwareAutoUpdater] 재시작 후 새 버전 미확인 (timeout={RestartWaitTimeoutSeconds}s) target={manifest.LatestVersion}",
                            nameof(TryAutoUpdateAsync));
                        return FirmwareAutoUpdateResult.FailedRestartTimeout;
                    }

                    Logger.WriteLog("[FirmwareAutoUpdater] 자동 업데이트 완료 target=" + manifest.LatestVersion, nameof(TryAutoUpdateAsync));
                    return FirmwareAutoUpdateResult.Updated;
                }
                finally
                {
                    // Errors from Dispose are swallowed so they cannot replace the result being
                    // returned.
                    try { firmwareStream.Dispose(); } catch { }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation that surfaces inside the guarded section, for example from the
                // polling delays, is reported as FailedUnexpected rather than as a separate
                // cancelled result.
                Logger.WriteLog("[FirmwareAutoUpdater] 자동 업데이트 취소됨", nameof(TryAutoUpdateAsync));
                return FirmwareAutoUpdateResult.FailedUnexpected;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("[FirmwareAutoUpdater] 자동 업데이트 외곽 예외: " + ex.Message, nameof(TryAutoUpdateAsync));
                return FirmwareAutoUpdateResult.FailedUnexpected;
            }
            finally
            {
                // Reached on every path after the slot was acquired, so it is released exactly
                // once; calls that returned before acquiring it never get here.
                _isRunning = false;
                _runLock.Release();
            }
        }

        /// <summary>
        /// /fw/apply 후 Edge 적용 상태 폴링. throw 하지 않고 bool 로 보고.
        /// 상태별:
        ///   - "restarting" → 정상 종료(true)
        ///   - "failed"     → 실패(false)
        ///   - "in_progress" / 응답 자체 없음 → 계속 폴링(타임아웃까지, 타임아웃 시 false).
        /// </summary>
        private async Task<bool> PollFirmwareApplyAsync(int timeoutSeconds, CancellationToken ct)
        {
            // The deadline is wall-clock time: with 30 s and a 1000 ms pause there are at most
            // about 30 status calls, and fewer when each call is slow.
            DateTime deadline = DateTime.UtcNow.AddSeconds(timeoutSeconds);

            while (DateTime.UtcNow < deadline)
            {
                ct.ThrowIfCancellationRequested();
                FirmwareStatusResponse statusResult;
                try
                {
                    statusResult = await _pickupFacade.GetFirmwareStatusAsync(ct);
                }
                catch (Exception ex)
                {
                    // Errors from the status call, including a cancelled call, are logged and
                    // treated as no response. Cancellation still ends the loop, because the
                    // Task.Delay below or the next ThrowIfCancellationRequested on the same token
                    // throws.
                    Logger.WriteLog("[FirmwareAutoUpdater] PollFirmwareApply 예외(계속 시도): " + ex.Message, nameof(PollFirmwareApplyAsync));
                    statusResult = null;
                }

                if (statusResult != null)
                {
                    Logger.WriteLog(
                        $"[FirmwareAutoUpdater] firmware status={statusResult.Status} progress={statusResult.Progress} target={statusResult.TargetVersion}",
                        nameof(PollFirmwareApplyAsync));

                    // Status strings are matched exactly and case-sensitively; any other value,
                    // such as in_progress or a different spelling, keeps polling until the
                    // deadline.
                    switch (statusResult.Status)
                    {
                        case "restarting":
                            return true;
                        case "failed":
                            Logger.WriteLog(
                                "[FirmwareAutoUpdater] 적용 실패 (Edge 보고): " + (statusResult.Error ?? "unknown"),
                                nameof(PollFirmwareApplyAsync));
                            return false;
                    }
                }

                await Task.Delay(PollIntervalMs, ct);
            }

            // Reaching the deadline without seeing restarting or failed gives false, which the
            // caller maps to FailedApply.
            return false;
        }

        /// <summary>
        /// 재시작 후 Edge 버전이 목표 버전과 일치할 때까지 폴링(대소문자/앞뒤 공백 무시).
        /// </summary>
        private async Task<bool> WaitForVersionAsync(string? targetVersion, int timeoutSeconds, CancellationToken ct)
        {
            // A null or empty target returns false without polling.
            if (string.IsNullOrEmpty(targetVersion))
            {
                return false;
            }

            DateTime deadline = DateTime.UtcNow.AddSeconds(timeoutSeconds);

            while (DateTime.UtcNow < deadline)
            {
                ct.ThrowIfCancellationRequested();
                // Each pass only reads LastKnownVersion and compares it, so success depends on
                // that value changing while the loop waits. Example: " 2.1.0" matches "2.1.0 "
                // after Trim and "V2.1.0" matches "v2.1.0" ignoring case, but "v2.1.0" does not
                // match "2.1.0".
                string? current = _pickupFacade.LastKnownVersion;
                if (!string.IsNullOrEmpty(current) && string.Equals(current.Trim(), targetVersion.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                await Task.Delay(PollIntervalMs, ct);
            }

            return false;
        }

        /// <summary>안전 파일명 규칙: 영숫자/점/하이픈만 남김. 결과: "v{version}.tar.gz".</summary>
        private static string SafeFirmwareFileName(string? version)
        {
            if (string.IsNullOrWhiteSpace(version))
            {
                return "firmware.tar.gz";
            }
            // Keeps dots, hyphens and every character for which char.IsLetterOrDigit is true,
            // non-ASCII letters included. For example "1.4.0 rc/2" becomes "1.4.0rc2", giving
            // "v1.4.0rc2.tar.gz". A version with none of these characters yields "v.tar.gz".
            string safe = new string(version.Where(c => char.IsLetterOrDigit(c) || c == '.' || c == '-').ToArray());
            return "v" + safe + ".tar.gz";
        }
    }
}
