/*
 * Maps the shop basic-information response to a flat object: identifiers, status strings, address
 * parts, contact numbers, opening hours and coordinates.
 */
using PosAgent.Models.Common;
using Newtonsoft.Json;

namespace PosAgent.Models.Shop;

#region 기본 정보 조회 응답
/// <summary>
/// 매장 정보
/// </summary>
public class GetShopResponse
{
    // 매장ID
    [JsonProperty("shopId")]
    public string ShopId { get; set; } = string.Empty;

    // 매장 그룹 ID
    [JsonProperty("shopGroupId")]
    public string ShopGroupId { get; set; } = string.Empty;

    // 매장 코드
    [JsonProperty("shopCode")]
    public string ShopCode { get; set; } = string.Empty;

    // 매장명
    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

    // 매장 상태
    [JsonProperty("shopStatus")]
    public string ShopStatus { get; set; } = string.Empty;

    // 매장 운영 상태
    [JsonProperty("operatingStatus")]
    public string OperatingStatus { get; set; } = string.Empty;

    // 매장 주소 정보
    [JsonProperty("addrCode")]
    public string AddrCode { get; set; } = string.Empty;

    /// <summary>
    /// The address parts arrive as separate strings, and nothing in this class joins them into one
    /// display address.
    /// </summary>
    [JsonProperty("addrRoad")]
    public string AddrRoad { get; set; } = string.Empty;

    [JsonProperty("addrJibun")]
    public string AddrJibun { get; set; } = string.Empty;

    [JsonProperty("addrDetail")]
    public string AddrDetail { get; set; } = string.Empty;

    // 연락처
    [JsonProperty("shopContact")]
    public string ShopContact { get; set; } = string.Empty;

    /// <summary>
    /// Shop and owner contacts are separate strings, and both are empty rather than null when
    /// absent.
    /// </summary>
    [JsonProperty("ownerContact")]
    public string OwnerContact { get; set; } = string.Empty;

    // 영업 시간
    [JsonProperty("openhours")]
    public string OpenHours { get; set; } = string.Empty;

    // 위도 & 경도
    [JsonProperty("lon")]
    public double Lon { get; set; }

    /// <summary>
    /// Coordinates are doubles that default to 0 when the field is missing, so a real 0 cannot be
    /// told apart from an absent location.
    /// </summary>
    [JsonProperty("lat")]
    public double Lat { get; set; }
}
#endregion
