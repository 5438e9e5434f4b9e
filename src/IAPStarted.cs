/*
 * Holds the item and placement when a purchase begins, is published through IAPStarted and is
 * flattened for analytics.
 */
using Prime31;
using System.Collections.Generic;
using System;

public class IAPStarted
{
    public IAPItem Item;
    public string Placement;

    public IAPStarted(IAPItem itm, string placement)
    {
        Item = itm;
        Placement = placement;
    }

    public Dictionary<string, string> asDictionary()
    {
        var ret = new Dictionary<string, string>();
        try
        {
			// A null Item leaves only an Error entry with the exception message.
			ret.Add("ProductID", Item.ProductID);
			ret.Add("Placement", Placement);
		}
		catch (Exception ex)
		{
			ret.Add("Error", ex.Message);
		}
        return ret;
    }
}
