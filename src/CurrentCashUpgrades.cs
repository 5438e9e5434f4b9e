/*
 * Turns a reactive list of upgrade items into three live totals: a profit multiplier, a cut-time
 * multiplier and a seed bonus percentage. Each is recomputed from the whole list at construction
 * and whenever the item count changes.
 */
using System.Linq;
using UniRx;

public class CurrentCashUpgrades
{
	public ReactiveCollection<UpgradeItem> items;
	public ReactiveProperty<float> currentProfitMultiplier;
	public ReactiveProperty<float> currentCutTimeMultiplier;
	public ReactiveProperty<float> currentSeedBonusPercentage;

	public CurrentCashUpgrades(ReactiveCollection<UpgradeItem> items)
	{
		this.items = items;

		currentProfitMultiplier = multiplierByType(BoosterType.profit);
		currentCutTimeMultiplier = multiplierByType(BoosterType.cutTime);
		currentSeedBonusPercentage = additivePercentageByType(BoosterType.seedBoost);
	}

	private ReactiveProperty<float> multiplierByType(BoosterType type)
	{
		// This is the product of the multipliers of global items of this type, starting at 1. With
		// no items the result is 1, and items of 2 and 1.5 give 3.
		return items.ObserveCountChanged(true).Select((int l) => items
				.Where(item => item.booster.BoosterType == type && item.isGlobal())
				.Select(item => item.booster.Multiplier)
				.Aggregate(1f, (a, b) => a * b))
				.ToReactiveProperty();
	}
	
	private ReactiveProperty<float> additivePercentageByType(BoosterType type)
	{
		// Sums each matching item's amount above 1, global or not, then converts it to a percent:
		// items of 1.5 and 1.2 give 70.
		return items.ObserveCountChanged(true).Select((int l) => items
				.Where(item => item.booster.BoosterType == type)
				.Select(item => item.booster.Multiplier-1f)
				.Aggregate(0f, (a, b) => a + b))
				.Select(value => value * 100)
				.ToReactiveProperty();
	}
}
