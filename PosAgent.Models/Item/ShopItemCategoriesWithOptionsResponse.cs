using System.Collections.Generic;
using Newtonsoft.Json;

namespace PosAgent.Models.Item
{
    /// <summary>
    /// Partner API 상점 상품 카테고리 목록 응답 모델
    /// GET /api/1/partner/open/shop/item
    /// </summary>
    public class ShopItemCategoriesWithOptionsResponse
    {
        /// <summary>
        /// 상점 이름
        /// </summary>
        [JsonProperty("shopName")]
        public string ShopName { get; set; } = string.Empty;

        /// <summary>
        /// 카테고리 목록
        /// </summary>
        [JsonProperty("categories")]
        public List<ShopItemCategoryDto> Categories { get; set; } = new();
    }

    /// <summary>
    /// 상품 카테고리 정보
    /// </summary>
    public class ShopItemCategoryDto
    {
        /// <summary>
        /// 카테고리 ID (CAT-... 형식)
        /// </summary>
        [JsonProperty("categoryId")]
        public string CategoryId { get; set; } = string.Empty;

        /// <summary>
        /// POS 연동용 카테고리 ID
        /// </summary>
        [JsonProperty("categoryPosId")]
        public string CategoryPosId { get; set; } = string.Empty;

        /// <summary>
        /// 카테고리명
        /// </summary>
        [JsonProperty("categoryName")]
        public string CategoryName { get; set; } = string.Empty;

        /// <summary>
        /// 영문 카테고리명
        /// </summary>
        [JsonProperty("categoryNameEn")]
        public string? CategoryNameEn { get; set; }

        /// <summary>
        /// 일본어 카테고리명
        /// </summary>
        [JsonProperty("categoryNameJa")]
        public string? CategoryNameJa { get; set; }

        /// <summary>
        /// 노출 순서
        /// </summary>
        [JsonProperty("displayOrder")]
        public int DisplayOrder { get; set; }

        /// <summary>
        /// 상품 목록
        /// </summary>
        [JsonProperty("items")]
        public List<ShopItemDto> Items { get; set; } = new();
    }

    /// <summary>
    /// 상품 정보
    /// </summary>
    public class ShopItemDto
    {
        /// <summary>
        /// 상점 상품 ID (ITM-... 형식)
        /// </summary>
        [JsonProperty("shopItemId")]
        public string ShopItemId { get; set; } = string.Empty;

        /// <summary>
        /// POS 연동용 상품 ID
        /// </summary>
        [JsonProperty("itemPosId")]
        public string ItemPosId { get; set; } = string.Empty;

        /// <summary>
        /// 상품명
        /// </summary>
        [JsonProperty("itemName")]
        public string ItemName { get; set; } = string.Empty;

        /// <summary>
        /// 영문 상품명
        /// </summary>
        [JsonProperty("itemNameEn")]
        public string? ItemNameEn { get; set; }

        /// <summary>
        /// 일본어 상품명
        /// </summary>
        [JsonProperty("itemNameJa")]
        public string? ItemNameJa { get; set; }

        /// <summary>
        /// 판매가
        /// </summary>
        [JsonProperty("salePrice")]
        public decimal SalePrice { get; set; }

        /// <summary>
        /// 썸네일 이미지 URL
        /// </summary>
        [JsonProperty("thumbnailImageUrl")]
        public string? ThumbnailImageUrl { get; set; }

        /// <summary>
        /// 상태 (AVAILABLE, SOLD_OUT, HIDDEN)
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; } = string.Empty;

        /// <summary>
        /// 노출 순서
        /// </summary>
        [JsonProperty("displayOrder")]
        public int DisplayOrder { get; set; }

        /// <summary>
        /// 옵션 그룹 목록
        /// </summary>
        [JsonProperty("optionGroups")]
        public List<ShopOptionGroupDto> OptionGroups { get; set; } = new();
    }

    /// <summary>
    /// 옵션 그룹 정보
    /// </summary>
    public class ShopOptionGroupDto
    {
        /// <summary>
        /// 옵션 그룹 ID (OPG-... 형식)
        /// </summary>
        [JsonProperty("optionGroupId")]
        public string OptionGroupId { get; set; } = string.Empty;

        /// <summary>
        /// POS 연동용 옵션 그룹 ID
        /// </summary>
        [JsonProperty("optionGroupPosId")]
        public string? OptionGroupPosId { get; set; }

        /// <summary>
        /// 옵션 그룹명
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// 영문 옵션 그룹명
        /// </summary>
        [JsonProperty("nameEn")]
        public string? NameEn { get; set; }

        /// <summary>
        /// 일본어 옵션 그룹명
        /// </summary>
        [JsonProperty("nameJa")]
        public string? NameJa { get; set; }

        /// <summary>
        /// 최소 선택 개수
        /// </summary>
        [JsonProperty("minSelection")]
        public int MinSelection { get; set; }

        /// <summary>
        /// 최대 선택 개수
        /// </summary>
        [JsonProperty("maxSelection")]
        public int MaxSelection { get; set; }

        /// <summary>
        /// UI 버튼 타입 (RADIO / CHECKBOX)
        /// </summary>
        [JsonProperty("uiButtonType")]
        public string? UiButtonType { get; set; }

        /// <summary>
        /// 옵션 그룹 타입 (SINGLE / MULTIPLE)
        /// </summary>
        [JsonProperty("optionGroupType")]
        public string? OptionGroupType { get; set; }

        /// <summary>
        /// 노출 순서
        /// </summary>
        [JsonProperty("displayOrder")]
        public int DisplayOrder { get; set; }

        /// <summary>
        /// 옵션 목록
        /// </summary>
        [JsonProperty("options")]
        public List<ShopOptionDto> Options { get; set; } = new();
    }

    /// <summary>
    /// 옵션 정보
    /// </summary>
    public class ShopOptionDto
    {
        /// <summary>
        /// 옵션 ID (OPT-... 형식)
        /// </summary>
        [JsonProperty("optionId")]
        public string OptionId { get; set; } = string.Empty;

        /// <summary>
        /// POS 연동용 옵션 ID
        /// </summary>
        [JsonProperty("optionPosId")]
        public string OptionPosId { get; set; } = string.Empty;

        /// <summary>
        /// 옵션명
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// 영문 옵션명
        /// </summary>
        [JsonProperty("nameEn")]
        public string? NameEn { get; set; }

        /// <summary>
        /// 일본어 옵션명
        /// </summary>
        [JsonProperty("nameJa")]
        public string? NameJa { get; set; }

        /// <summary>
        /// 판매가 (추가 금액)
        /// </summary>
        [JsonProperty("salePrice")]
        public decimal SalePrice { get; set; }

        /// <summary>
        /// 썸네일 이미지 URL
        /// </summary>
        [JsonProperty("thumbnailImageUrl")]
        public string? ThumbnailImageUrl { get; set; }

        /// <summary>
        /// 기본 선택 옵션 여부
        /// </summary>
        [JsonProperty("isDefault")]
        public bool IsDefault { get; set; }

        /// <summary>
        /// 변경 가능 여부
        /// </summary>
        [JsonProperty("isChangeable")]
        public bool IsChangeable { get; set; }

        /// <summary>
        /// 상태 (AVAILABLE, UNAVAILABLE)
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; } = string.Empty;

        /// <summary>
        /// 최대 수량
        /// </summary>
        [JsonProperty("maxQuantity")]
        public int MaxQuantity { get; set; }

        /// <summary>
        /// 노출 순서
        /// </summary>
        [JsonProperty("displayOrder")]
        public int DisplayOrder { get; set; }
    }
}
