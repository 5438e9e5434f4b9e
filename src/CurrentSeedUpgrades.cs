/*
 * Computes the same three totals as CurrentCashUpgrades over its own item list: products of global
 * profit and cut-time multipliers, and a summed seed bonus percentage. ObserveCountChanged(true)
 * emits the current count at once, so the properties hold values from construction. Changing an
 * item in place without altering the count does not trigger a recompute.
 */
using System.Linq;
using UniRx;

public class CurrentSeedUpgrades
{
	public ReactiveCollection<UpgradeItem> items;
	public ReactiveProperty<float> currentProfitMultiplier;
	public ReactiveProperty<float> currentCutTimeMultiplier;
	public ReactiveProperty<float> currentSeedBonusPercentage;

	public CurrentSeedUpgrades(ReactiveCollection<UpgradeItem> items)
	{
		this.items = items;

		currentProfitMultiplier = multiplierByType(BoosterType.profit);
		currentCutTimeMultiplier = multiplierByType(BoosterType.cutTime);
		currentSeedBonusPercentage = additivePercentageByType(BoosterType.seedBoost);
	}

	private ReactiveProperty<float> multiplierByType(BoosterType type) 
		{
			return items
				.ObserveCountChanged(true)
				//recalc whenever card count changes
				.Select((int l) => items
					.Where(item => item.booster.BoosterType == type && item.isGlobal())
					.Select(item => item.booster.Multiplier)
					.Aggregate(1f, (a, b) => a * b))
				.ToReactiveProperty();
		}
		
		/// <summary>
		/// No isGlobal filter applies here, unlike the multipliers, so a single seedBoost item of
		/// 1.25 yields 25.
		/// </summary>
		private ReactiveProperty<float> additivePercentageByType(BoosterType type)
		{
			return items.ObserveCountChanged(true).Select((int l) 
				=> items
					.Where(item => item.booster.BoosterType == type)
					.Select(item => item.booster.Multiplier-1f)
					.Aggregate(0f, (a, b) => a + b))
				.Select(value => value * 100)
				.ToReactiveProperty();
		}
}
