/*
 * Loads gem-shop offers from the "gems" resource table, carries out a purchase and picks the offer
 * to show next. Init fills Items after injection, and Initialize looks up the confirmation popup
 * and gacha managers in the scene; BuyGemItem reads Items and those managers, so both must have
 * run first. A purchase may first divert to a confirmation popup. Otherwise it spends gems,
 * applies the reward by type, unlocks the item's world object and asks the UI for a new offer.
 * Unlocked world objects are shared with the player state as their ObType names.
 */
using System;
using static TSVParser;
using System.Collections.Generic;
using System.Linq;
using Big;
using UnityEngine;
using Zenject;

//gem shop - parsing of offers, purchasing and choosing the next offer
public class GemShopManager : IInitializable
{
    [Inject]
    private GameService game;

    [Inject]
    private LocalizationService loc;

    [Inject]
    private GachaService gacha;

    /// <summary>
    /// Set at the end of every BuyGemItem call, whether the purchase went through, was diverted to
    /// the confirmation popup or failed for lack of gems.
    /// </summary>
    private GemItem m_currentlyActiveGemItem;

    private DangerousSeedsPopupMgr m_DSPM;
    private GachaBoxManager m_gm;

    /// <summary>
    /// Member names double as the strings stored in the player's unlocked golden item list and as
    /// values in the gems table; None means the offer unlocks nothing.
    /// </summary>
    public enum ObType
    {
        Doghouse,
        Tractor,
        Outhouse,
        Bird,
        Boat,
        Sickle,
        None
    }

    /// <summary>
    /// Parsed from the gems table by name, so each table value must match one of these members
    /// exactly.
    /// </summary>
    public enum RewardType
    {
        profitX3,
        claimSeedsWithoutReset,
        addToTimeX4h,
        addToTimeX168h,
        addToTimeX24h,
        gachaBoxes,
        goldenGacha
    }

    public Dictionary<string, GemItem> Items = new Dictionary<string, GemItem>();

    //constructor
    public GemShopManager()
    {
    }

    /// <summary>
    /// Reads the table, skips the header row and builds one offer per row from columns 0 and 2
    /// through 7. A non-numeric price or an unknown enum name makes Parse throw, and two rows with
    /// the same product ID make ToDictionary throw.
    /// </summary>
    public static Dictionary<string, GemItem> parseGemItems()
    {
        var lines = parser.parseResource("gems");
        var items = lines.Skip(1).Select(line =>
        {
            return new GemItem(
                id: line[0],
                price: int.Parse(line[2]),
                title: line[3],
                rewardText: line[4],
                rewardType: (RewardType)Enum.Parse(typeof(RewardType), line[5]),
                worldObject: (ObType)Enum.Parse(typeof(ObType), line[6]),
                thankYouLocKey: line[7]
            );
        }).ToList();

        return items.ToDictionary(t => t.ProductID, t => t);
    }

    //load the gem items
    [PostInject]
    void Init()
    {
        Items = parseGemItems();
    }

    public void Initialize()
    {
        // These scene paths must exist when this runs, because Find returns null for a missing
        // object and the GetComponent call on it then throws.
        m_DSPM = GameObject.Find("HUD/menus/seedPurchaseConfirmation").GetComponent<DangerousSeedsPopupMgr>();
        m_gm = GameObject.Find("GachaBoxManager").GetComponent<GachaBoxManager>();
    }

    /// <summary>
    /// Returns the str of each element in order, and an empty list for a null object.
    /// </summary>
    public static List<string> JSONToGoldenItemIDs(JSONObject obj)
    {
        var ids = new List<string>();

        if (obj != null)
        {
            for (var i = 0; i < obj.Count; i++)
            {
                ids.Add(obj[i].str);
            }
        }

        return ids;
    }

    /// <summary>
    /// An ID not in Items is ignored without feedback; a known ID goes through the full purchase
    /// with the confirmation check on.
    /// </summary>
    public void BuyGemItem(string ID)
    {
        GemItem item;
        if (Items.TryGetValue(ID, out item))
        {
            BuyGemItem(item);
        }
    }

    public void BuyGemItem(GemItem itm, bool bypassCheck = false)
    {
        //check if we are potentially about to instabuy
        BigDouble newSeeds = game.calculateNewPrestigePoints(game.Player.GenerationLifeTimeEarnings.Value);

        //if we can instabuy, pop up a confirmation
        if (!bypassCheck && !okToBuyInstaSeed(newSeeds) && itm.rewardType == RewardType.claimSeedsWithoutReset)
        {
            m_DSPM.setGemItemToBePurchased(itm);
            game.UI.OpenDangerousSeedsPopup();
        }
        //try to spend the gems
        else if (game.SpendFunds(new BigDouble(itm.Price), GameService.CurrencyType.gem, "GemShopPurchase", itm.rewardType.ToString()))
        {
            // Reached only when SpendFunds succeeded; the text stays as this default for a reward
            // type with no case below.
            string bannerText = "Reward Type Not Handled!";

            Debug.Log("Buying item: " + itm.Title);

            // Do something with the new order and determine what to deliver.
            switch (itm.rewardType)
            {
                default:
                    bannerText = "Reward Type Not Handled!";
                    break;
                case RewardType.profitX3:
                    // The multiplier goes from 1 to 3 on the first purchase and then grows by 3
                    // each time (3 to 6 to 9); the new value is passed into the banner text.
                    if (game.Player.gemBonusMultiplier.Value == 1)
                    {
                        game.Player.gemBonusMultiplier.Value = 3;
                    }
                    else
                    {
                        game.Player.gemBonusMultiplier.Value += 3;
                    }
                    bannerText = loc.Text(itm.thankYouLocKey, new object[] { game.Player.gemBonusMultiplier.Value });
                    break;
                case RewardType.claimSeedsWithoutReset:
                    game.GainFunds(newSeeds, GameService.CurrencyType.seed, "not specified", "not specified");
                    bannerText = loc.Text(itm.thankYouLocKey, new string[] { BigString.ToString(newSeeds) });
                    break;
                case RewardType.addToTimeX4h:
                    advanceHours(4);
                    bannerText = loc.Text(itm.thankYouLocKey);
                    break;
                case RewardType.addToTimeX168h:
                    advanceHours(168);
                    bannerText = loc.Text(itm.thankYouLocKey);
                    break;
                case RewardType.addToTimeX24h:
                    advanceHours(24);
                    bannerText = loc.Text(itm.thankYouLocKey);
                    break;
                case RewardType.gachaBoxes:
                    m_gm.NewPurchaseWithGems(itm.ProductID);
                    bannerText = loc.Text(itm.thankYouLocKey);
                    break;
                case RewardType.goldenGacha:
                    // If the piece can't be bought, the banner asks the player to check the
                    // connection and the gem price is given back, so there is no net spend; the
                    // world object unlock below still runs.
                    if (!gacha.BuyUniquePiece())
                    {
                        bannerText = loc.Text("Main.notification.checkConnection");

                        game.GainFunds(new BigDouble(itm.Price), GameService.CurrencyType.gem, "GemShopPurchase", itm.rewardType.ToString());
                    }
                    else
                    {
                        bannerText = loc.Text(itm.thankYouLocKey);
                    }
                    break;
            }

            // A world object is added only if it is real and not already listed, so the list holds
            // each ObType name at most once and never None.
            if (!game.Player.UnlockedGoldenItemIDs.Contains(itm.worldObject.ToString()) && itm.worldObject != ObType.None)
            {
                game.Player.UnlockedGoldenItemIDs.Add(itm.worldObject.ToString());
            }

            // The offer with this product ID gets no banner, but every successful purchase still
            // requests a new offer.
            if (itm.ProductID != "gemPurchasePack06")
            {
                game.UI.MakeNotificationBannerObject(bannerText);
            }
            game.UI.MakeNewGemOffer();
        }
        else
        {
            game.UI.OpenNotEnoughGemsPopup(itm.Price);
        }

        m_currentlyActiveGemItem = itm;
    }

    /// <summary>
    /// True when the purchased seeds are more than half the current prestige points: 60 against 100
    /// passes (120 &gt; 100), but 50 does not (100 is not &gt; 100).
    /// </summary>
    public bool okToBuyInstaSeed(BigDouble PurchasedSeeds)
    {
        //if the current seeds are at least half of the purchased load, then it's okay to insta buy
        return PurchasedSeeds * 2 > game.Player.PrestigePoints.Value;
    }

    public void advanceHours(int hours)
    {
        // Hours become seconds, so 168 hours become 604800 seconds.
        int skipSeconds = 3600 * hours;
        game.AdvancePlotsFromTimeSkip(skipSeconds);
    }

    public GemItem getNewGemOffer()
    {
        // Starts from every offer, then drops pack05 while the seed check fails and drops packs 06
        // and 07 while the most plots ever unlocked is below 9.
        List<string> keyList = new List<string>(Items.Keys);
        if (!okToBuyInstaSeed(game.calculateNewPrestigePoints(game.Player.GenerationLifeTimeEarnings.Value)))
        {
            keyList.Remove("gemPurchasePack05");
        }

        //don't offer super gems if the most plots unlocked a player has is less than 9
        if (game.Player.MostPlotsUnlocked.Value<9)
        {
            keyList.Remove("gemPurchasePack06");
            keyList.Remove("gemPurchasePack07");
        }

        // Holds the candidates that still unlock a new world object; items whose object is already
        // owned or None are removed from it while the loop iterates the unchanged first list. If
        // no candidate remains, a random offer from the first list is returned instead.
        List<string> filteredKeyList = new List<string>(keyList);

        //first, filter out items that the player already owns
        foreach (string s in keyList)
        {
            string wo = Items[s].worldObject.ToString();
            if (game.Player.UnlockedGoldenItemIDs.Contains(wo) || wo.CompareTo(ObType.None.ToString()) == 0)
            {
                filteredKeyList.Remove(s);
            }
        }

        //then find the lowest priced one
        if (filteredKeyList.Count > 0)
        {
            // Linear scan for the lowest price; on a tie it keeps the item met first.
            GemItem cheapestRewardItem = Items[filteredKeyList[0]];
            foreach (string s in filteredKeyList)
            {
                if (Items[s].Price < cheapestRewardItem.Price)
                {
                    cheapestRewardItem = Items[s];
                }
            }
            return cheapestRewardItem;
        }
        else //show random profit multiplier
            return Items[keyList[UnityEngine.Random.Range(0, keyList.Count)]];
    }
}
