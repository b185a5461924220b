using PosAgent.Models.Common;
using PosAgent.Models.Item;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PosAgent.Services.Item.Facade
{
    /// <summary>
    /// 商品マスタAPIのFacadeインターフェース
    /// </summary>
    public interface IItemFacade
    {
        /// <summary>店舗内の全カテゴリ・商品（オプション情報含む）を取得</summary>
        Task<ApiResponse<List<ItemSummary>>> GetAllItemsAsync(string shopCode);

        /// <summary>店舗内の全オプショングループを取得</summary>
        Task<ApiResponse<List<ShopOptionGroupDto>>> GetAllOptionGroupsAsync(string shopCode);

        /// <summary>商品ステータス一括変更</summary>
        Task<ApiResponse<object>> UpdateItemsStatusAsync(string shopCode, List<string> itemIds, string status);

        /// <summary>オプションステータス一括変更</summary>
        Task<ApiResponse<object>> UpdateOptionsStatusAsync(string shopCode, List<string> optionIds, string status);
    }
}
