using PosAgent.Core;
using PosAgent.Core.App;
using PosAgent.Models.Common;
using PosAgent.Models.Item;
using PosAgent.Models.View;
using PosAgent.Services.Item.Facade;

namespace PosAgent.ViewModels.Product
{
    // 개별 상품 항목을 나타내는 ViewModel
    public class ProductDetailViewModel : BaseViewModel
    {
        private readonly ItemSummary _model;
        private readonly IItemFacade _itemFacade;
        private readonly Func<Task> _onStatusUpdated;
        private readonly Action<string> _onStatusFailed;
        private bool _isInitialized = false;
        private readonly SemaphoreSlim _updateLock = new(1, 1);
        // The status the server has for this row: the one it was built with, then the last one sent
        // with success.
        private ViewProductStatusInfo _savedStatus;
        
        // UI 바인딩을 위한 속성들 (기존 UI 호환)
        public string ShopItemId => _model.ShopItemId;
        public string ItemName => _model.DisplayItemName;
        public decimal SalePrice => _model.SalePrice;
        public string CategoryName => _model.CategoryName;
        public string ThumbnailImageUrl => _model.ThumbnailImageUrl;
        
        public ProductDetailViewModel(ItemSummary model, IItemFacade itemFacade, Func<Task> onStatusUpdated, Action<string> onStatusFailed)
        {
            _onStatusFailed = onStatusFailed;
            _model = model;
            _itemFacade = itemFacade;
            _onStatusUpdated = onStatusUpdated;

            // API 응답 상태값을 UI 상태값으로 변환하여 설정
            ProductStatus = model.Status switch
            {
                "ON_SALE" => ViewProductStatusInfo.OnSale,
                "SOLD_OUT" => ViewProductStatusInfo.SoldOut,
                "DISCONTINUED" => ViewProductStatusInfo.Hidden,
                "PENDING" => ViewProductStatusInfo.Hidden, // PENDING은 Hidden에 속함
                _ => ViewProductStatusInfo.OnSale
            };
            _savedStatus = ProductStatus;
            
            // Set after the initial ProductStatus assignment so building the row does not trigger
            // a server update.
            _isInitialized = true;
        }

        private ViewProductStatusInfo _productStatus;
        public ViewProductStatusInfo ProductStatus
        {
            get => _productStatus;
            set
            {
                if (_productStatus != value)
                {
                    _productStatus = value;
                    OnPropertyChanged(nameof(ProductStatus));
                    OnPropertyChanged(nameof(IsOnSale));
                    OnPropertyChanged(nameof(IsSoldOut));
                    OnPropertyChanged(nameof(IsHidden));
                    
                    // 초기화 완료 후에만 서버에 업데이트
                    if (_isInitialized)
                    {
                        // Not awaited; the setter returns immediately and errors from the call are
                        // not observed.
                        _ = UpdateProductStatusOnServer();
                    }
                }
            }
        }

        private async Task UpdateProductStatusOnServer()
        {
            // A change made while a request is pending waits for it, then sends the status shown by
            // then.
            await _updateLock.WaitAsync();

            try
            {
                // Nothing to send when the row shows what the server has, as after a refused change
                // was put back.
                var sentStatus = ProductStatus;
                if (sentStatus == _savedStatus)
                    return;
                
                var shopCode = AppState.Instance.ShopInfo.ShopCode;
                
                // UI 상태값을 API 상태값으로 변환
                string newApiStatus = ProductStatus switch
                {
                    ViewProductStatusInfo.OnSale => "ON_SALE",
                    ViewProductStatusInfo.SoldOut => "SOLD_OUT",
                    ViewProductStatusInfo.Hidden => "DISCONTINUED",
                    _ => "ON_SALE"
                };
                
                // 단일 상품 상태 업데이트
                var response = await _itemFacade.UpdateItemsStatusAsync(
                    shopCode, 
                    new List<string> { _model.ShopItemId }, 
                    newApiStatus);

                // On failure the row goes back to the status the server kept.
                if (response.IsSuccess)
                {
                    // 서버 응답 성공 시 모델 업데이트
                    _model.Status = newApiStatus;
                    _savedStatus = sentStatus;
                    
                    // 전체 상품 목록 새로고침하여 카운트 정확성 보장
                    await _onStatusUpdated();
                }
                else
                {
                    _onStatusFailed(response.Message);
                    ProductStatus = _savedStatus;
                }
            }
            finally
            {
                _updateLock.Release();
            }
        }

        // ProductStatus에 따른 계산 속성들
        public bool IsOnSale
        {
            get => ProductStatus == ViewProductStatusInfo.OnSale;
            set { if (value) ProductStatus = ViewProductStatusInfo.OnSale; }
        }

        public bool IsSoldOut
        {
            get => ProductStatus == ViewProductStatusInfo.SoldOut;
            set { if (value) ProductStatus = ViewProductStatusInfo.SoldOut; }
        }

        public bool IsHidden
        {
            get => ProductStatus == ViewProductStatusInfo.Hidden;
            // Setting false is ignored; only true selects a status.
            set { if (value) ProductStatus = ViewProductStatusInfo.Hidden; }
        }
    }
}
