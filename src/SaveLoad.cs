/*
 * Saves the player's progress as one encrypted JSON text file in Unity's persistent data folder
 * and builds a PlayerData back from it. Save stamps the save time and reason, serializes through
 * PlayerToJSON and its per-collection helpers, encrypts with the injected Encryptor and writes the
 * file. DoLoad reverses that, checks the decrypted text, and returns a fresh player built from an
 * empty JSONObject when the file is missing or unreadable. Loading runs in two passes into one
 * object: JSONTOBaseData for shared fields, then JSONToPlayerData for the rest, which uses the
 * injected catalogs to rebuild cards and upgrades. Serializing also writes each friend's profile
 * picture as a PNG file beside the save.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Big;
using UniRx;
using Zenject;

public class SaveLoad
{
	/// <summary>
	/// Filled by Zenject injection. The upgrade and plot catalogs are read only while loading, in
	/// JSONToPlayerData, and the encryptor only by Save and DoLoad.
	/// </summary>
	[Inject]
	private CashUpgrades CashUpgrades;
	[Inject]
	private SeedUpgrades SeedUpgrades;
	[Inject]
	private PlotDatas PlotDatas;
	[Inject]
	private Encryptor encryptor;

	/// <summary>
	/// Changes the passed PlayerData before writing: LastSaved gets the current UnbiasedTime ticks,
	/// LastSavedBy gets the reason, and SaveLoaded is cleared, so these values end up both in the
	/// file and on the live object. DoLoad reads back, and ResetSave deletes, only the default file
	/// name; any other name gives a separate file. The file is replaced as a whole.
	/// </summary>
	public void Save (PlayerData Player, string reason, string fileName = "saveGame.idl")
	{
		Player.LastSaved = UnbiasedTime.Instance.Now ().Ticks;
		Player.LastSavedBy = reason;
		Player.SaveLoaded = false;
		
		// The stamps above are set first so that PlayerToJSON writes them into this same file.
		File.WriteAllText(Application.persistentDataPath + "/" + fileName, encryptor.Encrypt(PlayerToJSON(Player).ToString()));
	}
	
	/// <summary>
	/// Each handled case returns a PlayerData. A missing file, text that fails to decrypt or parse,
	/// or text without the PlayerId key all give a new player built from an empty JSONObject.
	/// </summary>
	public PlayerData DoLoad ()
	{
		if(!File.Exists(Application.persistentDataPath + "/saveGame.idl"))
		{
			Debuggable.debug (this, "Could not find a save game in " + Application.persistentDataPath + ".");
			// An empty JSONObject has none of the keys JSONToPlayer reads, so every field takes
			// the value from its fallback lambda. This gives, for example, 5 unopened gacha boxes
			// and a PayDayTimer of -1.
			return JSONToPlayer (new JSONObject ());
		}
		
		try
		{
			string cryptedFileContent=File.ReadAllText(Application.persistentDataPath + "/saveGame.idl");
			string decryptedFileContent=encryptor.Decrypt(cryptedFileContent);
			// A plain substring test: the decrypted text must contain the PlayerId key, which
			// PlayerToJSON writes first. Otherwise the throw below sends the load into the catch.
			if(decryptedFileContent.Contains("PlayerId"))
			{
				PlayerData playerData = JSONToPlayer(JSONObject.Create(decryptedFileContent));
				Debuggable.debug (this, "Loaded a save from " + Application.persistentDataPath + ": " + decryptedFileContent);
				return playerData;
			}
			throw new Exception("Could not find PlayerId in save file");
		}
		catch(Exception exception)
		{
			// Reached by any exception thrown in the try, including from ReadAllText, Decrypt,
			// JSONObject.Create or JSONToPlayer.
			Debuggable.debug (this, "Caugh serializationException: " + exception.Message + " while reading save game. Returning new player data.");
			// Keeps the unreadable file as saveGame.idl.bak, replacing any earlier backup. Without
			// this copy, the next Save would overwrite saveGame.idl with the fresh player's data.
			File.Copy(Application.persistentDataPath + "/saveGame.idl", Application.persistentDataPath + "/saveGame.idl.bak", true);
			return JSONToPlayer (new JSONObject ());
		}
	}
	
	/// <summary>
	/// Static, so it needs no instance. Returns null when the file does not exist or cannot be
	/// read. The 128x128 size is only a starting size, because Texture2D.LoadImage resizes the
	/// texture to match the decoded image.
	/// </summary>
	public static Texture2D LoadPNGAsTexture2D(string fileName)
	{
		Texture2D texture=null;
		string filePath = Application.persistentDataPath + "/" + fileName;
		if(File.Exists(filePath))
		{
			byte[] imageAsBytes;
			try
			{
				imageAsBytes = File.ReadAllBytes(filePath);
			}
			catch(Exception exception)
			{
				UnityEngine.Debug.Log ("Caugh serializationException: " + exception.Message + " while reading PNG file.");
				return texture;
			}
			texture = new Texture2D(128, 128);
			texture.LoadImage(imageAsBytes);
		}
		return texture;
	}
	
	/// <summary>
	/// Only the file write is inside the try, so an exception from EncodeToPNG reaches the caller.
	/// A failed write is logged and returns false. An existing file with the same name is replaced.
	/// </summary>
	public bool SaveTexture2DAsPNG(Texture2D tex, string fileName)
	{
		byte[] imageAsBytes = tex.EncodeToPNG();
		string filePath = Application.persistentDataPath + "/" + fileName;
		try
		{
			File.WriteAllBytes(filePath, imageAsBytes);
		}
		catch(Exception exception)
		{
			Debuggable.debug (this, "Caugh serializationException: " + exception.Message + " while writing PNG data.");
			return false;
		}
		Debuggable.debug (this, "Saved Texture2D with filePath: " + filePath);
		return true;
	}

	/// <summary>
	/// Deletes only the main save, so the next DoLoad takes the new-player path. The .bak copy and
	/// the PNG files stay. Errors are logged and swallowed, and File.Delete does not throw for a
	/// file that is already gone.
	/// </summary>
	public void ResetSave()
	{
		try
		{
			// PrivateDirPrefix returns an empty string, so this is the same path DoLoad reads.
			File.Delete(PrivateDirPrefix() + Application.persistentDataPath + "/saveGame.idl");
			Debuggable.debug(this, "Save resetted.");
		}
		catch(Exception exception)
		{
			Debuggable.debug (this, "Caugh exception: " + exception.Message + " while removing save game.");
		}
	}
	
	/// <summary>
	/// Returns an empty string, so putting it in front of a path leaves the path unchanged.
	/// </summary>
	public static string PrivateDirPrefix()
	{
		return String.Empty;
	}
	
	/// <summary>
	/// Builds the whole save object. A key written here is restored only if JSONTOBaseData or
	/// JSONToPlayerData reads the same name. Longs, ints and BigDouble values are stored as strings
	/// through ToString and parsed back on load. Bools and floats such as Experience and the timers
	/// are stored as native JSON values.
	/// </summary>
	public JSONObject PlayerToJSON (PlayerData Player)
	{
		JSONObject j = new JSONObject (JSONObject.Type.OBJECT);
		j.AddField("PlayerId", Player.playerId);
		// Stamped with the current GameSettings.DATA_VERSION. The loader reads it into dataVersion
		// and uses 0 when the key is absent.
		j.AddField("DataVersion", GameSettings.DATA_VERSION);

		// Left out when null. The loader's fallback for Language is also null, so a missing key
		// restores the same value.
		if (Player.Language != null)
			j.AddField("Language", Player.Language);

		j.AddField("LastSaved", Player.LastSaved.ToString());
		j.AddField("LastSavedBy", Player.LastSavedBy);
		j.AddField("LastHarvestTime", Player.LastHarvestTime.ToString());
		j.AddField("LastSessionStart", Player.LastSessionStart.ToString());
		j.AddField("MinutesSinceHarvest", Player.MinutesSinceHarvest.ToString());
		j.AddField("MinutesInGame", Player.MinutesInGame.ToString());
		j.AddField("InstallTime", Player.InstallTime.ToString());
		j.AddField("CoinGachaPrice", Player.CoinGachaPrice.Value.ToString());
		j.AddField("UnopenedNormalGachaBoxes", Player.UnopenedNormalGachaBoxes.Value.ToString());
		j.AddField("gemBonusMultiplier", Player.gemBonusMultiplier.Value.ToString());
		j.AddField("HarvestsDone", Player.HarvestsDone.Value.ToString());
		j.AddField("MostPlotsUnlocked", Player.MostPlotsUnlocked.Value.ToString());
		j.AddField("Experience", Player.Experience.Value);
		j.AddField("PrestigePoints", Player.PrestigePoints.Value.ToString());
		j.AddField("CumulativePrestigePoints", Player.CumulativePrestigePoints.ToString());
		j.AddField("Money", Player.Money.Value.ToString());
		j.AddField("SessionEarnings", Player.SessionEarnings.ToString());
		j.AddField("LifetimeEarnings", Player.LifetimeEarnings.ToString());
		j.AddField("LTEDigits", Player.LTEDigits.Value.ToString());
		j.AddField("Gems", Player.Gems.Value.ToString());
		j.AddField("CumulativeGems", Player.CumulativeGems.ToString());
		j.AddField("GenerationLifeTimeEarnings", Player.GenerationLifeTimeEarnings.Value.ToString());
		j.AddField("FarmState", PlotStatesToJSON(Player));
		// The key is CardData, not the property name CardDatas; the loader reads the same key.
		j.AddField("CardData", CardDataToJSON(Player));
		j.AddField("SeedUpgradeItems", SeedUpgradesToJSON(Player));
		j.AddField("CashUpgradeItems", CashUpgradesToJSON(Player));
		j.AddField("UnlockedAchievementIDs", UnlockedAchievementIDsToJSON(Player));
		j.AddField("UnlockedGoldenItemIDs", UnlockedGoldenItemIDsToJSON(Player));
		j.AddField("SoundsOn", Player.SoundsOn.Value);
		j.AddField("MusicOn", Player.MusicOn.Value);
		j.AddField("FBId", Player.FBId);
		// Has a file side effect: FriendFarmersToJSON writes the friends' pictures to disk.
		j.AddField("FriendFarmers", FriendFarmersToJSON(Player));
		j.AddField("RainTimer", Player.RainTimer.Value);
		j.AddField("FixHarvestTimer", Player.FixHarvestTimer.Value);
		j.AddField("PayDayTimer", Player.PayDayTimer.Value);
		j.AddField("RudolfTimer", Player.RudolfTimer.Value);
		j.AddField("ShowHarvestEndEvent", Player.ShowHarvestEndEvent);
		j.AddField("AdsWatched", AdHistoryToJSON(Player));
		j.AddField("AdsInSession", Player.AdsInSession.ToString());
		j.AddField("AdsInHarvest", Player.AdsInHarvest.ToString());
		j.AddField("AdsInLifetime", Player.AdsInLifetime.ToString());
		j.AddField("TapsInSession", Player.TapsInSession.ToString());
		j.AddField("TapsInHarvest", Player.TapsInHarvest.ToString());
		j.AddField("TapsInLifetime", Player.TapsInLifetime.ToString());
		j.AddField("SessionNumber", Player.SessionNumber.Value.ToString());
		j.AddField("PurchasesMade", Player.PurchasesMade.ToString());
		j.AddField("InvitesSent", Player.InvitesSent.ToString());
		j.AddField("DaysRetained", Player.DaysRetained.Value.ToString());
		// Stored by enum member name and restored with Enum.Parse, which throws for a name the
		// enum does not define.
		j.AddField("ReviewState", Player.ReviewState.Value.ToString());
		j.AddField("LastVersionReviewed", Player.LastVersionReviewed);
		j.AddField("HasReviewed", Player.HasReviewed.Value);
		j.AddField("NotificationDecision", Player.NotificationDecision.Value);
		j.AddField("PlayerGoalStep", Player.PlayerGoalStep.Value.ToString());
		j.AddField("CurrentPlotNames", CurrentPlotNamesToJSON(Player));
		j.AddField("NonDefaultPlotsDiscoveredThisSeason", NonDefaultPlotsDiscoveredThisSeasonToJSON(Player));
		j.AddField("AchievementServicePermissionState", Player.AchievementServicePermissionState);
		j.AddField("AchievementPermissionAskedVersion", Player.AchievementPermissionAskedVersion);
		
		Debuggable.debug (this, "Created JSON: " + j.ToString ());
		return j;
	}
	
	/// <summary>
	/// Writes one child object per FarmState entry, keyed by the dictionary key. FarmingStarted is
	/// stored as a string and the other plot values as native JSON values. Each plot also carries
	/// its own list of friend farmer IDs. PlotState.JSONToPlotStates reads it back.
	/// </summary>
	private JSONObject PlotStatesToJSON(PlayerData Player)
	{
		JSONObject farmPlotsJSON = new JSONObject(JSONObject.Type.OBJECT);

		foreach (KeyValuePair<string,PlotState> ps in Player.FarmState) 
		{
			JSONObject plotJSON = new JSONObject(JSONObject.Type.OBJECT);
			plotJSON.AddField("Farming", ps.Value.Farming.Value);
			plotJSON.AddField("FarmingStarted", ps.Value.FarmingStarted.Value.ToString());
			plotJSON.AddField("FarmTimer", ps.Value.FarmTimer.Value);
			plotJSON.AddField("AccumulatedCrop", ps.Value.AccumulatedCrop.Value);
			plotJSON.AddField("ProductionAmount", ps.Value.ProductionAmount.Value);
			plotJSON.AddField("Locked", ps.Value.Locked.Value);
			plotJSON.AddField("Farmer", ps.Value.Farmer.Value);
			plotJSON.AddField("SeedUpgradeProfitMultiplier", ps.Value.SeedUpgradeProfitMultiplier.Value);
			plotJSON.AddField("PriceMultiplier", ps.Value.PriceMultiplier.Value);
			plotJSON.AddField("FriendFarmers", FriendFarmerIDsToJSON(ps.Value));

			farmPlotsJSON.AddField(ps.Key, plotJSON);
		}
		
		
		return farmPlotsJSON;
	}
	
	/// <summary>
	/// Besides building the JSON, writes each friend's ProfilePicture to a file named after the
	/// friend's Id plus .png, through SaveTexture2DAsPNG, and ignores the result. Every save
	/// therefore rewrites these images. LoadPNGAsTexture2D reads files named the same way.
	/// </summary>
	private JSONObject FriendFarmersToJSON(PlayerData Player)
	{
		JSONObject objectJSON = new JSONObject (JSONObject.Type.OBJECT);
		foreach (KeyValuePair<string,FriendFarmer> kp in Player.FriendFarmers) 
		{
			JSONObject friendFarmerJSON = new JSONObject(JSONObject.Type.OBJECT);
			friendFarmerJSON.AddField("Id", kp.Value.Id);
			friendFarmerJSON.AddField("Name", kp.Value.Name);
			friendFarmerJSON.AddField("Playing", kp.Value.Playing);
			SaveTexture2DAsPNG(kp.Value.ProfilePicture, kp.Value.Id + ".png");
			objectJSON.AddField (kp.Key, friendFarmerJSON);
		}
		return objectJSON;
	}
	
	/// <summary>
	/// Collects the plot's friend IDs as keyless string elements, in enumeration order.
	/// </summary>
	private JSONObject FriendFarmerIDsToJSON(PlotState ps)
	{
		JSONObject objectJSON = new JSONObject (JSONObject.Type.OBJECT);
		foreach (string n in ps.FriendFarmers) 
		{
			objectJSON.Add (JSONObject.CreateStringObject(n));
		}
		return objectJSON;
	}
	
	/// <summary>
	/// Only each upgrade's id is stored. SeedUpgrades.JSONToSeedUpgrades rebuilds the items from
	/// these ids on load.
	/// </summary>
	private JSONObject SeedUpgradesToJSON(PlayerData Player)
	{
		JSONObject objectJSON = new JSONObject (JSONObject.Type.OBJECT);
		foreach(UpgradeItem u in Player.SeedUpgradeItems)
		{
			objectJSON.Add(JSONObject.CreateStringObject(u.id));
		}
		return objectJSON;
	}
	
	/// <summary>
	/// Only each upgrade's id is stored, as a string. CashUpgrades.JSONToCashUpgrades rebuilds the
	/// items from these ids on load.
	/// </summary>
	private JSONObject CashUpgradesToJSON(PlayerData Player)
	{
		JSONObject objectJSON = new JSONObject (JSONObject.Type.OBJECT);
		foreach(UpgradeItem u in Player.CashUpgradeItems)
		{
			objectJSON.Add(JSONObject.CreateStringObject(u.id.ToString()));
		}
		return objectJSON;
	}
	
	/// <summary>
	/// Trims the history on every save by dropping ads older than AdHistory.OldestThatCounts. With
	/// a cutoff of 1000, an entry at time 999 is left out and one at 1000 is kept. Time and
	/// placement are both stored as strings.
	/// </summary>
	private JSONObject AdHistoryToJSON(PlayerData Player)
	{
		JSONObject arrayJSON = new JSONObject(JSONObject.Type.ARRAY);
		long cutOff = AdHistory.OldestThatCounts();
		var recentAds = Player.AdsWatched.Where (h => h.time >= cutOff);
		foreach (AdHistory ah in recentAds) {
			JSONObject aJSON = new JSONObject (JSONObject.Type.OBJECT);
			aJSON.AddField("Time", ah.time.ToString());
			aJSON.AddField ("Placement", ah.placement.ToString());
			arrayJSON.Add (aJSON);
		}
		return arrayJSON;
	}
	
	/// <summary>
	/// Each card becomes an object holding its ingredient name, its level as a string and its
	/// unlocked piece numbers as an array. PlatinumLevel is written only when it is above 0, so a
	/// card at 0 has no such key. CardData.parseCurrent reads the array on load.
	/// </summary>
	private JSONObject CardDataToJSON(PlayerData Player)
	{
		JSONObject arrayJSON = new JSONObject(JSONObject.Type.ARRAY);
		foreach(CardData c in Player.CardDatas)
		{
			JSONObject cJSON = new JSONObject(JSONObject.Type.OBJECT);
			cJSON.AddField("Name", c.IngredientName);
			cJSON.AddField("Level", c.CardLevels.Value.ToString());
			if(c.PlatinumLevels.Value > 0)
			{
				cJSON.AddField("PlatinumLevel", c.PlatinumLevels.Value);
			}
			
			JSONObject uJSON = new JSONObject(JSONObject.Type.ARRAY);
			foreach(int p in c.UnlockedPieces)
			{
				uJSON.Add(p);
			}
			cJSON.AddField("Unlocked", uJSON);
			
			arrayJSON.Add(cJSON);
		}
		return arrayJSON;
	}

	/// <summary>
	/// Stores achievement IDs as keyless string elements; AchievementService.JSONToAchievementIDs
	/// reads them back.
	/// </summary>
	private JSONObject UnlockedAchievementIDsToJSON(PlayerData Player)
	{
		JSONObject objectJSON = new JSONObject(JSONObject.Type.OBJECT);
		foreach(string u in Player.UnlockedAchievementIDs)
		{
			objectJSON.Add(JSONObject.CreateStringObject(u));
		}
		return objectJSON;
	}

	/// <summary>
	/// Stores golden item IDs the same way; GemShopManager.JSONToGoldenItemIDs reads them back.
	/// </summary>
	private JSONObject UnlockedGoldenItemIDsToJSON(PlayerData Player)
	{
		JSONObject objectJSON = new JSONObject(JSONObject.Type.OBJECT);
		foreach(string u in Player.UnlockedGoldenItemIDs)
		{
			objectJSON.Add(JSONObject.CreateStringObject(u));
		}
		return objectJSON;
	}
	
	/// <summary>
	/// Plot names keep their list order; PlotState.JSONToCurrentPlotNames turns them back into a
	/// List.
	/// </summary>
	private JSONObject CurrentPlotNamesToJSON(PlayerData Player)
	{
		JSONObject objectJSON = new JSONObject(JSONObject.Type.OBJECT);
		foreach(string plotName in Player.CurrentPlotNames)
		{
			objectJSON.Add(JSONObject.CreateStringObject(plotName));
		}
		return objectJSON;
	}
	
	/// <summary>
	/// Stores the season's discovered plot names the same way;
	/// PlotState.JSONToNonDefaultPlotsDiscoveredThisSeason reads them back.
	/// </summary>
	private JSONObject NonDefaultPlotsDiscoveredThisSeasonToJSON(PlayerData Player)
	{
		JSONObject objectJSON = new JSONObject(JSONObject.Type.OBJECT);
		foreach(string plotName in Player.NonDefaultPlotsDiscoveredThisSeason)
		{
			objectJSON.Add(JSONObject.CreateStringObject(plotName));
		}
		return objectJSON;
	}
	
	/// <summary>
	/// Static, so it uses none of the injected fields. Fills the fields held on BaseData into the
	/// given object and returns that same object. PlayerId falls back to the id pd already holds,
	/// so a new PlayerData keeps its constructed value when the key is missing. Sounds and music
	/// default to on.
	/// </summary>
	public static BaseData JSONTOBaseData (JSONObject j, BaseData pd)
	{
		
		pd.playerId = JSONExtracting.asString(j, "PlayerId", () => pd.playerId); 
		pd.dataVersion = JSONExtracting.asLong(j, "DataVersion", () => 0);

		pd.Language = JSONExtracting.asString(j, "Language", () => null);

		// LastSaved and InstallTime are stored as strings and parsed with long.Parse; a missing
		// key gives 0.
		pd.LastSaved = JSONExtracting.asCustom( j, "LastSaved", (f) => long.Parse(f.str), () => (long)0);
		pd.LastSavedBy = JSONExtracting.asString(j, "LastSavedBy", () => String.Empty);
		
		pd.InstallTime = JSONExtracting.asCustom( j, "InstallTime", (f) => long.Parse(f.str), () => (long)0);
		pd.SoundsOn.Value = JSONExtracting.asBool( j, "SoundsOn", () => true);
		pd.MusicOn.Value = JSONExtracting.asBool( j, "MusicOn", () => true);
		pd.SessionNumber.Value =  JSONExtracting.asCustom (j, "SessionNumber", (f) => int.Parse(f.str), () => 0);

		return pd;
	}

	/// <summary>
	/// Creates the PlayerData, fills the base fields first and then the rest; both passes write
	/// into the same object. This instance method lets the second pass use the injected catalogs.
	/// </summary>
	public PlayerData JSONToPlayer (JSONObject j)
	{
		
		PlayerData pd = new PlayerData ();
		JSONTOBaseData(j, pd);
		return JSONToPlayerData(j, pd);
	}

	/// <summary>
	/// Reads every field PlayerToJSON writes beyond the base ones. Each call passes the key, a
	/// parser for the stored value and a fallback lambda. Together the fallbacks set a new player's
	/// starting state, such as gemBonusMultiplier 1, PayDayTimer -1 and PlayerGoalStep -1.
	/// </summary>
	private PlayerData JSONToPlayerData (JSONObject j, PlayerData pd)
	{

		pd.LastHarvestTime = JSONExtracting.asCustom( j, "LastHarvestTime", (f) => long.Parse(f.str), () => (long)0);
		pd.LastSessionStart = JSONExtracting.asCustom( j, "LastSessionStart", (f) => long.Parse(f.str), () => (long)0);
		pd.MinutesSinceHarvest = JSONExtracting.asCustom( j, "MinutesSinceHarvest", (f) => long.Parse(f.str), () => (long)0);
		pd.MinutesInGame = JSONExtracting.asCustom( j, "MinutesInGame", (f) => long.Parse(f.str), () => (long)0);
		pd.CoinGachaPrice.Value = JSONExtracting.asBigDouble( j, "CoinGachaPrice", () => (BigDouble)0L);
		pd.UnopenedNormalGachaBoxes.Value = JSONExtracting.asCustom( j, "UnopenedNormalGachaBoxes", (f) => int.Parse(f.str), () => 5);
		pd.gemBonusMultiplier.Value = JSONExtracting.asCustom( j, "gemBonusMultiplier", (f) => int.Parse(f.str), () => 1);
		pd.HarvestsDone.Value = JSONExtracting.asCustom( j, "HarvestsDone", (f) => int.Parse(f.str), () => 0);
		pd.MostPlotsUnlocked.Value = JSONExtracting.asCustom( j, "MostPlotsUnlocked", (f) => int.Parse(f.str), () => 0);
		pd.Experience.Value = JSONExtracting.asFloat( j, "Experience", () => 0f);
		pd.PrestigePoints.Value = JSONExtracting.asBigDouble( j, "PrestigePoints", () => (BigDouble)0L);
		pd.CumulativePrestigePoints = JSONExtracting.asBigDouble( j, "CumulativePrestigePoints", () => (BigDouble)0L);
		pd.Money.Value = JSONExtracting.asBigDouble( j, "Money", () => (BigDouble)0L);
		pd.SessionEarnings = JSONExtracting.asBigDouble( j, "SessionEarnings", () => (BigDouble)0L);
		pd.LifetimeEarnings.Value = JSONExtracting.asBigDouble( j, "LifetimeEarnings", () => (BigDouble)0L);
		pd.LTEDigits.Value = JSONExtracting.asCustom( j, "LTEDigits", (f) => int.Parse(f.str), () => 0);
		pd.Gems.Value = JSONExtracting.asBigDouble( j, "Gems", () => (BigDouble)0L);
		pd.CumulativeGems = JSONExtracting.asBigDouble( j, "CumulativeGems", () => (BigDouble)0L);
		pd.GenerationLifeTimeEarnings.Value = JSONExtracting.asBigDouble( j, "GenerationLifeTimeEarnings", () => (BigDouble)0L);
		// Collections are rebuilt by the types that own them. CardData falls back to
		// CardData.createDatas(PlotDatas), which gives a generated card set, while upgrades,
		// achievements and golden items fall back to empty collections.
		pd.FarmState = JSONExtracting.asCustom(j, "FarmState", (f) => PlotState.JSONToPlotStates(f), () => new Dictionary<String,PlotState>()); 
		pd.CardDatas = JSONExtracting.asCustom(j, "CardData", (f) => new ReactiveCollection<CardData>(CardData.parseCurrent(PlotDatas, f)), () => new ReactiveCollection<CardData>(CardData.createDatas(PlotDatas)));
		pd.SeedUpgradeItems = JSONExtracting.asCustom(j, "SeedUpgradeItems", (f) => new ReactiveCollection<UpgradeItem>(SeedUpgrades.JSONToSeedUpgrades(f)), () => new ReactiveCollection<UpgradeItem>());
		pd.CashUpgradeItems = JSONExtracting.asCustom(j, "CashUpgradeItems", (f) => new ReactiveCollection<UpgradeItem>(CashUpgrades.JSONToCashUpgrades(f)), () => new ReactiveCollection<UpgradeItem>());
		pd.UnlockedAchievementIDs = JSONExtracting.asCustom(j, "UnlockedAchievementIDs", (f) => new ReactiveCollection<string>(AchievementService.JSONToAchievementIDs(f)), () => new ReactiveCollection<string>());
		pd.UnlockedGoldenItemIDs = JSONExtracting.asCustom(j, "UnlockedGoldenItemIDs", (f) => new ReactiveCollection<string>(GemShopManager.JSONToGoldenItemIDs(f)), () => new ReactiveCollection<string>());
		pd.FBId = JSONExtracting.asString(j, "FBId", () => String.Empty);
		// The parsed friends are copied into a new Dictionary; their pictures are stored apart
		// from this JSON as PNG files.
		pd.FriendFarmers = JSONExtracting.asCustom(j, "FriendFarmers", (f) => new Dictionary<String, FriendFarmer>(FriendFarmer.JSONToFriendFarmers(f)), () => new Dictionary<String, FriendFarmer>());
		pd.RainTimer.Value = JSONExtracting.asFloat(j, "RainTimer", () => 0f);
		pd.FixHarvestTimer.Value = JSONExtracting.asFloat(j, "FixHarvestTimer", () => 0f);
		pd.PayDayTimer.Value = JSONExtracting.asFloat(j, "PayDayTimer", () => -1f);
		pd.RudolfTimer.Value = JSONExtracting.asFloat(j, "RudolfTimer", () => 0f);
		pd.ShowHarvestEndEvent = JSONExtracting.asBool(j, "ShowHarvestEndEvent", () => false);
		pd.AdsWatched = JSONExtracting.asCustom(j, "AdsWatched", (f) => new ReactiveCollection<AdHistory>(AdHistory.JSONToAdHistories(f)), () => new ReactiveCollection<AdHistory>());
		pd.AdsInSession = JSONExtracting.asCustom ( j, "AdsInSession", (f) => int.Parse(f.str), () => 0);
		pd.AdsInHarvest = JSONExtracting.asCustom ( j, "AdsInHarvest", (f) => int.Parse(f.str), () => 0);
		pd.AdsInLifetime = JSONExtracting.asCustom ( j, "AdsInLifetime", (f) => int.Parse(f.str), () => 0);
		pd.TapsInSession = JSONExtracting.asCustom ( j, "TapsInSession", (f) => int.Parse(f.str), () => 0);
		pd.TapsInHarvest = JSONExtracting.asCustom ( j, "TapsInHarvest", (f) => int.Parse(f.str), () => 0);
		pd.TapsInLifetime = JSONExtracting.asCustom ( j, "TapsInLifetime", (f) => int.Parse(f.str), () => 0);
		pd.PurchasesMade = JSONExtracting.asCustom ( j, "PurchasesMade", (f) => int.Parse(f.str), () => 0);
		pd.InvitesSent = JSONExtracting.asCustom ( j, "InvitesSent", (f) => int.Parse(f.str), () => 0); 
		pd.DaysRetained.Value = JSONExtracting.asCustom ( j, "DaysRetained", (f) => int.Parse(f.str), () => 0);
		// A missing ReviewState means Pending, so a new player starts out with a review still
		// outstanding.
		pd.ReviewState.Value = JSONExtracting.asCustom ( j, "ReviewState", (f) => (PlayerData.ReviewStates)Enum.Parse(typeof(PlayerData.ReviewStates), f.str), () => PlayerData.ReviewStates.Pending);
		// The missing-value marker for the version strings is the text "none", not null or empty.
		pd.LastVersionReviewed = JSONExtracting.asString(j, "LastVersionReviewed", () => "none");
		pd.HasReviewed.Value = JSONExtracting.asBool(j, "HasReviewed", () => false);
		pd.NotificationDecision.Value = JSONExtracting.asBool(j, "NotificationDecision", () => false);
		pd.PlayerGoalStep.Value = JSONExtracting.asCustom (j, "PlayerGoalStep", (f) => int.Parse(f.str), () => -1);
		pd.CurrentPlotNames = JSONExtracting.asCustom(j, "CurrentPlotNames", (f) => new List<String>(PlotState.JSONToCurrentPlotNames(f)), () => new List<String>());
		pd.NonDefaultPlotsDiscoveredThisSeason = JSONExtracting.asCustom(j, "NonDefaultPlotsDiscoveredThisSeason", (f) => new List<String>(PlotState.JSONToNonDefaultPlotsDiscoveredThisSeason(f)), () => new List<String>());
		pd.AchievementServicePermissionState = JSONExtracting.asBool(j, "AchievementServicePermissionState", () => false);
		pd.AchievementPermissionAskedVersion = JSONExtracting.asString(j, "AchievementPermissionAskedVersion", () => "none");
		return pd;
	}
}
