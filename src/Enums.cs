/*
 * The game's enums. Their member names are read from the data tables (Enum.Parse) and written to
 * saves and analytics, so they are part of the data format.
 */

// Ad slots; the Ads/frequencies header names them.
public enum AdPlacement {
    none,
    cloud,
    sun,
    tractor,
    payday,
    welcome
}

// Ad providers; the Ads/networks header names them.
public enum AdNetwork {
    None,
    AdColony,
    UnityAds,
    AppLovin
}

public enum BoosterType {
    profit,
    cutTime,
    seedBoost,
    addToStack,
    cutPrice,
    unlockFarmer
}

public enum BoosterCurrency {
    currencyCash,
    currencySeeds
}

public enum PlotRarity {
    common,
    uncommon,
    rare,
    legendary
}

public enum IAPRewardType {
    gem
}

public enum GoalType {
    unlock,
    collectCoins,
    collectCoins2,
    plantCarrots,
    automateCarrots,
    cloudOpened,
    sunOpened,
    harvest
}

public enum AchievementType {
    playerLevel,
    unlockFarmer,
    plantToAll,
    goldUpgrade,
    seedUpgrade,
    unlockPlot,
    harvest,
    farmEarnings
}
