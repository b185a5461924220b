/*
 * Models a category listing read from JSON with Newtonsoft.Json: a response holding categories,
 * each with its own ordered items, plus a separate flat list of options. Category, item and option
 * each expose a display name that is not serialized. It uses the main name when that has visible
 * text, otherwise the English name, otherwise an empty string. Every list starts empty, so a
 * payload that omits a list still yields a non-null one.
 */
using Newtonsoft.Json;

namespace PosAgent.Models.Item
{
    public class GetCategoriesResponse
    {
        [JsonProperty("categories")]
        public List<ItemCategory> Categories { get; set; } = new();

        [JsonProperty("options")]
        public List<OptionSummary> Options { get; set; } = new();
    }

    public class ItemCategory
    {
        [JsonProperty("categoryId")]
        public string CategoryId { get; set; } = string.Empty;

        [JsonProperty("categoryDisplayId")]
        public string CategoryPosId { get; set; } = string.Empty;

        [JsonProperty("categoryName")]
        public string CategoryName { get; set; } = string.Empty;

        [JsonProperty("categoryNameEn")]
        public string? CategoryNameEn { get; set; }

        [JsonProperty("categoryNameJa")]
        public string? CategoryNameJa { get; set; }

        /// <summary>
        /// For example, CategoryName "  " with CategoryNameEn null gives "", and with
        /// CategoryNameEn "Drinks" gives "Drinks". The Japanese name is never consulted.
        /// </summary>
        [JsonIgnore]
        public string DisplayCategoryName =>
            !string.IsNullOrWhiteSpace(CategoryName)
                ? CategoryName
                : CategoryNameEn ?? string.Empty;

        [JsonProperty("displayOrder")]
        public int DisplayOrder { get; set; }

        [JsonProperty("items")]
        public List<ItemSummary> Items { get; set; } = new();
    }

    public class ItemSummary
{
    [JsonProperty("shopItemId")]
    public string ShopItemId { get; set; } = string.Empty;

    [JsonProperty("itemPosId")]
    public string ItemPosId { get; set; } = string.Empty;

    [JsonProperty("itemName")]
    public string ItemName { get; set; } = string.Empty;

    [JsonProperty("itemNameEn")]
    public string? ItemNameEn { get; set; }

    [JsonProperty("itemNameJa")]
    public string? ItemNameJa { get; set; }

    /// <summary>
    /// Same fallback as the category name: a blank ItemName defers to ItemNameEn, then to an empty
    /// string.
    /// </summary>
    [JsonIgnore]
    public string DisplayItemName =>
        !string.IsNullOrWhiteSpace(ItemName)
            ? ItemName
            : ItemNameEn ?? string.Empty;

    [JsonProperty("thumbnailImageUrl")]
    public string ThumbnailImageUrl { get; set; } = string.Empty;

    [JsonProperty("salePrice")]
    public decimal SalePrice { get; set; }

    [JsonProperty("displayOrder")]
    public int DisplayOrder { get; set; }

    [JsonProperty("status")]
    public string Status { get; set; } = string.Empty;

    /// <summary>
    /// These three carry no JsonProperty attribute, so Newtonsoft.Json binds them only by matching
    /// property names. Otherwise they keep their defaults unless set after deserialization.
    /// </summary>
    public string CategoryName { get; set; } = string.Empty;
    public string CategoryPosId { get; set; } = string.Empty;
    public int CategoryDisplayOrder { get; set; }
}

    public class OptionSummary
    {
        [JsonProperty("optionId")]
        public string OptionId { get; set; } = "";

        [JsonProperty("optionName")]
        public string OptionName { get; set; } = "";

        [JsonProperty("optionNameEn")]
        public string? OptionNameEn { get; set; }

        [JsonProperty("optionNameJa")]
        public string? OptionNameJa { get; set; }

        /// <summary>UI에서 우선 사용할 이름(옵션명)</summary>
        [JsonIgnore]
        public string DisplayOptionName =>
            !string.IsNullOrWhiteSpace(OptionName)
                ? OptionName
                : OptionNameEn ?? string.Empty;

        [JsonProperty("salePrice")]
        public decimal SalePrice { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; } = string.Empty;
    }
}
