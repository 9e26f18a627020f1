/*
 * Non-consumable purchase ids; noAds is the only member, with value 0.
 */
namespace Screens.Shop.Managers
{
	public enum NonConsumablePurchase
	{
		noAds
	}
}
