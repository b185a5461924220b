/*
 * Three display states for a product: on sale, sold out and hidden.
 */
namespace PosAgent.Models.View
{
    public enum ViewProductStatusInfo
    {
        OnSale,
        SoldOut,
        Hidden
    }
}
