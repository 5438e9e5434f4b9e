using Prime31;
using System.Collections.Generic;
using System;

public class IAPTransactionState
{
    public IAPItem Item;
    public GooglePurchase State;

    public IAPTransactionState()
    {
    }

    ///<summary>
    /// For analytics, returns the product id, the transaction state, transaction id and the 
    /// price of the purchase. 
    ///</summary>
    public Dictionary<string, string> asDictionary()
    {
        var ret = new Dictionary<string, string>();
        ret.Add("ProductID", Item.ProductID);
        try
        {
			double price = ((double) Item.StoreProduct.priceAmountMicros) / 1000000;
			ret.Add("State", State.purchaseState.ToString());
			ret.Add("TransactionID", State.orderId);
			ret.Add("Price", price.ToString());
			ret.Add("CurrencyCode", Item.StoreProduct.priceCurrencyCode);
		}
		catch (Exception ex)
		{
			ret.Add("Error", ex.Message);
		}
        return ret;
    }

    ///<summary>
    /// For analytics, we only need the the receipt ID.
    ///</summary>
    public Dictionary<string, string> receiptIDasDictionary()
    {
        return new Dictionary<string, string>(){
            { "ReceiptID", State.purchaseToken }
        };
    }
}
