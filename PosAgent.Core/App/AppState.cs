/*
 * Holds the session data that the app's windows share: project, brand, shop, store, access token,
 * socket settings and last order number, all in a single instance reached through Instance.
 * Strings start empty and objects start as new instances, so readers see no nulls before real data
 * is assigned.
 */
using PosAgent.Models.Project;
using PosAgent.Models.Shop;

namespace PosAgent.Core.App;

/// <summary>창 사이에서 공유하는 앱 상태. 싱글톤.</summary>
public class AppState
{
    /// <summary>
    /// Lazy builds the instance on first access and, with its default mode, only once even when
    /// threads race for it.
    /// </summary>
    private static readonly Lazy<AppState> _instance = new(() => new AppState());
    public static AppState Instance => _instance.Value;

    public string ProjectId { get; set; } = string.Empty;
    public string ProjectName { get; set; } = string.Empty;
    public string ProjectApiKey { get; set; } = string.Empty;
    public string BrandName { get; set; } = string.Empty;
    public FeatureToggle FeatureToggle { get; set; } = new FeatureToggle();
    public string AccessToken { get; set; } = string.Empty;

    public GetShopResponse ShopInfo { get; set; } = new GetShopResponse();

    public string StoreId { get; set; } = string.Empty;

    /// <summary>WS 호스트 주소 설정값.</summary>
    public string SocketHostUrl { get; set; } = string.Empty;

    /// <summary>WS 포트 설정값.</summary>
    public string SocketPort { get; set; } = string.Empty;

    /// <summary>액세스 토큰 만료 시각.</summary>
    public DateTime AccessTokenExpiresAt { get; set; }

    /// <summary>마지막 주문 번호.</summary>
    public int LastOrderNo { get; set; }
}
