/*
 * Records a purchase or consume failure for the service's IAPNotCompleted stream and flattens it
 * for analytics.
 */
using System.Collections.Generic;
using System;

public class IAPNotCompleted
{
    public IAPItem Item;
	public string Status;
	public string Error;

    public IAPNotCompleted(IAPItem itm, string status, string error)
    {
        Item = itm;
        Status = status;
        Error = error;
    }

    public Dictionary<string, string> asDictionary()
    {
       
			var ret = new Dictionary<string, string>();
			try
			{
				// Null or empty values are written as the text "null"; a null Item throws, and the
				// catch records only its message under Error.
				ret.Add("ProductID", String.IsNullOrEmpty(Item.ProductID)? "null" : Item.ProductID);
				ret.Add("Status", String.IsNullOrEmpty(Status)? "null" : Status);
				ret.Add("Error", String.IsNullOrEmpty(Error)? "null" : Error);
			}
			catch (Exception ex)
			{
				ret.Add("Error", ex.Message);
			}
			return ret;
    }
}
