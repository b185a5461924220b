namespace PosAgent.Core.App;

/// <summary>실행 환경(접속할 서버).</summary>
public enum AppEnvironment
{
    Live,
    Dev,
    Staging,
}

/// <summary>실행 환경에 따른 앱 설정.</summary>
public static class AppConfig
{
    /// <summary>현재 실행 환경.</summary>
    public static AppEnvironment CurrentEnvironment { get; set; } = AppEnvironment.Live;

    /// <summary>환경별 API 기본 URL. POSAGENT_API_URL이 있으면 그 값.</summary>
    public static string BaseUrl => Environment.GetEnvironmentVariable("POSAGENT_API_URL") ?? CurrentEnvironment switch
    {
        AppEnvironment.Dev => "https://dev-api.service.example",
        AppEnvironment.Staging => "https://stg-api.service.example",
        _ => "https://api.service.example",
    };

    /// <summary>알림 WebSocket URL (환경에 의존하지 않는다). POSAGENT_WS_URL이 있으면 그 값.</summary>
    public static string WebSocketUrl => Environment.GetEnvironmentVariable("POSAGENT_WS_URL") ?? "wss://notifier.service.example/ws";

    /// <summary>환경 라벨 문구. Live에서는 빈 문자열.</summary>
    public static string EnvironmentName => CurrentEnvironment switch
    {
        AppEnvironment.Dev => "DEV",
        AppEnvironment.Staging => "STG",
        _ => "",
    };

    /// <summary>환경 라벨을 표시할지 여부. Live에서는 false.</summary>
    public static bool IsEnvironmentLabelVisible => CurrentEnvironment != AppEnvironment.Live;

    /// <summary>미등록 회원 스탬프 기능 사용 여부.</summary>
    public static bool IsUnregisteredMembershipStampEnabled { get; set; }

    /// <summary>옵션 관리 기능 사용 여부.</summary>
    public static bool IsOptionManagementEnabled { get; set; }
}
