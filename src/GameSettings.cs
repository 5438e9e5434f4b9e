/*
 * Holds the game's tunable numbers and strings with built-in defaults, and builds a new instance
 * from a JSON object so remote data can override them. JSONToSettings creates a fresh object and
 * fills each listed field from its JSON key, with a fallback taken from a given defaults instance.
 * Fields it does not list keep this class's own initializers, not the values held by the defaults
 * instance.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class GameSettings
{
		/// <summary>
		/// A const, so it is fixed at build time, cannot be overridden through JSONToSettings and
		/// is not serialized as instance data.
		/// </summary>
		public const long DATA_VERSION = 3;

		[UsedImplicitly] public bool DebugBuild;

		public bool SkipGachaBoxSequence;

		public bool GachaAlwaysFits;

		public int PlotAmount = 9;
		public int gemRewardForLevelUp = 10;

		//this is the time of each session for debugging
		[UsedImplicitly] public int secsBetweenSessionsDEBUG = 10;

		//this is the time of each session for live
		[UsedImplicitly] public int secsBetweenSessionsLIVE = 600;

		public float PrestigeProfitMultiplierBasePercentage = 2;
		public int PrestigePointFormulaDenominatorExp = 12;
		public float PrestigePointFormulaRoot = 0.36f;
		/// <summary>
		/// Has no initializer, so its built-in default is 0.
		/// </summary>
		public int PrestigePointFormulaIntersect;

		public float GachaBoxOnHarvestSwipeChance = .02f;
		public float GachaBoxOnCollectSwipeChance = .0004f;
		public float GachaBoxOnAdWatchedChance = .6f;
		public int GachaBoxesWithGemPurchase = 3;
		/// <summary>
		/// JSONToSettings reads this field from the key "GachaBoxesWithCoinPurchase", not from a
		/// key matching its name, so remote data must use that key to change it.
		/// </summary>
		public int CoinGachaMultiplier = 3;
		public int MinimumExponentForCashGachaPurchase = 19;

		//time in seconds per ad watch
		public float RainDuration = 14400;
		/// <summary>
		/// RainDuration above is 14,400 seconds, which is 4 hours.
		/// </summary>
		public float RainBonusX = 2;
		public float SunDuration = 20;
		public float SunBonusX = 2;

		public int MaxFriendFarmersPerPlot = 100;

		//These are in seconds :(
		public float PayDayTime = 7 * 60 * 60 * 24;
		/// <summary>
		/// PayDayTime above works out to 7 × 86,400 = 604,800 seconds, a week, and RudolfTime to
		/// 86,400 seconds, one day.
		/// </summary>
		public float RudolfTime = 1 * 60 * 60 * 24;

		/// <summary>
		/// JSONToSettings does not copy this, so an instance built from JSON always gets a new
		/// OmniataSettings rather than the one on the defaults instance.
		/// </summary>
		public OmniataSettings Omniata = new OmniataSettings();

		public string FlurryIosApiKey = "YOUR_FLURRY_IOS_API_KEY";
		public string FlurryAndroidApiKey = "YOUR_FLURRY_ANDROID_API_KEY";

		//Version check
		public string MinimumSupportedVersionIos = "1.0.1";
		public string MinimumSupportedVersionAndroid = "1.2";
		public string IosUpdateUrl = "itms-apps://itunes.apple.com/app/idYOUR_APP_STORE_ID";
		public string AndroidUpdateUrl = "market://details?id=com.selnevan.boots";

		public int PuzzleWidthUnlock = 2;
		public int PuzzleWidthBronze = 2;
		public int PuzzleWidthSilver = 3;
		public int PuzzleWidthGold = 3;
		public int PuzzleWidthPlatinum = 4;

		//Weights of cards
		public int PieceWeightLegendary = 1;
		public int PieceWeightRare = 2;
		public int PieceWeightUncommon = 3;
		public int PieceWeightCommon = 4;

		/// <summary>
		/// These bonus fields, AdditionalBonusForPlantinum and both session-time fields are not
		/// copied by JSONToSettings, so in a JSON-built instance they always hold these initializer
		/// values.
		/// </summary>
		public int PercentBonusForBronze = 100;
		public int PercentBonusForSilver = 300;
		public int PercentBonusForGold = 600;
		public int PercentBonusForPlatinum = 1000;
		public int AdditionalBonusForPlantinum = 100;

		/// <summary>
		/// Returns the Android minimum whatever the platform; the iOS value is reachable only
		/// through its own field.
		/// </summary>
		public string MinimumSupportedVersion => MinimumSupportedVersionAndroid;

		/// <summary>
		/// Each entry passes j, the key name and a lambda that reads the same field from defaults
		/// as its fallback. The defaults object is only read, never changed.
		/// </summary>
		public static GameSettings JSONToSettings(JSONObject j, GameSettings defaults)
		{
			// Because this is an object initializer on a new instance, unlisted fields take their
			// initializers: PercentBonusForGold stays 600 even if defaults holds another value.
			return new GameSettings
			{
				DebugBuild = JSONExtracting.asBool(j, "DebugBuild", () => defaults.DebugBuild),
				SkipGachaBoxSequence = JSONExtracting.asBool(j, "SkipGachaBoxSequence", () => defaults.SkipGachaBoxSequence),
				GachaAlwaysFits = JSONExtracting.asBool(j, "GachaAlwaysFits", () => defaults.GachaAlwaysFits),
				PlotAmount = JSONExtracting.asInt(j, "PlotAmount", () => defaults.PlotAmount),
				gemRewardForLevelUp = JSONExtracting.asInt(j, "gemRewardForLevelUp", () => defaults.gemRewardForLevelUp),
				PrestigeProfitMultiplierBasePercentage = JSONExtracting.asFloat(j, "PrestigeProfitMultiplierBasePercentage", () => defaults.PrestigeProfitMultiplierBasePercentage),
				PrestigePointFormulaDenominatorExp = JSONExtracting.asInt(j, "PrestigePointFormulaDenominatorExp", () => defaults.PrestigePointFormulaDenominatorExp),
				PrestigePointFormulaRoot = JSONExtracting.asFloat(j, "PrestigePointFormulaRoot", () => defaults.PrestigePointFormulaRoot),
				PrestigePointFormulaIntersect = JSONExtracting.asInt(j, "PrestigePointFormulaIntersect", () => defaults.PrestigePointFormulaIntersect),
				GachaBoxOnHarvestSwipeChance = JSONExtracting.asFloat(j, "GachaBoxOnHarvestSwipeChance", () => defaults.GachaBoxOnHarvestSwipeChance),
				GachaBoxOnCollectSwipeChance = JSONExtracting.asFloat(j, "GachaBoxOnCollectSwipeChance", () => defaults.GachaBoxOnCollectSwipeChance),
				GachaBoxOnAdWatchedChance = JSONExtracting.asFloat(j, "GachaBoxOnAdWatchedChance", () => defaults.GachaBoxOnAdWatchedChance),
				GachaBoxesWithGemPurchase = JSONExtracting.asInt(j, "GachaBoxesWithGemPurchase", () => defaults.GachaBoxesWithGemPurchase),
				CoinGachaMultiplier = JSONExtracting.asInt(j, "GachaBoxesWithCoinPurchase", () => defaults.CoinGachaMultiplier),
				MinimumExponentForCashGachaPurchase = JSONExtracting.asInt(j, "MinimumExponentForCashGachaPurchase", () => defaults.MinimumExponentForCashGachaPurchase),

				PuzzleWidthUnlock = JSONExtracting.asInt(j, "PuzzleWidthUnlock", () => defaults.PuzzleWidthUnlock),
				PuzzleWidthBronze = JSONExtracting.asInt(j, "PuzzleWidthBronze", () => defaults.PuzzleWidthBronze),
				PuzzleWidthSilver = JSONExtracting.asInt(j, "PuzzleWidthSilver", () => defaults.PuzzleWidthSilver),
				PuzzleWidthGold = JSONExtracting.asInt(j, "PuzzleWidthGold", () => defaults.PuzzleWidthGold),
				PuzzleWidthPlatinum = JSONExtracting.asInt(j, "PuzzleWidthPlatinum", () => defaults.PuzzleWidthPlatinum),
				PieceWeightLegendary = JSONExtracting.asInt(j, "PieceWeightLegendary", () => defaults.PieceWeightLegendary),
				PieceWeightRare = JSONExtracting.asInt(j, "PieceWeightRare", () => defaults.PieceWeightRare),
				PieceWeightUncommon = JSONExtracting.asInt(j, "PieceWeightUncommon", () => defaults.PieceWeightUncommon),
				PieceWeightCommon = JSONExtracting.asInt(j, "PieceWeightCommon", () => defaults.PieceWeightCommon),


				RainDuration = JSONExtracting.asFloat(j, "RainDuration", () => defaults.RainDuration),
				RainBonusX = JSONExtracting.asFloat(j, "RainBonusX", () => defaults.RainBonusX),
				SunDuration = JSONExtracting.asFloat(j, "SunDuration", () => defaults.SunDuration),
				SunBonusX = JSONExtracting.asFloat(j, "SunBonusX", () => defaults.SunBonusX),

				MaxFriendFarmersPerPlot = JSONExtracting.asInt(j, "MaxFriendFarmersPerPlot", () => defaults.MaxFriendFarmersPerPlot),

				PayDayTime = JSONExtracting.asFloat(j, "PayDayTime", () => defaults.PayDayTime),
				RudolfTime = JSONExtracting.asFloat(j, "RudolfTime", () => defaults.RudolfTime),

				FlurryIosApiKey = JSONExtracting.asString(j, "FlurryIosApiKey", () => defaults.FlurryIosApiKey),
				FlurryAndroidApiKey = JSONExtracting.asString(j, "FlurryAndroidApiKey", () => defaults.FlurryAndroidApiKey),
				MinimumSupportedVersionIos = JSONExtracting.asString(j, "MinimumSupportedVersionIos", () => defaults.MinimumSupportedVersionIos),
				MinimumSupportedVersionAndroid = JSONExtracting.asString(j, "MinimumSupportedVersionAndroid", () => defaults.MinimumSupportedVersionAndroid),
				IosUpdateUrl = JSONExtracting.asString(j, "IosUpdateUrl", () => defaults.IosUpdateUrl),
				AndroidUpdateUrl = JSONExtracting.asString(j, "AndroidUpdateUrl", () => defaults.AndroidUpdateUrl),
			};
		}
}
