/*
 * Consumable purchase ids numbered 0 to 6 in order; reordering changes those values.
 */
namespace Screens.Shop.Managers
{
	public enum ConsumablePurchase
	{
		bitcoins30, bitcoins110, bitcoins240, bitcoins500, bitcoins1000, bitcoins2000, bitcoins5000
	}
}
