/*
 * Holds one product from the game's configuration (store ID, name and reward) plus the Google
 * store listing attached once inventory is fetched, and flattens that listing into string pairs
 * for analytics.
 */
using Prime31;
using UnityEngine;
using System.Collections.Generic;
using System;

public class IAPItem
{
    public IAPReward Reward;
    public string ProductID;
    public string Name;
	public GoogleSkuInfo StoreProduct;

    public IAPItem(string id, string name, IAPReward reward)
    {
        ProductID = id;
        Name = name;
        Reward = reward;
    }

    ///<summary>
    /// For analytics, return the title, store description, and the price at transaction time.
    ///</summary>
    public Dictionary<string, string> asDictionary()
    {
        var ret = new Dictionary<string, string>();
        // Before store data arrives StoreProduct is null, so the catch returns only an Error
        // entry.
        try
        {
			// For "Gems (App)" the parenthesis sits at 5, so index 4 keeps "Gems"; with no
			// parenthesis index is -2 and the whole title stays.
			int index = StoreProduct.title.IndexOf("(") - 1;
			if (index < 0)
			{
				index = StoreProduct.title.Length;
			}

			var title = StoreProduct.title.Substring(0, index);

			ret.Add("Title", title);
			ret.Add("Description", StoreProduct.description);
			ret.Add("Price", StoreProduct.price);
		}
		catch (Exception ex)
		{
			ret.Add("Error", ex.Message);
		}
        return ret;
    }
}
