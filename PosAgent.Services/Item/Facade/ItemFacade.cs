/*
 * Adapts item-service responses for callers and forwards status changes unchanged. The two read
 * methods fetch a category tree, turn it into one flat, ordered list and wrap it in a new
 * ApiResponse. If the service call does not report "SUCCESS" or has no data, they return the
 * service's code and message with null Data. The two update methods only build the request object
 * and return the service's response as is.
 */
using PosAgent.Models.Common;
using PosAgent.Models.Item;
using PosAgent.Services.Item.API;

namespace PosAgent.Services.Item.Facade
{
    /// <summary>
    /// 상품 서비스 Façade
    /// </summary>
    public class ItemFacade : IItemFacade
    {
        /// <summary>
        /// The only dependency; every public method makes exactly one call on it.
        /// </summary>
        private readonly IItemService _itemService;

        /// <summary>
        /// 생성자
        /// </summary>
        public ItemFacade(IItemService itemService)
        {
            _itemService = itemService;
        }

        /// <summary>
        /// 매장 상품 카테고리/상품 목록 조회 (평탄화)
        /// </summary>
        public async Task<ApiResponse<List<ItemSummary>>> GetAllItemsAsync(string shopCode)
        {
            ApiResponse<GetCategoriesResponse> response = await _itemService.GetCategoriesAsync(shopCode);

            // A "SUCCESS" response with null Data is still treated as a failure, and its code and
            // message are passed on unchanged.
            if (response.Code != "SUCCESS" || response.Data == null)
            {
                return new ApiResponse<List<ItemSummary>>
                {
                    Code = response.Code,
                    Message = response.Message,
                    Data = null
                };
            }

            // A null Categories list yields an empty list, not a failure.
            List<ItemSummary> flattened = FlattenCategoriesToItems(response.Data.Categories);

            return new ApiResponse<List<ItemSummary>>
            {
                Code = "SUCCESS",
                Message = "OK",
                Data = flattened
            };
        }

        /// <summary>
        /// 매장 상품 카테고리 포함 옵션 그룹 전체 조회
        /// </summary>
        public async Task<ApiResponse<List<ShopOptionGroupDto>>> GetAllOptionGroupsAsync(string shopCode)
        {
            ApiResponse<ShopItemCategoriesWithOptionsResponse> response = await _itemService.GetCategoriesWithOptionsAsync(shopCode);
            // Same failure rule as GetAllItemsAsync: a non-"SUCCESS" code or null Data gives null
            // Data with the service's code and message.
            if (response.Code != "SUCCESS" || response.Data == null)
            {
                return new ApiResponse<List<ShopOptionGroupDto>>
                {
                    Code = response.Code,
                    Message = response.Message,
                    Data = null
                };
            }

            List<ShopOptionGroupDto> flattened = FlattenOptionGroups(response.Data.Categories);
            return new ApiResponse<List<ShopOptionGroupDto>>
            {
                Code = "SUCCESS",
                Message = "OK",
                Data = flattened
            };
        }

        /// <summary>
        /// 매장 상품 판매/품절/판매중지 상태 변경
        /// </summary>
        public async Task<ApiResponse<object>> UpdateItemsStatusAsync(string shopCode, List<string> itemIds, string status)
        {
            // No validation of ids or status here; the service receives whatever the caller
            // passed.
            PutItemsStatusRequest request = new PutItemsStatusRequest
            {
                ItemIds = itemIds,
                Status = status
            };
            return await _itemService.PutItemsStatusAsync(shopCode, request);
        }

        /// <summary>
        /// 옵션 그룹 판매 상태 변경
        /// </summary>
        public async Task<ApiResponse<object>> UpdateOptionsStatusAsync(string shopCode, List<string> optionIds, string status)
        {
            PutOptionsStatusRequest request = new PutOptionsStatusRequest
            {
                OptionIds = optionIds,
                Status = status
            };
            return await _itemService.PutOptionsStatusAsync(shopCode, request);
        }

        /// <summary>
        /// Writes the category's name, display order and POS id onto each item object it is given,
        /// then returns those same objects rather than copies. Null category or item lists count as
        /// empty.
        /// </summary>
        private static List<ItemSummary> FlattenCategoriesToItems(List<ItemCategory>? categories)
        {
            List<ItemSummary> items = new List<ItemSummary>();

            foreach (ItemCategory category in categories ?? Enumerable.Empty<ItemCategory>())
            {
                foreach (ItemSummary item in category.Items ?? Enumerable.Empty<ItemSummary>())
                {
                    item.CategoryName = category.DisplayCategoryName;
                    item.CategoryDisplayOrder = category.DisplayOrder;
                    item.CategoryPosId = category.CategoryPosId;
                    items.Add(item);
                }
            }

            // Category order decides first, then the item's own order. For example, category A
            // (order 2) with item order 1 and category B (order 1) with item order 5 puts B's item
            // first. LINQ OrderBy is stable, so exact ties keep response order.
            return items
                .OrderBy(i => i.CategoryDisplayOrder)
                .ThenBy(i => i.DisplayOrder)
                .ToList();
        }

        /// <summary>
        /// The dictionary keeps option groups unique by id; iteration follows the response order of
        /// categories, then items.
        /// </summary>
        private static List<ShopOptionGroupDto> FlattenOptionGroups(List<ShopItemCategoryDto>? categories)
        {
            Dictionary<string, ShopOptionGroupDto> seen = new Dictionary<string, ShopOptionGroupDto>();

            foreach (ShopItemCategoryDto category in categories ?? Enumerable.Empty<ShopItemCategoryDto>())
            {
                foreach (ShopItemDto item in category.Items ?? Enumerable.Empty<ShopItemDto>())
                {
                    // PENDING 상품은 옵션 그룹 응답에서 배제되지만, 옛 서버 응답에 혹시 섞여 들어와도 드롭한다.
                    if (item.Status == "DISCONTINUED" || item.Status == "PENDING")
                    {
                        // Option groups of skipped items are never looked at, so a group used only
                        // by such items is absent from the result.
                        continue;
                    }

                    foreach (ShopOptionGroupDto group in item.OptionGroups ?? Enumerable.Empty<ShopOptionGroupDto>())
                    {
                        if (string.IsNullOrEmpty(group.OptionGroupId))
                        {
                            // A group without an id cannot be keyed for de-duplication, so it is
                            // dropped.
                            continue;
                        }
                        // 동일 optionGroupId는 첫 번째 매칭 상품의 옵션 목록만 저장 (정의 중복 드롭)
                        if (!seen.ContainsKey(group.OptionGroupId))
                        {
                            seen[group.OptionGroupId] = group;
                        }
                    }
                }
            }

            // The result is sorted by the group's DisplayOrder, then by Name. For example, groups
            // with DisplayOrder 1 named "Size" and "Milk" come out as "Milk", "Size".
            return seen.Values
                .OrderBy(g => g.DisplayOrder)
                .ThenBy(g => g.Name)
                .ToList();
        }
    }
}
