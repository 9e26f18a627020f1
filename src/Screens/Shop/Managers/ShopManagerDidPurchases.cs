
/*
 * Callback with no arguments, declared as ShopManagerDidPurchase, signalling that a shop purchase
 * finished.
 */
namespace Screens.Shop.Managers
{
	public delegate void ShopManagerDidPurchase();
}
