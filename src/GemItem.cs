/*
 * Holds one gem-shop offer as read from a table row: its product ID, gem price, title, reward
 * text, the reward it grants, the world object it unlocks and the localization key of its
 * thank-you banner.
 */
using System.Collections.Generic;

//a single item offered in the gem shop
public class GemItem
{
    //constructor
    public GemItem(string id, int price, string title, string rewardText, GemShopManager.RewardType rewardType, GemShopManager.ObType worldObject, string thankYouLocKey)
    {
        ProductID = id;
        Price = price;
        Title = title;
        RewardText = rewardText;
        this.rewardType = rewardType;
        this.worldObject = worldObject;
        this.thankYouLocKey = thankYouLocKey;
    }

    public string ProductID;
    public int Price;
    public string Title;
    public string RewardText;


    public GemShopManager.RewardType rewardType;

    public GemShopManager.ObType worldObject;

    public string thankYouLocKey;

    /// <summary>
    /// Flattens the offer into string pairs, with enums stored as their member names and the world
    /// object under the key AddWorldObjectType; for example, a Price of 50 becomes "50".
    /// </summary>
    public Dictionary<string, string> asDictionary()
    {
        return new Dictionary<string, string>()
        {
            { "ProductID", ProductID },
            { "Price", Price.ToString() },
            { "Title", Title },
            { "RewardText",RewardText },
            { "RewardType", rewardType.ToString() },
            { "AddWorldObjectType",worldObject.ToString() },
            { "thankYouLocKey",thankYouLocKey }
        };
    }
}
